/*
 * Validates the data needed for an ECG printout and builds an EcgCanvas sized to the printer's
 * imageable area. The constructor checks each required object, copies the arguments into fields
 * and flags a missing data key. It then creates Output from those fields plus the scale and offset
 * values. Dispose clears the fields and disposes the file stream.
 */
using Garridor.Api.Core.Data;
using Garridor.Api.Core.Identity;
using System;
using System.Collections.Generic;
using System.IO;
using System.Printing;

namespace WPFPrintLibrary.ECG
{
    public class WPFModifier
    {
        public EcgMeasurement Measurement;
        private Patient Patient;
        private ApplicationUser User;
        private Stream FileData;
        private string Language = "en_US";
        private bool NoData;
        private List<EcgMeasurement> History = new List<EcgMeasurement>();
        private MeasurementComment Comment;
        private WorkingGroup WorkingGroup;
        public bool CanvasGenerated;
        public MemoryStream PDFStream;
        public EcgCanvas Output;

        public WPFModifier(string Language, EcgMeasurement Measurement, Patient Patient, ApplicationUser User, WorkingGroup WorkingGroup, PrintCapabilities printCapabilities, Stream FileData = null, MeasurementComment Comment = null, double ScaleX = 1, double ScaleY = 1, double OffsetX = 0, double OffsetY = 0)
        {
            // The null checks run in this order, so only the first missing object is reported, and
            // its text is carried in Source rather than Message. FileData and Comment may be null.
            if (Measurement == null)
                throw new Exception() { Source = "Measurement does not exist." };
            else if (Patient == null)
                throw new Exception() { Source = "Patient does not exist." };
            else if (WorkingGroup == null)
                throw new Exception() { Source = "Working group does not exist." };
            else if (User == null)
                throw new Exception() { Source = "User does not exist." };
            else
            {
                this.Language = Language;
                this.Measurement = Measurement;
                this.Patient = Patient;
                this.User = User;
                this.WorkingGroup = WorkingGroup;
                this.FileData = FileData;
                this.Comment = Comment;

                // A data key of null, "NoData" or "Empty" marks the measurement as having no data,
                // and any other key leaves NoData false.
                if (Measurement.DataKey == "NoData" || Measurement.DataKey == "Empty" || Measurement.DataKey == null)
                    NoData = true;

                // printCapabilities must not be null here, because its origin and extent become
                // the rectangle the canvas draws in.
                PageImageableArea area = printCapabilities.PageImageableArea;
                Output = new EcgCanvas(new System.Windows.Rect(area.OriginWidth, area.OriginHeight, area.ExtentWidth, area.ExtentHeight), Language, Measurement, Patient, User, WorkingGroup, FileData, Comment, ScaleX, ScaleY, OffsetX, OffsetY);
            }
        }

        public void Dispose()
        {
            Language = null;
            Measurement = null;
            History = null;
            Patient = null;
            User = null;
            // A null FileData throws here and the exception is caught, so the remaining fields
            // still get cleared.
            try { FileData.Dispose(); } catch { }
            Comment = null;
            WorkingGroup = null;
        }
    }
}
