/*
 * Prints one image page with a caption block underneath. The constructor sets up a portrait
 * PrintDocument for the requested printer and calls Print, which raises PrintPage and runs
 * GeneratePage. GeneratePage loads an embedded font and shrinks the image to fit inside the page
 * minus its margins. It draws the image, writes a timestamp, user, patient and comment below it,
 * and frees its fonts and image before returning.
 */
using log4net;
using Patagames.Pdf.Net;
using mTABLET_Print_Service.Extensions;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using VerticalAlignment = System.Windows.VerticalAlignment;

namespace mTABLET_Print_Service.Components.TCP {
	public class ImagePrintJob {
		private static ILog Log = LogManager.GetLogger(typeof(ImagePrintJob));
		/// <summary>
		/// Used only to tag this job's log lines.
		/// </summary>
		private Guid JobId = Guid.NewGuid();

		private Core.MessageObjects.ImagePrintData pData { get; set; }

		public ImagePrintJob(Core.MessageObjects.ImagePrintData pData) {
			Log.Info($"Started Image Print Job {JobId} using data {pData?.GetHashCode()}. The requested printer is {pData?.PrinterName}.");
			this.pData = pData;

			var pd = new PrintDocument();
			pd.PrinterSettings = new PrinterSettings();
			pd.PrinterSettings.PrinterName = pData.PrinterName;
			pd.PrinterSettings.DefaultPageSettings.Landscape = false;
			pd.PrintPage += GeneratePage;
			// GeneratePage never sets HasMorePages, so the document prints as a single page.
			pd.Print();
		}

