using System.Collections.Generic;
using System.Linq;
using System.Management;
using log4net;
using mTABLET_Print_Service.Core.MessageObjects;
using mTABLET_Print_Service.Core.TCP;
using mTABLET_Print_Service.Extensions;

namespace mTABLET_Print_Service.Core
{
    /// <summary>
    /// What this PC offers to tablets: its printers, read through WMI, and the service's settings.
    /// </summary>
    public static class SystemInfo
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(SystemInfo));

        public static string FriendlyName => UserSettingsViewModel.GetUserSettings.FriendlyName;

        public static List<RequestData> SupportedRequests => RequestTypeHelper.TCP.ValidRequests;

        /// <summary>
        /// The languages the PDF reports are made in.
        /// </summary>
        public static List<string> SupportedLanguages => new List<string> { "en_US", "sl_SI" };

        /// <summary>
        /// The available printers, then the file printer that saves PDFs into the file storage path.
        /// </summary>
        public static List<PrinterData> UsefulPrinterList
        {
            get
            {
                List<PrinterData> printers = Query("Win32_Printer").Select(e => new Win32_Printer(e))
                    .Where(e => e.IsAvailable).Select(e => e.ToPrinterData()).ToList();
                printers.Add(new PrinterData { PrinterName = Settings.Constants.GARRIDORPrinterName, PrintToFile = true });
                return printers;
            }
        }

        /// <summary>
        /// The printer of that name, or null.
        /// </summary>
        public static Win32_Printer GetPrinter(this string printerName)
        {
            return Query("Win32_Printer").Where(e => (string)e["Name"] == printerName)
                .Select(e => new Win32_Printer(e)).FirstOrDefault();
        }

        public static PrinterData ToPrinterData(this Win32_Printer printer)
        {
            return new PrinterData { PrinterName = printer.Name, ServerName = printer.ServerName ?? string.Empty };
        }

        /// <summary>
        /// Sends the printer's own test page; true when Windows took it.
        /// </summary>
        public static bool PrintTestPage(string printerName)
        {
            ManagementObject printer = Query("Win32_Printer").FirstOrDefault(e => (string)e["Name"] == printerName);
            return printer != null && (uint)printer.InvokeMethod("PrintTestPage", null) == 0;
        }

        /// <summary>
        /// The queued job of that document, or null.
        /// </summary>
        public static Win32_PrintJob GetPrintJob(string documentName)
        {
            return Query("Win32_PrintJob").Where(e => (string)e["Document"] == documentName)
                .Select(e => new Win32_PrintJob(e)).FirstOrDefault();
        }

        public static void LogCompleteStatus()
        {
            Log.Info($"Friendly name: {FriendlyName}. IP address: {NetworkInfo.IpAddress}. MAC address: {NetworkInfo.MacAddress}.");
            Log.Info("Ports: " + PortsConfigurationViewModel.GetPortsConfiguration().ToJson());
            Log.Info("Supported languages: " + SupportedLanguages.ToJson());
            Log.Info("Printers: " + UsefulPrinterList.ToJson());
        }

        private static IEnumerable<ManagementObject> Query(string className)
        {
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM " + className))
            {
                return searcher.Get().Cast<ManagementObject>().ToList();
            }
        }
    }
}
