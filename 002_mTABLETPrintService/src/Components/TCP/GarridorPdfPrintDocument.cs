using Patagames.Pdf.Net;
using Patagames.Pdf.Net.Controls.WinForms;

namespace mTABLET_Print_Service.Components.TCP
{
    /// <summary>
    /// Prints every page of a PDF document on the named printer; the caller names the job through
    /// DocumentName.
    /// </summary>
    public class GarridorPdfPrintDocument : PdfPrintDocument
    {
        /// <param name="mode">0, the one mode there is: each page fitted to the printable area.</param>
        public GarridorPdfPrintDocument(PdfDocument document, string printerName, int mode) : base(document)
        {
            PrinterSettings.PrinterName = printerName;
        }
    }
}
