/*
 * Fills a resting-ECG sheet's text values from measurement, patient, user and comment records, and
 * draws the lead traces as WPF shapes on the DataCanvas child. DrawEcgLines reads DataCanvas's
 * laid-out size, gets each row's height from GetDimensions and each row's centre from GetOffsets,
 * then calls DrawEcgLine once per lead and once more for a lead II rhythm strip. Trace widths come
 * from sample index × speed and heights from sample value × sensitivity, both converted through
 * FromMillimeterToPixel. FillData runs before SetCompanyName, because FillData clears the company
 * name. Layout (Remeasure) runs before drawing, because the drawing code reads ActualWidth and
 * ActualHeight.
 */
using Garridor.Api.Core.Data;
using Garridor.Api.Core.Identity;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace WPFPrintLibrary
{
	/// <summary>
	/// Interaction logic for EcgCanvas.xaml
	/// </summary>
	public partial class EcgCanvas : Canvas, INotifyPropertyChanged
	{
		/// <summary>
		/// Static, so every sheet shares one font instance. It is resolved from the Fonts folder of
		/// the application's resources through a pack URI.
		/// </summary>
		private static FontFamily ProximaNova = new FontFamily("pack://application:,,,/Fonts/#Proxima Nova");

		public string ApplicationVersion
		{
			get { Version version = System.Reflection.Assembly.GetEntryAssembly().GetName().Version;
				return string.Format("{0}.{1}.{2}", version.Major, version.Minor, version.Build); }
		}

		public double ScaleX { get; set; }
		public double ScaleY { get; set; }
		/// <summary>
		/// Remeasure adds these to the arrange position.
		/// </summary>
		public double OffsetX { get; set; }
		public double OffsetY { get; set; }
		public double GridWidth { get; set; }
		public double GridHeight { get; set; }

		public System.Windows.Media.ImageSource Logo { get; set; }
		/// <summary>
		/// Every label/value pair below starts with a sample default. FillData assigns every value
		/// property, so a null measurement leaves them null rather than at these defaults.
		/// </summary>
		public string HRLabel { get; set; } = "HR";
		public string HRValue { get; set; } = "00";
		public string PRLabel { get; set; } = "PR";
		public string PRValue { get; set; } = "000";
		public string RRLabel { get; set; } = "RR";
		public string RRValue { get; set; } = "001";
		public string PLabel { get; set; } = "P";
		public string PValue { get; set; } = "002";
		/// <summary>
		/// FillData fills DP, DQRS and DT from the P, QRS and T axes. HR, RR, PR, P, QT, QRS and
		/// QTc hold rates and intervals.
		/// </summary>
		public string DPLabel { get; set; } = "P";
		public string DPValue { get; set; } = "003";
		public string DQRSLabel { get; set; } = "QRS";
		public string DQRSValue { get; set; } = "004";
		public string DTLabel { get; set; } = "T";
		public string DTValue { get; set; } = "005";
		public string QTLabel { get; set; } = "QT";
		public string QTValue { get; set; } = "007";
		public string QRSLabel { get; set; } = "QRS";
		public string QRSValue { get; set; } = "004";
		public string QTcLabel { get; set; } = "QTc";
		public string QTcValue { get; set; } = "009";

		/// <summary>
		/// FillData fills these amplitude values as the raw value divided by 1000, with two
		/// decimals.
		/// </summary>
		public string P2Label { get; set; } = "P(II)";
		public string P2Value { get; set; } = "010";
		public string SV1Label { get; set; } = "S(V1)";
		public string SV1Value { get; set; } = "011";
		public string RV5Label { get; set; } = "R(V5)";
		public string RV5Value { get; set; } = "012";
		public string SokolLabel { get; set; } = "Sokol";
		public string SokolValue { get; set; } = "013";

		/// <summary>
		/// Plot settings. DrawEcgLines reads sensitivity and speed from the measurement record, not
		/// from these strings, so these only affect the printed text.
		/// </summary>
		public string SensitivityValue { get; set; } = "000";
		public string SpeedValue { get; set; } = "00";
		public string HighPassValue { get; set; } = "0.00";
		public string LowPassValue { get; set; } = "000";
		public string NotchValue { get; set; } = "F00";
		public string DurationValue { get; set; } = "360";
		public string DurationLabel { get; set; } = "Duration";
		/// <summary>
		/// Evaluated once, when the instance is constructed, and formatted with the current
		/// culture.
		/// </summary>
		public string DateOfMeasurementValues { get; set; } = DateTime.Now.ToString();
		public string DoctorLabel { get; set; } = "Doctor";
		public string DoctorValue { get; set; } = "Test Doctor";
		public string StandardValue { get; set; } = "MTABSYSECG";
		public string SerialValue { get; set; } = "0211-JTTE";
		/// <summary>
		/// FillData resets this to empty, so SetCompanyName only has an effect if it is called
		/// afterwards.
		/// </summary>
		public string CompanyNameValue { get; set; } = "GARRIDOR ltd.";

		
		public string SexValue { get; set; } = "Unknown";

		public string HeartRateUnit { get; set; } = "bpm";
		public string DurationUnit { get; set; } = "s";
		public string FilterUnit { get; set; } = "Hz";
		public string SpeedUnit { get; set; } = "mm/s";
		public string SensitivityUnit { get; set; } = "mm/mV";
		public string MilliSecondUnit { get; set; } = "ms";
		public string DegreesUnit { get; set; } = "°";
		public string MilliVoltsUnit { get; set; } = "mV";
		public string InterpretationValue { get; set; } = "Lorem ipsum dolor sit amet, consectetur adipiscing elit. Maecenas luctus purus eu mi commodo, nec ultrices risus facilisis. Praesent ac erat et ex lacinia rhoncus. ";
		public string CommentValue { get; set; } = "Lorem ipsum dolor sit amet, consectetur adipiscing elit. Maecenas luctus purus eu mi commodo, nec ultrices risus facilisis. Praesent ac erat et ex lacinia rhoncus. Cras gravida dictum tellus, ultrices aliquet odio pulvinar nec.";
		public string PatientName { get; set; } = "Smith, John";
		public string DateOfBirthLabel { get; set; } = "Age";
		public string SexLabel { get; set; } = "Sex";
		/// <summary>
		/// FillData stores the patient's age in whole years here, or "Unknown".
		/// </summary>
		public string DateOfBirthValue { get; set; } = DateTime.UtcNow.Year.ToString();
		public string RestingElectrocardiogramLabel { get; set; } = "Resting Electrocardiogram".ToUpper();
		/// <summary>
		/// Layout spacings are kept in pixels. TextSpace is left for the lead title, and
		/// SampleSignalLength holds the 5 mm calibration pulse plus a 1 mm gap before the trace
		/// starts.
		/// </summary>
		private double PaddingTop = ConversionHelper.FromMillimeterToPixel(1f);
		private double PaddingBottom = ConversionHelper.FromMillimeterToPixel(1f);
		private double MarginsHorizontal = ConversionHelper.FromMillimeterToPixel(2f);
		private double TextSpace = ConversionHelper.FromMillimeterToPixel(6f);
		private double SpaceBetweenLines = ConversionHelper.FromMillimeterToPixel(6f);
		private double SampleSignalLength = ConversionHelper.FromMillimeterToPixel(6f);
		public EcgCanvas()
		{
			
			InitializeComponent();
			// Points bindings at the control itself, so that PropertyChanged raised by SetLogo and
			// SetCompanyName reaches them.
			DataContext = this;
		}

		/// <summary>
		/// Builds the whole sheet for a landscape page, as wide as printArea is tall: fills the
		/// values, lays the sheet out, then draws the grid and, when fileData holds twelve leads,
		/// the traces. The callers set the logo and the company name afterwards.
		/// </summary>
		public EcgCanvas(Rect printArea, string language, Garridor.Api.Core.Data.EcgMeasurement measurement, Patient patient, ApplicationUser user, WorkingGroup workingGroup, Stream fileData, MeasurementComment comment, double scaleX, double scaleY, double offsetX, double offsetY) : this()
		{
			PrintArea = printArea;
			ScaleX = scaleX;
			ScaleY = scaleY;
			OffsetX = offsetX;
			OffsetY = offsetY;
			RenderTransform = new ScaleTransform(ScaleX, ScaleY);
			Width = printArea.Height;
			Height = printArea.Width;

			MeasurementData.ECGMeasurement data = fileData != null ? new MeasurementData.ECGMeasurement(fileData) : null;
			FillData(language, data, measurement, patient, user, workingGroup, comment);
			// The header's bindings attach at the first layout pass and take FillData's values.
			Remeasure();

			// The traces get the room below the texts.
			Header.Width = Width;
			Header.Measure(new Size(Width, double.PositiveInfinity));
			SetTop(DataCanvas, Header.DesiredSize.Height);
			DataCanvas.Width = Width;
			DataCanvas.Height = Height - Header.DesiredSize.Height;

			Remeasure();
			DrawGrid(DataCanvas.Width, DataCanvas.Height);
			if (data?.precisionData.data?.Length >= MeasurementData.ECGMeasurement.NumberOfChannels)
			{
				DrawEcgLines(data, measurement);
			}
		}
		/// <summary>
		/// Remeasure arranges with a width taken from PrintArea.Height and a height taken from
		/// PrintArea.Width.
		/// </summary>
		private Rect PrintArea;


		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// The plain property setters and FillData raise no notification, so bindings see FillData's
		/// values only when they are first evaluated or refreshed. DataContext is set after
		/// InitializeComponent, so the bindings wait for the first layout pass, which the sheet's
		/// constructor runs after FillData; SetLogo and SetCompanyName refresh their own.
		/// </summary>
		private void NotifyPropertyChanged(string propertyName = "")
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}



		/// <summary>
		/// Every parameter is optional. Each value reads through null-conditionals, so a missing
		/// record leaves its fields null instead of throwing. Numbers are formatted with the
		/// current culture, so the decimal separator may be a comma.
		/// </summary>
		public void FillData(
			string Language = null,
			MeasurementData.ECGMeasurement MeasurementData = null,
			Garridor.Api.Core.Data.EcgMeasurement Measurement = null, Patient Patient = null, ApplicationUser User = null, WorkingGroup WorkingGroup = null, MeasurementComment Comment = null
			)
		{
			HRValue = Measurement?.HeartRate.ToString("F0");
			RRValue = Measurement?.RRate.ToString("F0");
			PRValue = Measurement?.PRInterval.ToString("F0");
			PValue = Measurement?.PDuration.ToString("F0");
			QTValue = Measurement?.QTInterval.ToString("F0");
			QRSValue = Measurement?.QRSDuration.ToString("F0");
			QTcValue = Measurement?.QTCInterval.ToString("F0");
			DPValue = Measurement?.PAxis.ToString("F0");
			DQRSValue = Measurement?.QRSAxis.ToString("F0");
			DTValue = Measurement?.TAxis.ToString("F0");
			// Example: Pii 1250 becomes 1.25 and prints as "1.25".
			P2Value = Measurement != null ? (Measurement.Pii * 0.001).ToString("F2") : null;
			SV1Value = Measurement != null ? (Measurement.Sv1 * 0.001).ToString("F2") : null;
			RV5Value = Measurement != null ? (Measurement.Rv5 * 0.001).ToString("F2") : null;
			SokolValue = Measurement != null ? (Measurement.Sokol * 0.001).ToString("F2") : null;
			CommentValue = Comment?.CommentText;
			// Removes the bracketed tags and adds a space after each semicolon. "A;[N]B" becomes
			// "A; B".
			InterpretationValue = Measurement?.Interpretation?.Replace("[R]", "").Replace("[S]", "").Replace("[N]", "").Replace("[D]", "").Replace("[H]", "").Replace(";", "; ");

			SensitivityValue = Measurement?.PlotSensitivity.ToString("F0");
			SpeedValue = Measurement?.PlotSpeed.ToString("F1");
			HighPassValue = Measurement?.HighPass.ToString("F2");
			LowPassValue = Measurement?.LowPass.ToString("F0");
			// String concatenation treats null as empty, so a missing measurement gives "F". Notch
			// 50 gives "F50".
			NotchValue = "F" + Measurement?.Notch.ToString("F0");
			// Takes the sample count of the first lead divided by 1000 as seconds. Any missing
			// level gives 0. Math.Round uses banker's rounding, so 2500 samples give 2.5, which
			// rounds to "2". "N0" adds group separators.
			DurationValue = Math.Round((MeasurementData?.precisionData?.data?[0]?.Count() ?? 0) / 1000d, 0).ToString("N0");
			// ToLocalTime treats an Unspecified kind as UTC.
			DateOfMeasurementValues = Measurement?.MeasurementDate.ToLocalTime().ToString();
			DoctorValue = User?.GetFullName();
			CompanyNameValue = "";
			SerialValue = Measurement?.ModuleSerial;

			// A null patient gives ", ".
			PatientName = $"{Patient?.LastName}, {Patient?.FirstName}";

			try
			{
				// Age is elapsed days / 365.25, truncated. For example, 10000 days gives 27.38,
				// which prints as 27. A null patient throws inside the try, and the catch turns
				// that into "Unknown".
				DateOfBirthValue = ((int)((DateTime.UtcNow - Patient.Birthdate).TotalDays / 365.25)).ToString();
			}
			catch
			{
				DateOfBirthValue = "Unknown";
			}
			if (Patient != null)
			{
				// Any gender other than Male prints as "Female". With no patient, SexValue keeps
				// whatever it held before.
				SexValue = Patient?.Gender == Gender.Male ? "Male" : "Female";
			}
		}

		public void SetLogo(FileInfo LogoFile)
		{
			// A file that does not exist clears the logo. An existing file is loaded by its
			// absolute path as a file URI.
			Logo = LogoFile.Exists ? new BitmapImage(new Uri(LogoFile.FullName)) : null;
			NotifyPropertyChanged(nameof(Logo));
		}

		public void SetCompanyName(string CompanyName)
		{
			CompanyNameValue = CompanyName;
			NotifyPropertyChanged(nameof(CompanyNameValue));
		}

		/// <summary>
		/// Runs measure, arrange and UpdateLayout synchronously, so that ActualWidth and
		/// ActualHeight are current before DrawEcgLines reads them.
		/// </summary>
		public void Remeasure()
		{
			Measure(new Size(double.MaxValue, double.MaxValue));
			Arrange(new Rect(PrintArea.Height + OffsetX, PrintArea.Width + OffsetY, PrintArea.Height, PrintArea.Width));
			UpdateLayout();
		}

		public void ArrangeElement()
		{
		}

		public delegate void PrintHandler();
		public event PrintHandler PrintReady;
		/// <summary>
		/// Only raises PrintReady. With no subscriber nothing happens, so the actual printing is
		/// done by whoever listens.
		/// </summary>
		public void SetupForPrint()
		{
			PrintReady?.Invoke();
		}

		/// <summary>
		/// Draws three passes of lines at a 1 mm step: major vertical lines every 5 mm, minor
		/// vertical lines at the remaining millimetres, and major horizontal lines every 5 mm. No
		/// minor horizontal lines are drawn. StrokeDashArray values are multiples of the stroke
		/// thickness, so these patterns print as dots.
		/// </summary>
		private void DrawGrid(double width, double height)
		{

			double gridsize = ConversionHelper.FromMillimeterToPixel(1);
			SolidColorBrush minorLineColor = Brushes.Black;
			SolidColorBrush majorLineColor = Brushes.Black;
			int rowCount = 5;

			for (int rowCounter = 0; rowCounter * gridsize <= width; rowCounter += rowCount)
			{
				double StartX = rowCounter * gridsize;
				Line line = new Line
				{
					X1 = 0,
					Y1 = 0,
					X2 = 0,
					Y2 = height,
					StrokeThickness = ConversionHelper.FromMillimeterToPixel(0.2),
					StrokeDashArray = { 0.5, 2.0 },
					Stroke = majorLineColor
				};

				SetTop(line, 0);
				SetLeft(line, StartX);

				DataCanvas.Children.Add(line);

			}
			for (int rowCounter = 0; rowCounter * gridsize <= width; rowCounter += 1)
			{
				if ((rowCounter) % rowCount != 0)
				{
					double StartX = rowCounter * gridsize;
					if ((rowCounter) % rowCount != 0)
					{
						Line line = new Line
						{
							X1 = 0,
							Y1 = 0,
							X2 = 0,
							Y2 = height,
							StrokeThickness = ConversionHelper.FromMillimeterToPixel(0.1),
							StrokeDashArray = { 0, 10, 1, 9, 1, 9, 1, 9, 1, 9 },
							Stroke = minorLineColor
						};

						SetTop(line, 0);
						SetLeft(line, StartX);

						DataCanvas.Children.Add(line);
					}
				}
			}
			for (int columnCounter = 0; columnCounter * gridsize <= height; columnCounter += rowCount)
			{
				double StartY = columnCounter * gridsize;

				Line line = new Line
				{
					X1 = 0,
					Y1 = 0,
					X2 = width,
					Y2 = 0,
					StrokeThickness = ConversionHelper.FromMillimeterToPixel(0.2),
					StrokeDashArray = { 0, 2.5, 0.5, 2, 0.5, 2, 0.5, 2, 0.5, 2, 0.5, 2, 0.5, 2, 0.5, 2, 0.5, 2, 0.5, 2 },
					Stroke = majorLineColor
				};

				SetTop(line, StartY);
				SetLeft(line, 0);

				DataCanvas.Children.Add(line);

			}
		}
		/// <summary>
		/// Needs at least twelve leads in mData.precisionData.data and a non-null Measurement.
		/// </summary>
		public void DrawEcgLines(MeasurementData.ECGMeasurement mData, Garridor.Api.Core.Data.EcgMeasurement Measurement)
		{
			double width = DataCanvas.ActualWidth;
			double height = DataCanvas.ActualHeight;
			double startY = PaddingTop;
			// Two columns share what is left of the width after both margins, two title spaces,
			// two pulse spaces and one gap. Example: 277 mm − 4 − 12 − 12 − 6 = 243, so each
			// column gets 121.5 mm, which is 4.86 s at 25 mm/s.
			double maxLength = (width - MarginsHorizontal * 2f - 2f * TextSpace - 2f * SampleSignalLength - SpaceBetweenLines) / 2f;
			double[] lineHeight = GetDimensions(mData.precisionData.data, maxLength, Measurement.PlotSensitivity, Measurement.PlotSpeed);
			double[] offsets = GetOffsets(lineHeight, height - PaddingTop - PaddingBottom);
			string[] titles = new[]{ "I", "II", "III", "aVR", "aVL", "aVF",
				"V1", "V2", "V3", "V4", "V5", "V6" };
			for (int i = 0; i < 6; i++)
			{
				DrawEcgLine(MarginsHorizontal, startY + offsets[i], mData.precisionData.data[i], maxLength, Measurement.PlotSensitivity, Measurement.PlotSpeed, heightOffset: lineHeight[i] * 0.5, Title: titles[i]);
			}
			for (int i = 0; i < 6; i++)
			{
				// The second column's title starts one SpaceBetweenLines after the end of the
				// first column's trace. That trace starts at margin + TextSpace +
				// SampleSignalLength and runs for maxLength.
				DrawEcgLine(MarginsHorizontal + TextSpace + SpaceBetweenLines + maxLength + SampleSignalLength, startY + offsets[i + 6], mData.precisionData.data[i + 6], maxLength, Measurement.PlotSensitivity, Measurement.PlotSpeed, heightOffset: lineHeight[i + 6] * 0.5, Title: titles[i + 6]);
			}
			// The rhythm strip repeats lead II (data[1]) in the bottom row. Its length is chosen
			// so its trace ends exactly where the second column's traces end.
			DrawEcgLine(MarginsHorizontal, startY + offsets[12], mData.precisionData.data[1], 2f * maxLength + SpaceBetweenLines + TextSpace + SampleSignalLength, Measurement.PlotSensitivity, Measurement.PlotSpeed, heightOffset: lineHeight[12] * 0.5, Title: titles[1]);

		}

		/// <summary>
		/// Slots 0–11 hold the height of each lead's visible window. Slot 12 is for the rhythm
		/// strip and passes double.MaxValue, so GetLineHeight caps the window to the whole lead II
		/// record.
		/// </summary>
		private double[] GetDimensions(short[][] data, double maxLength, double sensitivity, double speed)
		{
			double[] dimensions = new double[13];
			for (int i = 0; i < dimensions.Count() - 1; i++)
			{
				dimensions[i] = GetLineHeight(data[i], maxLength, sensitivity, speed);
			}
			dimensions[12] = GetLineHeight(data[1], double.MaxValue, sensitivity, speed);

			return dimensions;
		}

		/// <summary>
		/// Reserves a bottom band as tall as the rhythm strip, then spreads the leftover height of
		/// each column as six equal gaps. Each offset is the centre of its row. Example: 180
		/// available, strip 20 leaves 160; six rows of 20 give a gap of (160−120)/6 ≈ 6.67, so row
		/// 1 is centred at 20 + 6.67 + 10 = 36.67 and the strip at 170. If the rows need more than
		/// the space, the gap turns negative and rows overlap.
		/// </summary>
		private double[] GetOffsets(double[] dimensions, double maxHeight)
		{
			double rhythmStripHeight = dimensions[12];
			double maxHeightNew = maxHeight - rhythmStripHeight;
			double sumOfFirstColumn = dimensions.Take(6).Sum();
			double sumOfSecondColumn = dimensions.Skip(6).Take(6).Sum();
			double firstDeltaOffset = (maxHeightNew - sumOfFirstColumn) / 6;
			double secondDeltaOffset = (maxHeightNew - sumOfSecondColumn) / 6;

			double[] offsets = new double[13];
			for (int i = 0; i < 6; i++)
			{
				offsets[i] = SumDimensions(dimensions, i, 0) + firstDeltaOffset * i + dimensions[i] * 0.5;
			}
			for (int i = 0; i < 6; i++)
			{
				offsets[i + 6] = SumDimensions(dimensions, i, 6) + secondDeltaOffset * i + dimensions[i + 6] * 0.5;
			}
			offsets[12] = maxHeightNew + rhythmStripHeight * 0.5;


			return offsets;
		}

		/// <summary>
		/// Returns the total height of the first count rows of the column that starts at offset,
		/// i.e. the space taken by the rows above row count.
		/// </summary>
		private double SumDimensions(double[] dimensions, int count, int offset = 0)
		{
			return dimensions.Skip(offset).Take(count).Sum();
		}

		public double GetLineHeight(short[] data, double maxLength, double sensitivity, double speed)
		{
			int start = 0;

			// Counts how many samples fit, assuming 1000 per second: 121.5 mm at 25 mm/s gives
			// 4860. Any count beyond the record is capped to data.Length.
			double length = Math.Round(maxLength / ConversionHelper.FromMillimeterToPixel(speed) * 1000);

			if (length > data.Length)
			{
				length = data.Length;
			}
			// Values are negated because WPF's Y axis points down, so positive voltages plot
			// upward. Each value is scaled by sensitivity × 0.001 mm.
			var points = data.
				Skip(start).
				Take((int)(length - start)).
				Select(L => L * sensitivity * -ConversionHelper.FromMillimeterToPixel(0.001));
			double height = points.Max() - points.Min();
			// Never lower than the calibration pulse height. At 10 mm/mV, a 500-unit range is 5
			// mm, which is raised to 10 mm.
			if (height < ConversionHelper.FromMillimeterToPixel(sensitivity))
			{
				height = ConversionHelper.FromMillimeterToPixel(sensitivity);
			}
			return height;
		}

		/// <summary>
		/// Egy darab ECG-mérési görbe (EKG) kirajzolása
		/// </summary>
		/// <param name="startX">Kezdeti X koordináta</param>
		/// <param name="startY">Kezdeti Y koordináta</param>
		public void DrawEcgLine(double startX, double startY, short[] data, double maxLength, double sensitivity, double speed, double heightOffset = 0, string Title = "")
		{
			// Draws, in order: the title centred on startY, the trace in a box of height
			// heightOffset × 2 centred on startY, and the calibration pulse centred on startY.
			Brush BlackGrey = new SolidColorBrush(WPFPrintLibrary.Resources.GarridorColors.ChartPixelColor);
			double ecgLineWidth = ConversionHelper.FromMillimeterToPixel(0.3);
			List<Point> points = new List<Point>();

			int i = 0;


			double firstPointX = startX;
			double firstPointY = startY;

			int fontSize = 10;

			TextBlock txt = new TextBlock()
			{
				FontFamily = ProximaNova,
				FontSize = fontSize,
				FontWeight = FontWeights.Bold,
				Text = Title,
				Foreground = new SolidColorBrush(WPFPrintLibrary.Resources.GarridorColors.FontBlackColor)
			};
			// Measured first so that DesiredSize.Height is known for the vertical centring.
			txt.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
			DataCanvas.Children.Add(txt);
			SetLeft(txt, startX);
			SetTop(txt, startY - (txt.DesiredSize.Height / 2));


			// Keeps every fifth sample. i steps by 5 below, so X still follows the original sample
			// index; index 10 at 25 mm/s lands at 0.25 mm.
			data = data.Where((d, index) => index % 5 == 0).ToArray();

			// This is the same window GetLineHeight uses, counted in kept samples (× 0.2). delta
			// is half the difference between the row box and this window's range, which centres
			// the trace in its box. A 10 mm box with a 5 mm trace gives delta 2.5 mm.
			double length = Math.Round(maxLength / ConversionHelper.FromMillimeterToPixel(speed) * 1000 * 0.2);
			var pts = data.Take((int)length);
			double dimensionToUse = pts.Max(E => ConversionHelper.FromMillimeterToPixel(sensitivity * E * -0.001))
				- pts.Min(E => ConversionHelper.FromMillimeterToPixel(sensitivity * E * -0.001));
			double delta = (heightOffset * 2 - dimensionToUse) * 0.5;
			// Stops at the first sample whose X would pass maxLength, so the trace never exceeds
			// the column width.
			foreach (short item in data)
			{
				double X = ConversionHelper.FromMillimeterToPixel(speed * 0.001 * i);
				if (X > maxLength)
				{
					break;
				}
				double Y = ConversionHelper.FromMillimeterToPixel(sensitivity * item * -0.001);
				points.Add(new Point(X, Y));
				i += 5;
			}
			List<Point> pulsePoints = new List<Point>();
			// The pulse points are in local coordinates; pathPulse's Canvas placement positions them.
			InsertSampleSignal(pulsePoints, firstPointX + TextSpace, 0, sensitivity, false);

			double minPoint = points.Select(e => e.Y).Min();
			// Shifts the lowest point to delta, so the trace fills delta to delta + range inside
			// the box.
			points = points.Select(e => new Point(e.X, e.Y - minPoint + delta)).ToList();

			// With two or fewer points, neither the trace nor the pulse is drawn, but the title
			// added above stays.
			if (points.Count > 2)
			{
				GeometryGroup ecgGeometry = new GeometryGroup();

				// Joins consecutive points into segments. X strictly increases, so IndexOf finds
				// the current point, and the loop ends at the last one.
				foreach (Point p in points)
				{
					if (p == points.Last())
					{
						break;
					}
					ecgGeometry.Children.Add(
						new LineGeometry(p, points[points.IndexOf(p) + 1])
						);
				}
				GeometryGroup pulseGeometry = new GeometryGroup();


				foreach (Point p in pulsePoints)
				{
					if (p == pulsePoints.Last())
					{
						break;
					}
					pulseGeometry.Children.Add(
						new LineGeometry(p, pulsePoints[pulsePoints.IndexOf(p) + 1])
						);
				}






				System.Windows.Shapes.Path pathEcg = new System.Windows.Shapes.Path() { Data = ecgGeometry, Stroke = BlackGrey, StrokeThickness = ecgLineWidth };
				// The top is the row centre minus heightOffset, and the left edge follows the
				// title space and the pulse space.
				SetTop(pathEcg, firstPointY - heightOffset);
				SetLeft(pathEcg, firstPointX + TextSpace + SampleSignalLength);
				pathEcg.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
				pathEcg.Height = heightOffset * 2;
				pathEcg.VerticalAlignment = VerticalAlignment.Center;
				DataCanvas.Children.Add(pathEcg);



				System.Windows.Shapes.Path pathPulse = new System.Windows.Shapes.Path() { Data = pulseGeometry, Stroke = BlackGrey, StrokeThickness = ecgLineWidth };
				// The pulse spans FromMillimeterToPixel(sensitivity) vertically, so subtracting
				// half of it centres the pulse on the row.
				SetTop(pathPulse, startY - ConversionHelper.FromMillimeterToPixel(sensitivity) * 0.5);
				SetLeft(pathPulse, firstPointX + TextSpace);
				pathPulse.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
				DataCanvas.Children.Add(pathPulse);

			}


		}

		/// <summary>
		/// Adds a 5 mm pulse into g: baseline to 1 mm, a step of one sensitivity height (upward, or
		/// downward when inverse is set) held until 4 mm, then back to baseline until 5 mm.
		/// </summary>
		public void DrawSampleSignal(GeometryGroup g, double startX, double startY, double sensitivity, bool inverse = false)
		{
			List<Point> points = new List<Point> {
				new Point(0, startY+0),
				new Point(ConversionHelper.FromMillimeterToPixel(1), startY+0),
				new Point(ConversionHelper.FromMillimeterToPixel(1), startY+(inverse? -1 : 1) *-ConversionHelper.FromMillimeterToPixel(sensitivity)),
				new Point(ConversionHelper.FromMillimeterToPixel(4), startY+(inverse? -1 : 1) *-ConversionHelper.FromMillimeterToPixel(sensitivity)),
				new Point(ConversionHelper.FromMillimeterToPixel(4), startY+0),
				new Point(ConversionHelper.FromMillimeterToPixel(5), startY+0)
			};

			foreach (Point p in points)
			{
				if (p == points.Last())
				{
					return;
				}
				g.Children.Add(
					new LineGeometry(p, points[points.IndexOf(p) + 1]));
			}
		}

		/// <summary>
		/// Prepends the six pulse points to points, with the baseline at Y =
		/// FromMillimeterToPixel(sensitivity) and the top at Y 0. The result is a 3 mm wide, 1 mV
		/// tall step centred in a 5 mm run.
		/// </summary>
		public void InsertSampleSignal(List<Point> points, double startX, double startY, double sensitivity, bool inverse = false)
		{
			List<Point> pulsePoints = new List<Point> {
			new Point(0, 0+ConversionHelper.FromMillimeterToPixel(sensitivity)),
			new Point(ConversionHelper.FromMillimeterToPixel(1), 0+ConversionHelper.FromMillimeterToPixel(sensitivity)),
			new Point(ConversionHelper.FromMillimeterToPixel(1), 0),
			new Point(ConversionHelper.FromMillimeterToPixel(4), 0),
			new Point(ConversionHelper.FromMillimeterToPixel(4), 0+ConversionHelper.FromMillimeterToPixel(sensitivity)),
			new Point(ConversionHelper.FromMillimeterToPixel(5), 0+ConversionHelper.FromMillimeterToPixel(sensitivity)),
		};
			points.InsertRange(0, pulsePoints);
		}
	}
}
