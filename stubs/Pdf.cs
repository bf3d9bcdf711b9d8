/*
 * Stand-in for the Patagames PDF library (Pdfium.Net SDK), which no registry here serves. Its
 * licence check, PdfCommon.Initialize, refuses every key: there is no licence server here. Behind it
 * the document work is real: PdfDocument keeps a PDF read from a stream (Docnet.Core checks that it
 * is one) and writes it to a file, and PdfPrintDocument prints its pages, each rendered through
 * Docnet.Core. Only the members the print service uses are here.
 */
using Docnet.Core;
using Docnet.Core.Models;
using Docnet.Core.Readers;
using Patagames.Pdf.Enums;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Runtime.InteropServices;

namespace Patagames.Pdf.Enums
{
    public enum SaveFlags
    {
        Incremental = 1
    }
}

namespace Patagames.Pdf.Net
{
    public static class PdfCommon
    {
        /// <summary>
        /// The library's licence check. No licence server can be reached here, so every key is
        /// refused.
        /// </summary>
        public static void Initialize(string licenseKey, string unusedA, string unusedB)
        {
            throw new InvalidOperationException("The PDF library's licence cannot be checked: no licence server is reachable, so the key is refused.");
        }
    }

    public class PdfDocument
    {
        internal byte[] Bytes { get; }

        private PdfDocument(byte[] bytes)
        {
            Bytes = bytes;
        }

        /// <summary>
        /// Reads the whole PDF from the stream; bytes that are no PDF throw.
        /// </summary>
        public static PdfDocument Load(Stream stream, object forms, string password, bool unused)
        {
            MemoryStream copy = new MemoryStream();
            stream.CopyTo(copy);
            byte[] bytes = copy.ToArray();
            using (DocLib.Instance.GetDocReader(bytes, new PageDimensions(1)))
            {
                return new PdfDocument(bytes);
            }
        }

        /// <summary>
        /// Writes the document to the file. Nothing in it has changed since it was loaded, so an
        /// incremental save writes the loaded bytes.
        /// </summary>
        public void Save(string fileName, SaveFlags flags, int version)
        {
            File.WriteAllBytes(fileName, Bytes);
        }
    }
}

namespace Patagames.Pdf.Net.Controls.WinForms
{
    /// <summary>
    /// Prints every page of a PdfDocument, each rendered at 300 dpi and drawn to fit the printable
    /// area of the printed page.
    /// </summary>
    public class PdfPrintDocument : PrintDocument
    {
        private readonly PdfDocument document;
        private IDocReader reader;
        private int pageIndex;

        public PdfPrintDocument(PdfDocument document)
        {
            this.document = document;
        }

        protected override void OnBeginPrint(PrintEventArgs e)
        {
            base.OnBeginPrint(e);
            reader = DocLib.Instance.GetDocReader(document.Bytes, new PageDimensions(300 / 72d));
            pageIndex = 0;
        }

        protected override void OnPrintPage(PrintPageEventArgs e)
        {
            base.OnPrintPage(e);
            using (IPageReader page = reader.GetPageReader(pageIndex))
            using (Bitmap bitmap = new Bitmap(page.GetPageWidth(), page.GetPageHeight(), PixelFormat.Format32bppArgb))
            {
                BitmapData data = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.WriteOnly, bitmap.PixelFormat);
                Marshal.Copy(page.GetImage(), 0, data.Scan0, data.Stride * data.Height);
                bitmap.UnlockBits(data);

                RectangleF area = e.Graphics.VisibleClipBounds;
                float scale = Math.Min(area.Width / bitmap.Width, area.Height / bitmap.Height);
                e.Graphics.DrawImage(bitmap, area.X, area.Y, bitmap.Width * scale, bitmap.Height * scale);
            }
            e.HasMorePages = ++pageIndex < reader.GetPageCount();
        }

        protected override void OnEndPrint(PrintEventArgs e)
        {
            reader.Dispose();
            base.OnEndPrint(e);
        }
    }
}
