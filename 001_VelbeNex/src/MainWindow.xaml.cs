using System;
using System.IO;
using System.Windows;
using AutoUpdaterDotNET;
using Microsoft.VisualBasic.Devices;
using System.Windows.Controls;
using System.Reflection;
using System.Diagnostics;
using System.Threading.Tasks;

namespace VelbeNex
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        static string AppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        static string ExePath = "GARRIDOR\\mTABLET Print Service";
        static string ExeName = "mTABLET Print Service.exe";
        static string AppName = "mTABLET Print Service";
        static string FilePath = Path.Combine(AppDataPath, ExePath, ExeName);
        public MainWindow()
        {
            try 
            {
                string xmlURL = "https://updates.example/software/update_mprintservice.xml";
                Version updateversion;
                if (File.Exists(FilePath))
                {
                    try
                    {
                        // File at Roaming Exists.
                        updateversion = GetFileVersionInfo(FilePath);
                        AutoUpdater.Start(xmlURL, AppName, updateversion, FilePath);
                        Application.Current.Shutdown(0);
                        return;
                    }
                    catch { }
                }
                else
                {
                    // Not exists
                    Version currversion = GetFileVersionInfo(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), ExeName));
                    try
                    {
                        AutoUpdater.Start(xmlURL, AppName, currversion, FilePath);
                        Application.Current.Shutdown(0);
                        return;
                    }
                    catch { }
                }
            }
            catch
            {
            }

            if (File.Exists(FilePath))
            {
                try
                {
                    var updateversion = GetFileVersionInfo(FilePath);
                    if (GetFileVersionInfo(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), ExeName)).CompareTo(updateversion) > 0)
                    {
                        InitializeComponent();
                        string currDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                        DirectoryInfo sourceDirInfo = new DirectoryInfo(currDir);
                        if (!Directory.Exists(Path.Combine(AppDataPath, ExePath)))
                        {
                            Directory.CreateDirectory(Path.Combine(AppDataPath, ExePath));
                        }
                        Task.Run(() =>
                        {
                            try
                            {
                                Computer local = new Computer();
                                local.FileSystem.CopyDirectory(sourceDirInfo.FullName, Path.Combine(AppDataPath, ExePath), overwrite: true);
                                Process.Start(FilePath);
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show(ex.Message);
                            }
                            finally
                            {
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    Application.Current.Shutdown(0);
                                });
                            }
                        });
                    }
                    else
                    {
                        Process.Start(FilePath);
                        Application.Current.Shutdown(0);
                    }
                }
                catch(Exception ex)
                {
                    MessageBox.Show(ex.Message);
                    Process.Start(FilePath);
                    Application.Current.Shutdown(0);
                }
            }
            else
            {
                // Not exists
                InitializeComponent();
                string currDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                DirectoryInfo sourceDirInfo = new DirectoryInfo(currDir);
                if (!Directory.Exists(Path.Combine(AppDataPath, ExePath)))
                {
                    Directory.CreateDirectory(Path.Combine(AppDataPath, ExePath));
                }
                Task.Run(() =>
                {
                    try
                    {
                        Computer local = new Computer();
                        local.FileSystem.CopyDirectory(sourceDirInfo.FullName, Path.Combine(AppDataPath, ExePath), overwrite: true);
                        Process.Start(FilePath);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }
                    finally
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            Application.Current.Shutdown(0);
                        });
                    }
                });
            }
        }

        Version GetFileVersionInfo(string Filename)
        {
            return Version.Parse(System.Diagnostics.FileVersionInfo.GetVersionInfo(Filename)?.FileVersion.Replace("*", "0"));
        }
    }
}
