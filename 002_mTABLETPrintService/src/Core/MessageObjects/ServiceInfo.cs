using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using mTABLET_Print_Service.Core.TCP;

namespace mTABLET_Print_Service.Core.MessageObjects
{
    public class ServiceInfo
    {
        public string ServiceVersion 
        {
            get
            {
                var v = Assembly.GetExecutingAssembly().GetName().Version;
                return $"{v.Major:D2}.{v.Minor:D2}.{v.Revision:D2}";
            }
        }
        public List<RequestData> SupportedRequests => SystemInfo.SupportedRequests;
        public int PrintersOnline => SystemInfo.UsefulPrinterList.Count;
        /// <summary>
        /// Hashes the sorted printer names, so it stays the same while the printer list does (until
        /// the service restarts, as string hashes differ between processes).
        /// </summary>
        public string PrintersHash => string.Join("\n", SystemInfo.UsefulPrinterList.Select(e => e.PrinterName).OrderBy(e => e)).GetHashCode().ToString();
        public List<string> SupportedLanguages => SystemInfo.SupportedLanguages;
    }
}
