/*
 * Describes this PC and its usable printers as message data. Retrieve builds one object holding
 * the machine's friendly name and the whole printer list taken from SystemInfo. RetrieveMany
 * instead sorts that list by printer name and cuts it into consecutive chunks, each wrapped in its
 * own ComputerData with the same friendly name, so a long list can go out as several smaller
 * packages. DeviceName is not stored; it reads the machine name from the environment on each
 * access.
 */
using System.Collections.Generic;
using System.Linq;
namespace mTABLET_Print_Service.Core.MessageObjects
{
    public class ComputerData
    {
        /// <summary>
        /// Device Name of this PC
        /// </summary>
        public string DeviceName => System.Environment.MachineName;

        /// <summary>
        /// Friendly Name of this PC
        /// </summary>
        /// <value>
        /// The friendly name.
        /// </value>
        public string FriendlyName { get; set; }
   /// <summary>
        /// Static method returning data about this PC
        /// </summary>
        /// <returns></returns>
        public static ComputerData Retrieve()
        {
            return new ComputerData()
            {
                FriendlyName = SystemInfo.FriendlyName,
                PrinterList = SystemInfo.UsefulPrinterList
            };
        }

        /// <summary>
        /// Returns packages of at most printersPerPackage printers each, in name order; with no
        /// printers the loop never runs and the list is empty. printersPerPackage must be positive,
        /// since each pass advances the position by it.
        /// </summary>
        public static List<ComputerData> RetrieveMany(int printersPerPackage)
        {
            var list = new List<ComputerData>();
            var unsent = SystemInfo.UsefulPrinterList;

            // Sorting first fixes which printers fall into which package, so the split does not
            // depend on the order SystemInfo returns them in.
            unsent = unsent.OrderBy(x => x.PrinterName).ToList();

            int currentPosition = 0;
            while (currentPosition < unsent.Count)
            {
                var remainingPrinters = unsent.Count - currentPosition;
                // The last package takes only what is left: with 7 printers and 3 per package, the
                // passes start at 0, 3 and 6, and the third has 1 remaining, giving packages of 3,
                // 3 and 1.
                int itemsCount = remainingPrinters < printersPerPackage ? remainingPrinters : printersPerPackage;
                var package = new ComputerData()
                {
                    FriendlyName = SystemInfo.FriendlyName,
                    PrinterList = unsent.Skip(currentPosition).Take(itemsCount).ToList()
                };
                
                list.Add(package);
                currentPosition += itemsCount;
            }

            return list;
        }

        /// <summary>
        /// List of attached printers
        /// </summary>
        public List<PrinterData> PrinterList { get; set; } = new List<PrinterData>();

        public List<AdditionalData> AdditionalData { get; set; } = new List<AdditionalData>();
    }
}