		private void GeneratePage(object sender, PrintPageEventArgs e) {
			// Without data, nothing is drawn and the page stays blank.
			if (pData == null) { return; }

			var privateFontCollection = new System.Drawing.Text.PrivateFontCollection();

			if (Config.Debug.IsDebugEnabled) { Log.Debug($"Image Print Job {JobId} loading custom fonts."); }

			// The font bytes stay pinned while the collection draws with them, and are released
			// after it at the end of the page.
			GCHandle fontHandle;
			using (Stream fontStream = Application.GetResourceStream(new Uri("pack://application:,,,/mTABLET Print Service;component/Resources/roboto-regular.ttf")).Stream) {
				byte[] fontdata = new byte[fontStream.Length];
				fontStream.Read(fontdata, 0, (int)fontStream.Length);
				fontStream.Close();
				fontHandle = GCHandle.Alloc(fontdata, GCHandleType.Pinned);
				privateFontCollection.AddMemoryFont(fontHandle.AddrOfPinnedObject(), fontdata.Length);
			}

			if (Config.Debug.IsDebugEnabled) { Log.Debug($"Image Print Job {JobId} fixing margins. Default Page Size data is {e.PageSettings.PrintableArea.ToJson(true)}."); }

			// Page settings are in hundredths of an inch. Where the printer's hard margin is
			// smaller than 13, it is subtracted from the right margin; otherwise both sides take
			// the hard margin. Example: HardMarginX 5 gives right 8, left 13 and a total of 26,
			// while HardMarginX 20 gives 20, 20 and 60.
			int uncountedLeftMargin = 13;
			int uncountedRightMargin = 13;
			if (uncountedRightMargin > e.PageSettings.HardMarginX)
				uncountedRightMargin -= (int)e.PageSettings.HardMarginX;
			else {
				uncountedRightMargin = (int)e.PageSettings.HardMarginX;
				uncountedLeftMargin = uncountedRightMargin;
			}
			float totalXMargin = uncountedLeftMargin + uncountedRightMargin + e.PageSettings.HardMarginX;

			int uncountedTopMargin = 13;
			int uncountedBottomMargin = 13;
			if (uncountedTopMargin > e.PageSettings.HardMarginY)
				uncountedTopMargin -= (int)e.PageSettings.HardMarginY;
			else {
				uncountedTopMargin = (int)e.PageSettings.HardMarginY;
				uncountedBottomMargin = uncountedTopMargin;
			}
			float totalYMargin = uncountedTopMargin + uncountedBottomMargin + e.PageSettings.HardMarginY;

			// The box starts at the reduced right and top margins and is 4 units narrower and
			// shorter than the space the margins leave. For a paper width of 850 and a total
			// margin of 26, the width is 820.
			var imageBounds = new Rectangle(uncountedRightMargin, uncountedTopMargin,
				(int)(e.PageSettings.PaperSize.Width - totalXMargin - 4f),
				(int)(e.PageSettings.PaperSize.Height - totalYMargin - 4f));

			var sourceImage = pData.GenerateImage() as Bitmap;
			double W = sourceImage.Width;
			double H = sourceImage.Height;
			double x = imageBounds.Width;
			double y = imageBounds.Height;
			// Taking the smaller ratio fits both dimensions and keeps the aspect ratio. A 1000 by
			// 500 image in an 820 by 1050 box scales by 0.82 to 820 by 410, anchored at the box's
			// top-left corner.
			double scale = Math.Min(x / W, y / H);

			imageBounds.Height = (int)(sourceImage.Height * scale);
			imageBounds.Width = (int)(sourceImage.Width * scale);

			if(Config.Debug.IsDebugEnabled) { Log.Debug($"Image Print Job {JobId} fixing margins. Final size is {imageBounds.ToJson(true)}."); }

			e.Graphics.DrawImage(sourceImage, imageBounds);

			// Text rows stack under the image: the headers 9 below it, the timestamp and values 7
			// lower, the comment prompt 21 below those and the comment text 12 further down. The
			// three columns sit at fixed x positions.
			var bottom = imageBounds.Y + imageBounds.Height + 9; //hard coded image/text separation
			var dateOffset = bottom + 7;
			var commentPrompt = dateOffset + 11 + 10;
			var commentOffset = commentPrompt + 6 + 6;
			var firstColumn = 22;
			var secondColumn = 158;
			var thirdColumn = 277;

			// Sizes are in inches, so they do not depend on the page unit; each font uses the one
			// family loaded above.
			var headerFont = new System.Drawing.Font(privateFontCollection.Families.First(), 0.061f, System.Drawing.FontStyle.Bold, GraphicsUnit.Inch);
			var valueFont = new System.Drawing.Font(privateFontCollection.Families.First(), 0.098f, GraphicsUnit.Inch);
			var dateFont = new System.Drawing.Font(privateFontCollection.Families.First(), 0.11f, GraphicsUnit.Inch);
			var brush = Brushes.Black;

			// The month is not zero-padded, the day is, and the hour uses a 24-hour clock.
			e.Graphics.DrawString($"{DateTime.Now.ToString("M.dd.yyyy, H:mm")}", dateFont, brush, firstColumn, dateOffset);

			e.Graphics.DrawString("Comment".ToUpper(), headerFont, brush, firstColumn, commentPrompt);

			e.Graphics.DrawString("Patient".ToUpper(), headerFont, brush, thirdColumn, bottom);
			e.Graphics.DrawString("Doctor".ToUpper(), headerFont, brush, secondColumn, bottom);

			e.Graphics.DrawString($"{this.pData.User?.GetFullName()}", valueFont, brush, secondColumn, dateOffset);
			e.Graphics.DrawString($"{this.pData.Patient?.LastName}, {this.pData.Patient?.FirstName}", valueFont, brush, thirdColumn, dateOffset);

			e.Graphics.DrawString($"{this.pData.Comment?.CommentText}", valueFont, brush, firstColumn, commentOffset);

			// The fonts go first, then the collection, and only then are the pinned font bytes
			// freed, because the collection reads from that memory.
			headerFont.Dispose();
			valueFont.Dispose();
			dateFont.Dispose();
			sourceImage.Dispose();
			privateFontCollection.Dispose();
			fontHandle.Free();

			Log.Info($"Image Print Job {JobId} successfully generated printing page. Passing to printer {pData?.PrinterName}.");
		}
	}
}
