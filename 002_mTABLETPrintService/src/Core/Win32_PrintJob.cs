using System.Management;
using System.Printing;

namespace mTABLET_Print_Service.Core
{
    /// <summary>
    /// Wraps one WMI Win32_PrintJob instance; the values are copied once in the constructor.
    /// </summary>
    public class Win32_PrintJob
    {
        public Win32_PrintJob(ManagementBaseObject obj)
        {
            StatusMask = (uint?) obj["StatusMask"];
        }

        public uint? StatusMask { get; set; }

        /// <summary>
        /// WMI's StatusMask uses the same bits as PrintJobStatus, from Paused (1) to Restarted (2048).
        /// </summary>
        public PrintJobStatus JobStatus => (PrintJobStatus)(StatusMask ?? 0);
    }
}
