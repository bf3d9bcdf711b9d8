/*
 * Hosts the settings window and tray icon of the print service, and its constructor runs the whole
 * startup. It exits if another process of the same name is running, and loads the user settings
 * and port configuration into view models. It then makes sure the TCP port can be used and starts
 * a UDP server, seeded from a predefined address list when one exists, and the TCP server. Closing
 * the window only hides it to the tray, unless wasCodeClosed was set by the tray Close item or by
 * the session ending; in that case both servers are disposed. Hiding with unsaved settings first
 * asks whether to save or discard them.
 */
using Hardcodet.Wpf.TaskbarNotification;
using mTABLET_Print_Service.Components;
using mTABLET_Print_Service.Core;
using mTABLET_Print_Service.Extensions;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Application = System.Windows.Application;
using Binding = System.Windows.Data.Binding;
using MessageBox = System.Windows.MessageBox;
using Environment = System.Environment;

namespace mTABLET_Print_Service
{
    /// <summary>
    ///     Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Set only by the tray Close command or by a Windows session ending. OnClosing lets the
        /// window really close only when this is true, and otherwise hides it.
        /// </summary>
        private bool wasCodeClosed = false;
        /// <summary>
        /// Makes the tray balloon about minimizing appear only the first time the window is hidden
        /// in a run. It is not persisted, so every start shows it once.
        /// </summary>
        private bool hasBeenMinimized = false;
        /// <summary>
        /// Static handle to the running window, assigned in the constructor, through which
        /// ShowWindowsNotification and RefreshPrintersDropdown can be reached from elsewhere.
        /// </summary>
        public static MainWindow Default;
        /// <summary>
        /// Counts clicks on the title text; the fifth and every later click turn PDF saving on. It
        /// is never reset during a run.
        /// </summary>
        private int PDFTriggerCounter = 0;

        public UserSettingsViewModel UserSettings { get; set; }
        public PortsConfigurationViewModel PortsConfiguration { get; set; }
        private UDPServer UDPServer { get; set; }
        private TCPServer TCPServer { get; set; }

        public string AppName
        {
            get
            {
                var version = Assembly.GetExecutingAssembly().GetName().Version;
                return string.Format("{0} v{1}.{2}.{3}",
                    LocalizationHelper.Localize("AppName"), version.Major, version.Minor, version.Build);
            }
        }

