/*
 * Describes one printer for transfer. Name and server name start as empty strings and the
 * additional data as an empty list, so none begin null.
 */
using System.Collections.Generic;

namespace mTABLET_Print_Service.Core.MessageObjects
{
    /// <summary>
    /// Printer Description
    /// </summary>
    public class PrinterData
    {
        /// <summary>
        /// The Printer Name
        /// </summary>
        public string PrinterName { get; set; } = string.Empty;

        public string ServerName { get; set; } = string.Empty;

        public List<AdditionalData> AdditionalData { get; set; } = new List<AdditionalData>();

        public bool PrintToFile { get; set; }
    }
}
