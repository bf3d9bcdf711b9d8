using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using mTABLET_Print_Service.Extensions;
using System.IO;
using System.Windows;

namespace mTABLET_Print_Service
{
    /// <summary>
    /// Logs to one file beside the settings folder and creates the main window, which starts the
    /// service and stays hidden in the tray; the application ends when that window really closes.
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            var layout = new PatternLayout("%date %-5level %logger - %message%newline%exception");
            var appender = new FileAppender
            {
                File = Path.Combine(Path.GetDirectoryName(Settings.Constants.SettingsLocation), "PrintService.log"),
                Layout = layout
            };
            layout.ActivateOptions();
            appender.ActivateOptions();
            BasicConfigurator.Configure(appender);

            new MainWindow();
        }
    }
}
