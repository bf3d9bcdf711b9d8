/*
 * Launches an installed copy of a print service executable from the roaming application-data
 * folder, first handing off to AutoUpdater.NET with either the installed version or the bundled
 * one. Only when reading a version or starting the updater throws does the constructor fall
 * through to its own path. That path compares the bundled executable's file version with the
 * installed one. It copies the whole folder of the running assembly over the install folder when
 * the bundled copy is newer or nothing is installed, then starts the installed executable and
 * shuts the application down. All versions are read through GetFileVersionInfo.
 */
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
        static string InstallFolder = "GARRIDOR\\mTABLET Print Service";
        static string ExeName = "mTABLET Print Service.exe";
        static string AppName = "mTABLET Print Service";
        /// <summary>
        /// Resolved once at type initialization; every existence check, update target and launch in
        /// the constructor uses this path.
        /// </summary>
        static string FilePath = Path.Combine(AppDataPath, InstallFolder, ExeName);
        public MainWindow()
        {
            try 
            {
                // When AutoUpdater.Start returns without throwing, the constructor shuts the
                // application down and returns, so the copy-and-launch code below does not run.
                string xmlURL = "https://updates.example/software/update_mprintservice.xml";
                Version installedVersion;
                if (File.Exists(FilePath))
                {
                    try
                    {
                        // File at Roaming Exists.
                        installedVersion = GetFileVersionInfo(FilePath);
                        AutoUpdater.Start(xmlURL, AppName, installedVersion, FilePath);
                        Application.Current.Shutdown(0);
                        return;
                    }
                    catch { }
                }
                else
                {
                    // Not exists
                    Version bundledVersion = GetFileVersionInfo(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), ExeName));
                    try
                    {
                        // With nothing installed, the version of the executable beside the running
                        // assembly is passed while FilePath stays the target; a failure reading
                        // that version is caught by the outer try.
                        AutoUpdater.Start(xmlURL, AppName, bundledVersion, FilePath);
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
                    var installedVersion = GetFileVersionInfo(FilePath);
                    if (GetFileVersionInfo(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), ExeName)).CompareTo(installedVersion) > 0)
                    {
                        InitializeComponent();
                        string currDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                        DirectoryInfo sourceDirInfo = new DirectoryInfo(currDir);
                        if (!Directory.Exists(Path.Combine(AppDataPath, InstallFolder)))
                        {
                            Directory.CreateDirectory(Path.Combine(AppDataPath, InstallFolder));
                        }
                        // The copy runs on a thread-pool task, so the constructor returns and the
                        // window initialized above can be shown meanwhile; Shutdown is sent back
                        // through the dispatcher to run on the UI thread, and the finally block
                        // makes the application exit even when copying or launching fails.
                        Task.Run(() =>
                        {
                            try
                            {
                                Computer local = new Computer();
                                // Copies every file and subfolder beside the running assembly,
                                // overwriting existing ones, so the installed executable and its
                                // dependencies come from the bundled folder.
                                local.FileSystem.CopyDirectory(sourceDirInfo.FullName, Path.Combine(AppDataPath, InstallFolder), overwrite: true);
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
                    // A failure reading either version still ends by launching whatever is
                    // installed and shutting down.
                    MessageBox.Show(ex.Message);
                    Process.Start(FilePath);
                    Application.Current.Shutdown(0);
                }
            }
            else
            {
                // Not exists
                InitializeComponent();
                // Nothing installed yet: the same create-folder, copy, launch and shutdown
                // sequence as the upgrade branch.
                string currDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                DirectoryInfo sourceDirInfo = new DirectoryInfo(currDir);
                if (!Directory.Exists(Path.Combine(AppDataPath, InstallFolder)))
                {
                    Directory.CreateDirectory(Path.Combine(AppDataPath, InstallFolder));
                }
                Task.Run(() =>
                {
                    try
                    {
                        Computer local = new Computer();
                        local.FileSystem.CopyDirectory(sourceDirInfo.FullName, Path.Combine(AppDataPath, InstallFolder), overwrite: true);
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
            // A FileVersion such as 1.2.* becomes 1.2.0 so Version.Parse accepts it; a missing
            // FileVersion makes Replace throw, and a string without two to four numeric parts
            // makes Parse throw, leaving the callers' catch blocks to handle it.
            return Version.Parse(System.Diagnostics.FileVersionInfo.GetVersionInfo(Filename)?.FileVersion.Replace("*", "0"));
        }
    }
}
