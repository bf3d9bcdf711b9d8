/*
 * Holds a print job request and checks it before printing. ValidateAndCorrect confirms the named
 * printer exists unless the caller flags it as a Garridor printer, demands user, working group and
 * patient when no PDF is supplied, decodes a supplied Base64 PDF into PdfFileBytes, and swaps an
 * unsupported language for en_US. ToMeasurementData copies the measurement type, date and patient
 * details into a MeasurementData object for later use.
 */
using System;
using System.Linq;
using mTABLET_Print_Service.Core.TCP;
using mTABLET_Print_Service.Extensions;
using Microsoft.Win32;
using Garridor.Api.Core.Data;
using Garridor.Api.Core.Identity;

namespace mTABLET_Print_Service.Core.MessageObjects
{
    /// <summary>
    /// Data for a print job
    /// </summary>
    public class PrintData 
    {
        public string PrinterName { get; set; }
        public byte[] FileData { get; set; }
        public string PdfFile { get; set; }

        private string measurementType;

        public string PdfType { get; set; }
        
        /// <summary>
        /// When no type was set (null, empty or whitespace), falls back to PdfType and stores it in
        /// the field, so later reads keep that value even if PdfType changes afterwards.
        /// </summary>
        public string MeasurementType
        {
            get
            {
                if (String.IsNullOrWhiteSpace(measurementType))
                {
                    measurementType = PdfType;
                }

                return measurementType;
            }
            set
            {
                measurementType = value;
            }
        }

        public DateTime? MeasurementDate { get; set; }
        public long? MeasurementTime { get; set; }

        public ApplicationUser User { get; set; }
        public EcgMeasurement EcgMeasurement { get; set; }
        public WorkingGroup WorkingGroup { get; set; }
        public Patient Patient { get; set; }
        public MeasurementComment MeasurementComment { get; set; }
        public string Language { get; set; }

        /// <summary>
        /// An empty PdfFile string counts as not included, the same as null.
        /// </summary>
        public bool PdfFileIncluded => PdfFile != null && PdfFile.Length > 0;

        public byte[] PdfFileBytes;

        /// <summary>
        /// Stops at the first failed check by throwing PrinterServiceException with InvalidPrinter
        /// or InvalidData; when all pass, it may rewrite Language and fills PdfFileBytes if a PDF
        /// came along.
        /// </summary>
        public void ValidateAndCorrect(bool isGarridorPrinter = false)
        {
            if (!isGarridorPrinter)
            {
                var printer = SystemInfo.GetPrinter(PrinterName);

                if (printer == null)
                {
                    throw new PrinterServiceException(ErrorCode.InvalidPrinter, $"Printer {PrinterName} is not available.");
                }
            }
            //See if gist has to be generated
            if (!PdfFileIncluded)
            {
                // Without a PDF, a missing user, working group or patient rejects the job.
                if (User == null || WorkingGroup == null || Patient == null)
                {
                    throw new PrinterServiceException(ErrorCode.InvalidData, "Invalid data!");
                }
            }

            if (PdfFileIncluded)
            {
                // Malformed Base64 rejects the job; on success the decoded bytes are kept in
                // PdfFileBytes.
                if (!FileHelper.TryConvertFromBase64String(PdfFile, out PdfFileBytes))
                {
                    throw new PrinterServiceException(ErrorCode.InvalidData, "Invalid data!");
                }
            }

            //See if language is supported
            if (!SystemInfo.SupportedLanguages.Any(e => e == Language))
            {
                // Any language not found in SupportedLanguages is replaced rather than rejected.
                Language = "en_US";
            }

        }

        /// <summary>
        /// Without a patient the patient's fields stay empty; the date defaults to now.
        /// </summary>
        public MeasurementData ToMeasurementData()
        {
            // Gender becomes "male" only for Gender.Male; every other value maps to "female", and
            // no patient gives an empty string.
            return new MeasurementData() {
                MeasurementType = MeasurementType,
                MeasurementDate = MeasurementDate ?? DateTime.Now,
                PatientId = Patient?.Id,
                IdNumber = Patient?.IdNumber,
                PatientFirstName = Patient?.FirstName,
                PatientLastName = Patient?.LastName,
                PatientBirthDate = Patient?.Birthdate,
                PatientGender = Patient != null ? Patient.Gender == Gender.Male ? "male" : "female" : "",
            };
        }
    }
}
