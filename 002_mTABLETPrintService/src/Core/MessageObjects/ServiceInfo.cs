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
        /// Hashes the LINQ query object rather than the printer names, so the value is not stable
        /// across calls.
        /// </summary>
        public string PrintersHash => SystemInfo.UsefulPrinterList.OrderBy(e => e.PrinterName)?.GetHashCode().ToString();
        public List<string> SupportedLanguages => SystemInfo.SupportedLanguages;
    }
}
