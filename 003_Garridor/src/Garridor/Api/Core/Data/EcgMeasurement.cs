/*
 * Declares the ECG measurement record. EcgMeasurement adds interval, axis, filter, amplitude and
 * plot values to everything it inherits from Measurement. Its nested Metadata repeats those values
 * plus HeartRate in a standalone class. Both are plain get/set holders with no logic, so unset
 * numbers read as zero and Interpretation reads as null until assigned.
 */
using System;
using System.Linq;

namespace Garridor.Api.Core.Data
{
    /// <summary>
    /// Extends base measurement by ECGMeasurement relevant properties.
    /// </summary>
    public class EcgMeasurement : Measurement
    {
        public short RRate { get; set; }

        public short PRInterval { get; set; }

        public short PDuration { get; set; }

        public short QTInterval { get; set; }

        public short QRSDuration { get; set; }

        public short QTCInterval { get; set; }

        public short PAxis { get; set; }

        public short QRSAxis { get; set; }

        public short TAxis { get; set; }

        /// <summary>
        /// LowPass, HighPass, Notch and PrecisionLowPass are floats, so fractional settings can be
        /// stored; the values are kept exactly as given, with no range check anywhere in this
        /// class.
        /// </summary>
        public float LowPass { get; set; }

        public float HighPass { get; set; }

        public float Notch { get; set; }

        public float Pii { get; set; }

        public float Sv1 { get; set; }

        public float Rv5 { get; set; }

        public float Sokol { get; set; }

        /// <summary>
        /// Interpretation is the only reference-type value here, and it stays null until something
        /// sets it.
        /// </summary>
        public String Interpretation { get; set; }

        public float PlotSpeed { get; set; }

        public float PlotSensitivity { get; set; }

        public short DataSamplingFrequency { get; set; }

        public short PacesCount { get; set; }

        public float PrecisionLowPass { get; set; }

        /// <summary>
        /// Information that needs to be parsed from the ECGMeasurement file itself.
        /// </summary>
        public class Metadata
        {
            /// <summary>
            /// HeartRate is declared here because Metadata does not derive from Measurement, which
            /// is where EcgMeasurement gets its own HeartRate.
            /// </summary>
            public short HeartRate { get; set; }

            public short RRate { get; set; }

            public short PRInterval { get; set; }

            public short PDuration { get; set; }

            public short QTInterval { get; set; }

            public short QRSDuration { get; set; }

            public short QTCInterval { get; set; }

            public short PAxis { get; set; }

            public short QRSAxis { get; set; }

            public short TAxis { get; set; }

            public float LowPass { get; set; }

            public float HighPass { get; set; }

            public float Notch { get; set; }

            public float Pii { get; set; }

            public float Sv1 { get; set; }

            public float Rv5 { get; set; }

            public float Sokol { get; set; }

            public String Interpretation { get; set; }

            public float PlotSpeed { get; set; }

            public float PlotSensitivity { get; set; }

            public short DataSamplingFrequency { get; set; }

            public short PacesCount { get; set; }

            public float PrecisionLowPass { get; set; }
        }
    }
}
