/*
 * Stand-in for PdfSharp.Xps, which no registry here serves: converts the XPS package that WPF writes
 * into a PDF through PDFsharp. It is the plain form that covers the XPS the print service writes:
 * one PDF page per fixed page, of the fixed page's size, with the images that the page's paths are
 * filled with drawn into their viewports under the canvases' and paths' render transforms. Other
 * XPS content (glyphs, vector paths, clips, image viewboxes) is not drawn.
 */
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Xps.XpsModel;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Xml.Linq;

namespace PdfSharp.Xps.XpsModel
{
    public class XpsDocument
    {
        internal Package Package { get; }

        private XpsDocument(Package package)
        {
            Package = package;
        }

        /// <summary>
        /// Opens the XPS package held in the stream, whatever its position.
        /// </summary>
        public static XpsDocument Open(Stream stream)
        {
            stream.Position = 0;
            return new XpsDocument(Package.Open(stream, FileMode.Open, FileAccess.Read));
        }

        /// <summary>
        /// The fixed documents of the package's fixed document sequence, each as its pages' part
        /// names in order.
        /// </summary>
        internal List<List<Uri>> GetDocuments()
        {
            Uri sequence = PackUriHelper.ResolvePartUri(new Uri("/", UriKind.Relative),
                Package.GetRelationshipsByType("http://schemas.microsoft.com/xps/2005/06/fixedrepresentation").First().TargetUri);
            return References(sequence, "DocumentReference")
                .Select(document => References(document, "PageContent").ToList())
                .ToList();
        }

        internal XElement Read(Uri part)
        {
            using (Stream stream = Package.GetPart(part).GetStream())
            {
                return XElement.Load(stream);
            }
        }

        private IEnumerable<Uri> References(Uri part, string element)
        {
            return Read(part).Elements().Where(e => e.Name.LocalName == element)
                .Select(e => PackUriHelper.ResolvePartUri(part, new Uri((string)e.Attribute("Source"), UriKind.RelativeOrAbsolute)));
        }
    }
}

namespace PdfSharp.Xps
{
    public static class XpsConverter
    {
        /// <summary>
        /// Writes the fixed document at documentIndex as a PDF file.
        /// </summary>
        public static void Convert(XpsDocument xpsDocument, string pdfFileName, int documentIndex)
        {
            using (PdfDocument pdf = new PdfDocument())
            {
                foreach (Uri pageUri in xpsDocument.GetDocuments()[documentIndex])
                {
                    XElement fixedPage = xpsDocument.Read(pageUri);
                    PdfPage page = pdf.AddPage();
                    // XPS measures in 1/96 inch, PDF in points (1/72 inch).
                    page.Width = XUnit.FromPoint(Number(fixedPage, "Width") * 0.75);
                    page.Height = XUnit.FromPoint(Number(fixedPage, "Height") * 0.75);
                    using (XGraphics graphics = XGraphics.FromPdfPage(page))
                    {
                        graphics.ScaleTransform(0.75);
                        DrawChildren(xpsDocument.Package, pageUri, fixedPage, graphics);
                    }
                }
                pdf.Save(pdfFileName);
            }
        }

        private static void DrawChildren(Package package, Uri pageUri, XElement parent, XGraphics graphics)
        {
            foreach (XElement element in parent.Elements().Where(e => e.Name.LocalName == "Canvas" || e.Name.LocalName == "Path"))
            {
                XGraphicsState state = graphics.Save();
                string transform = (string)element.Attribute("RenderTransform")
                    ?? (string)element.Elements().Where(e => e.Name.LocalName.EndsWith(".RenderTransform")).Elements().FirstOrDefault()?.Attribute("Matrix");
                if (transform != null)
                {
                    double[] m = Numbers(transform);
                    graphics.MultiplyTransform(new XMatrix(m[0], m[1], m[2], m[3], m[4], m[5]));
                }

                if (element.Name.LocalName == "Canvas")
                {
                    DrawChildren(package, pageUri, element, graphics);
                }
                else
                {
                    // The brush stands in the path, or in the page's resources under the key its Fill names.
                    string fill = (string)element.Attribute("Fill");
                    XElement brush = fill != null && fill.StartsWith("{StaticResource ")
                        ? element.AncestorsAndSelf().Last().Descendants().FirstOrDefault(e => e.Name.LocalName == "ImageBrush"
                            && (string)e.Attribute(XName.Get("Key", "http://schemas.microsoft.com/winfx/2006/xaml")) == fill.Substring(16).TrimEnd('}').Trim())
                        : element.Descendants().FirstOrDefault(e => e.Name.LocalName == "ImageBrush");
                    if (brush != null)
                    {
                        Uri image = PackUriHelper.ResolvePartUri(pageUri, new Uri((string)brush.Attribute("ImageSource"), UriKind.RelativeOrAbsolute));
                        double[] viewport = Numbers((string)brush.Attribute("Viewport"));
                        // PDFsharp reads images from a seekable stream only.
                        MemoryStream bytes = new MemoryStream();
                        using (Stream stream = package.GetPart(image).GetStream())
                        {
                            stream.CopyTo(bytes);
                        }
                        using (XImage xImage = XImage.FromStream(bytes))
                        {
                            graphics.DrawImage(xImage, viewport[0], viewport[1], viewport[2], viewport[3]);
                        }
                    }
                }
                graphics.Restore(state);
            }
        }

        private static double Number(XElement element, string attribute)
        {
            return double.Parse((string)element.Attribute(attribute), CultureInfo.InvariantCulture);
        }

        private static double[] Numbers(string text)
        {
            return text.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(n => double.Parse(n, CultureInfo.InvariantCulture)).ToArray();
        }
    }
}