        private static readonly log4net.ILog Log =
            log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, Int32 nCmdShow);

        public MainWindow()
        {

            #region Multiple service instance prevention
            // Any other process with an ordinally equal, case-sensitive name counts as a running
            // instance. This process then kills itself after the message box, so the rest of the
            // constructor never runs.
            Process currentExecutingProcess = Process.GetCurrentProcess();
            string processName = currentExecutingProcess.ProcessName;
            Process otherProcessWithSameName = (
                from process
                    in Process.GetProcesses()
                where
                    process.Id != currentExecutingProcess.Id &&
                    process.ProcessName.Equals(
                        processName, StringComparison.Ordinal)
                select
                    process).FirstOrDefault();

            //If we found another process of the same name, kill the current process.
            if (otherProcessWithSameName != null)
            {
                Log.Info("Print service already running: Killing current process.");
                MessageBox.Show("Print service is already running!");
                currentExecutingProcess.Kill();
                return;
            }
            #endregion

            #region First time logging and debug info
            Log.Info($"Application started: mPRINT service, version {Assembly.GetExecutingAssembly().GetName().Version}");
            Log.Info("Build type: Release");
            Log.Info("PC running the service: " + Environment.MachineName);

            Log.Info(
                $"System info: {Environment.NewLine}Operating system: {Environment.OSVersion}{Environment.NewLine}" +
                $"User: {Environment.UserName}{Environment.NewLine}64 bit: {Environment.Is64BitOperatingSystem}");

            // Under a debugger the stored user-scoped settings go back to their defaults, so
            // FirstTimeRun is true again and the first-run dialog reappears.
            if (Debugger.IsAttached)
            {
                Log.Debug("Running debug build - cleared default settings.");
                Properties.Settings.Default.Reset();
            }
            #endregion

            #region View model init from config file
            // Each configuration is read through Settings.Get, copied into its view model and
            // logged as JSON before the XAML is loaded.
            UserSettings = new UserSettingsViewModel();
            var userSettings = Settings.Get<UserSettings>(Settings.Constants.UserSettings);
            UserSettings.SetUserSettings(userSettings);
            Log.Info("Loaded user settings: " + JsonConvert.SerializeObject(userSettings));

            PortsConfiguration = new PortsConfigurationViewModel();
            var portsConfig = Settings.Get<PortsConfiguration>(Settings.Constants.PortsConfiguration);
            PortsConfiguration.SetPortsConfiguration(portsConfig);
            Log.Info("Loaded ports configuration: " + JsonConvert.SerializeObject(portsConfig));
            #endregion

            // Binding root for the XAML, which binds AppName and
            // UserSettings.FileStoragePath.FullName.
            DataContext = this;

            Default = this;

            // PDF saving is switched off and saved on every start, so the hidden five-click switch
            // holds only for the current run.
            Properties.Settings.Default.PrintToPDF = false;
            Properties.Settings.Default.Save();

            // Creates the named elements declared in the XAML, such as TrayIcon and
            // cbTestPrintPrinters, so it must come before the tray event is wired below.
            InitializeComponent();

            //Override double-click opening when clicking on minimized app from taskbar
            TrayIcon.TrayMouseDoubleClick += (o, e) => ToggleVisibility();

            #region Application event registry
            //Remove applications from task bar and only show system tray icon.
            this.StateChanged += MainWindow_StateChanged;
            #endregion

            #region TCP Connection setup
            // When IsTcpAvailable returns false and ShutdownRunningPrintService also returns
            // false, this process disposes the TCP server and kills itself. In every other case
            // startup continues with TCPServer.Default.
            TCPServer = TCPServer.Default;
            if(TCPServer.IsTcpAvailable() == false && TCPServer.ShutdownRunningPrintService() == false) 
            {
                TCPServer.Dispose();
                Process.GetCurrentProcess().Kill();
            }
            #endregion
            // FirstTimeRun defaults to true. The dialog is shown once, and the flag is then saved
            // as false. Pressing OK calls ToggleVisibility, which shows and activates the window
            // if it is not visible.
            if (Properties.Settings.Default.FirstTimeRun)
            {
                Log.Info("First time run - Displaying dialog");
                if (MessageBox.Show(
                    LocalizationHelper.Strings.Info.FirstTimeRun,
                    LocalizationHelper.Strings.Titles.FirstTimeRun,
                    MessageBoxButton.OK, MessageBoxImage.Asterisk,
                    MessageBoxResult.OK) == MessageBoxResult.OK)
                {
                    ToggleVisibility();
                }

                Properties.Settings.Default.FirstTimeRun = false;
                Properties.Settings.Default.Save();
            }
            else
            {
                Log.Info("Not a first time run - skipping dialog.");
            }

            #region UDP connection setup

            // A non-empty PredefinedIPAddresses.config in the roaming application-data folder,
            // read one entry per line, gives the UDP server a fixed address list. A missing or
            // unreadable file falls back to UDPServer.Default, and so does an empty one, which is
            // turned into an exception.
            try
            {
                var appDataDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                var appData = "GARRIDOR\\mTABLET Print Service";
                var configFile = "PredefinedIPAddresses.config";
                var configPath = Path.Combine(appDataDir, appData, configFile);

                var ipList = File.ReadLines(configPath).ToList();
                
                if (ipList.Count > 0)
                {
                    UDPServer = new UDPServer(ipList);
                }
                else
                {
                    throw new Exception();
                }
            }
            catch
            {
                UDPServer = UDPServer.Default;
            }

            // Both servers start only after the single-instance check and the TCP port check above
            // have passed.
            UDPServer.Start();
            Log.Info("Started UDP Server");

            TCPServer.Start();
            Log.Info("Started TCP Server");

            Application.Current.SessionEnding += Current_SessionEnding;

            SystemInfo.LogCompleteStatus();
            #endregion
        }

        /// <summary>
        /// During logoff or shutdown, marking the close as code-driven lets OnClosing dispose the
        /// servers instead of cancelling the close and hiding.
        /// </summary>
        private void Current_SessionEnding(object sender, SessionEndingCancelEventArgs e)
        {
            wasCodeClosed = true;
        }

        #region Application events
        /// <summary>
        /// Minimizing is turned into hiding to the tray. The state is set back to Normal first, so
        /// the window comes back restored when it is shown again.
        /// </summary>
        private void MainWindow_StateChanged(object sender, System.EventArgs e)
        {
            if (WindowState == WindowState.Minimized)
            {
                WindowState = WindowState.Normal;
                ToggleVisibility();
            }
        }

        /// <summary>
        /// Each server is disposed in its own try block, so a failing TCP disposal still lets the
        /// UDP server be disposed. Any other close, such as the title-bar button, is cancelled and
        /// the window is hidden instead, so both servers keep running.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            if (wasCodeClosed)
            {
                try
                {
                    Log.Info("Disposing of TCP server.");
                    TCPServer.Dispose();
                }
                catch (Exception ex)
                {
                    Log.Error("Disposal of TCP server failed.", ex);
                }

                try
                {
                    Log.Info("Disposing of UDP server.");
                    UDPServer.Dispose();
                }
                catch (Exception ex)
                {
                    Log.Error("Disposal of UDP server failed.", ex);
                }
                Log.Info("Application shutting down.");
            }
            else
            {
                e.Cancel = true;
                ToggleVisibility();
            }
            base.OnClosing(e);
        }

        /// <summary>
        /// Hides a visible window, or shows and activates a hidden one. Before hiding with unsaved
        /// settings, Yes saves and No discards. Both of those handlers call ToggleVisibility again
        /// themselves, so the nested call hides the window before this call reaches Hide.
        /// </summary>
        private void ToggleVisibility()
        {
            if (IsVisible)
            {
                Log.Info("Visibility toggling. New state: {Hidden}.");
                if (UserSettings.HasUnsavedChanges())
                {
                    Log.Warn("Hiding window with unsaved settings. Showing dialog.");
                    if (MessageBox.Show(
                            LocalizationHelper.Strings.Settings.UnsavedChanges,
                            LocalizationHelper.Strings.Titles.UnsavedChanges,
                            MessageBoxButton.YesNo,
                            MessageBoxImage.Warning) == MessageBoxResult.Yes)
                    {
                        SaveSettings(null, null);
                    }
                    else
                    {
                        DiscardChanges(null, null);
                    }
                }

                Hide();
                Log.Info("Visibility set to hidden.");

                // The balloon is shown only on the first hide of the run. The icon comes from the
                // embedded .ico resource.
                if (!hasBeenMinimized)
                {
                    Log.Info("First time minimizing. Displaying popup.");
                    var icon =
                    new System.Drawing.Icon(
                        Application.GetResourceStream(
                            new Uri("pack://application:,,,/mTABLET Print Service;component/Resources/Images/GARRIDOR.ico")).Stream);
                    TrayIcon.ShowBalloonTip(
                        LocalizationHelper.Strings.Titles.ApplicationMinimized,
                        LocalizationHelper.Strings.Info.ApplicationMinimized,
                        icon,
                        true);
                    hasBeenMinimized = true;
                }
            }
            else
            {
                Show();
                Log.Info("Visibility toggling. New state: {Visible}.");
                Activate();
                Log.Info("Windows brought to front.");
            }
        }

        /// <summary>
        /// Shows a tray balloon with the embedded icon. Any failure while loading the icon or
        /// showing the balloon is logged and not rethrown, so callers never get an exception from
        /// here.
        /// </summary>
        public void ShowWindowsNotification(string title, string message)
        {
            try
            {
                var icon = new System.Drawing.Icon(
                    Application.GetResourceStream(
                        new Uri("pack://application:,,,/mTABLET Print Service;component/Resources/Images/GARRIDOR.ico"))
                        .Stream);
                TrayIcon.ShowBalloonTip(title, message, icon, true);
            }
            catch (Exception ex)
            {
                Log.Error("Error showing windows notification. Reason: ", ex);
            }

        }

        /// <summary>
        /// Reverts the view model's edits, then toggles visibility, which hides a window that is
        /// showing.
        /// </summary>
        private void DiscardChanges(object sender, RoutedEventArgs e)
        {
            UserSettings.DiscardChanges();
            Log.Info("User settings discarded.");
            ToggleVisibility();
        }

        /// <summary>
        /// Accepts the edits, persists them through Settings.Save and confirms with a message box,
        /// then toggles visibility. When ToggleVisibility calls this with null arguments, this
        /// nested toggle is what hides the window.
        /// </summary>
        private void SaveSettings(object sender, RoutedEventArgs e)
        {
            UserSettings.AcceptChanges();
            Log.Info("User settings accepted.");
            Settings.Save<UserSettings>(Settings.Constants.UserSettings, UserSettingsViewModel.GetUserSettings);
            Log.Info("User settings saved.");
            MessageBox.Show(
                LocalizationHelper.Strings.Info.SettingsSaved,
                LocalizationHelper.Strings.Titles.SettingsSaved,
                MessageBoxButton.OK,
                MessageBoxImage.Asterisk);
            ToggleVisibility();
        }

        /// <summary>
        /// Setting the flag before Close makes OnClosing dispose the servers rather than cancel the
        /// close.
        /// </summary>
        private void CloseApplication(object sender, RoutedEventArgs e)
        {
            wasCodeClosed = true;
            Close();
        }

        /// <summary>
        /// Unlike ToggleVisibility, this always shows and activates the window, even if it is
        /// already visible, and does not check for unsaved settings.
        /// </summary>
        private void OpenApplication(object sender, RoutedEventArgs e)
        {
            Log.Info("Setting visiblity - New state: {Visible}");
            Show();
            Activate();
        }
    #endregion
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged only when a handler is attached; the empty default name tells WPF
        /// that all properties changed.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        ///  Toggles printing method to PDF on click.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PDFTrigger_Clicked(object sender, MouseButtonEventArgs e)
        {
            // Clicks one to four only count. On click five the setting is saved as true and a
            // message appears, and because the counter keeps growing, every later click repeats
            // both.
            PDFTriggerCounter++;
            //After triggered correct amount of times, switch from generic to PDF saving.
            if (PDFTriggerCounter >= 5)
            {
                Properties.Settings.Default.PrintToPDF = true;
                Properties.Settings.Default.Save();
                MessageBox.Show("Print to PDF has been activated.");
            }
        }

        private void ChooseFileStoragePath(object sender, RoutedEventArgs e)
        {
            try
            {
                // If the folder dialog is cancelled, the stored path stays unchanged; any
                // exception while browsing is logged.
                using (var folderDialog = new System.Windows.Forms.FolderBrowserDialog())
                {
                    Log.Info("Browsing for file storage path.");
                    if (folderDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        Dispatcher.Invoke(new Action(() =>
                            {
                                Log.Info("File storage path selected, changing path to file.");
                                UserSettings.FileStoragePath = new DirectoryInfo(folderDialog.SelectedPath);
                                Log.Info("File storage path successfully selected.");
                            }));
                    }

                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        private void ClearFileStoragePath(object sender, RoutedEventArgs e)
        {
            // A null path leaves the read-only text box empty, because it binds to
            // FileStoragePath.FullName. The change is persisted only when Save is used.
            UserSettings.FileStoragePath = null;
        }

        /// <summary>
        /// Opens a popup window that allows for configurable ports.
        /// Warning, this does a brute force when trying to save the new port numbers.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PortsConfigurationButton_Click(object sender, RoutedEventArgs e)
        {
            // At most one ports popup is open at a time: an existing one is brought to the front
            // instead of creating another. The popup is given the shared PortsConfiguration view
            // model.
            if (!Application.Current.Windows.OfType<PortsConfigurationPopup>().Any())
            {
                var popup = new PortsConfigurationPopup(PortsConfiguration);
                popup.Show();
            }
            else
            {
                Application.Current.Windows.OfType<PortsConfigurationPopup>().FirstOrDefault().Activate();
            }
        }

        /// <summary>
        /// Used for bottom expander on settings page.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ScrollToBottom(object sender, RoutedEventArgs e)
        {
            // Wired to the Expanded event of the test-print expander. Scrolling to the end keeps
            // its newly shown controls in view.
            var expander = sender as Expander;
            if (expander.IsExpanded) SettingsScrollViewer.ScrollToEnd();
        }

        /// <summary>
        /// Initializes/refreshes the printers dropdown.
        /// </summary>
        public void RefreshPrintersDropdown()
        {
            try
            {
                // Fills the dropdown with the printer names from SystemInfo.UsefulPrinterList and
                // selects the first one. A null list leaves ItemsSource null, and an exception
                // leaves the dropdown as it was.
                var printersList = SystemInfo.UsefulPrinterList;
                cbTestPrintPrinters.ItemsSource = printersList?.Select(p => p.PrinterName);
                cbTestPrintPrinters.SelectedIndex = 0;
            }
            catch { }
        }

        /// <summary>
        /// Event listener for refresh button.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RefreshPrintersDropdown_Click(object sender, RoutedEventArgs e)
        {
            RefreshPrintersDropdown();
        }

        /// <summary>
        /// Event listener for print button, reads a base 64 string from a file and passes it to the TCPServer.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PrintTestPDF_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Reads PDFTest.pdf relative to the working directory, Base64-encodes it and
                // passes it with the selected printer name to the TCP server's test print. With no
                // printer selected or no readable file, nothing is printed.
                var printer = cbTestPrintPrinters.SelectedItem.ToString();
                var fileString = Convert.ToBase64String(File.ReadAllBytes("PDFTest.pdf"));
                TCPServer.Default.PrintPDFTest(fileString, printer);
            }
            catch (Exception)
            {
            }
        }
    }
}
