/*
 * Turns measurement error flags into short display codes. GetErrorCode maps one MeasurementErrors
 * value to its "E" code. ErrorData's two static methods split an integer bitmask into its set bits
 * and cast each bit's value 2^i to MeasurementErrors. One joins the resulting codes into a
 * comma-separated string and the other returns the values as a list.
 */
using System;
using System.Collections.Generic;

namespace AbpiMdApp
{
    /// <summary>
    /// Custom error code implementation
    /// E1 NO OSCILLATIONS
    /// E2 ANOMALIES
    /// </summary>
    public static class MeasurementErrorHelper
    {
        /// <summary>
        /// Takes a single value, not a combination; any value without a case here, including
        /// combined flags, returns "N/A".
        /// </summary>
        public static string GetErrorCode(MeasurementErrors error)
        {
            switch (error)
            {
                case MeasurementErrors.NoOscillations:
                    return "E1";
                case MeasurementErrors.AnomalyDetected:
                    return "E2";
                case MeasurementErrors.Underinflated:
                    return "E3";
                case MeasurementErrors.HeartRateError:
                    return "E4";
                case MeasurementErrors.AbpiIndexError:
                    return "E5";
                case MeasurementErrors.InflationError:
                    return "E6";
                case MeasurementErrors.DeflationTooFast:
                    return "E7";
                case MeasurementErrors.SystolicPressureError:
                    return "E8";
                case MeasurementErrors.DiastolicPressureError:
                    return "E9";
                case MeasurementErrors.MeanPressureError:
                    return "E10";
                case MeasurementErrors.SpikeDetected:
                    return "E11";
                case MeasurementErrors.MeasurementTerminated:
                    return "E12";
                default:
                    return "N/A";
            }
        }

        /// <summary>
        /// Holds one error bitmask per measuring site; the static methods decode such a bitmask.
        /// </summary>
        public class ErrorData
        {
            public int BrachialError { get; set; }
            public int LeftAnkleError { get; set; }
            public int RightAnkleError { get; set; }
            public static string ErrorNumberToErrorString(int ErrorNumber)
            {
                string err = string.Empty;

                // Bit i of the input lands at index i, least significant bit first.
                List<bool> addedErrorCode = new List<bool>();              

                // Zero or negative input skips the loop and gives an empty string. Example: 5 is
                // binary 101, so the list becomes [true, false, true] and the codes for values 1
                // and 4 are joined with ", ".
                while (ErrorNumber >= 1)
                {
                    addedErrorCode.Add(ErrorNumber % 2 == 1);
                    ErrorNumber /= 2;
                }

                for (int i = 0; i < addedErrorCode.Count; i++)
                {
                    if (addedErrorCode[i])
                    {
                        // The first code is written without a separator, so the result has no
                        // leading comma.
                        if (string.IsNullOrEmpty(err))
                        {
                            err = MeasurementErrorHelper.GetErrorCode((MeasurementErrors)Math.Pow(2, i));
                        }
                        else
                        {
                            err += ", " + MeasurementErrorHelper.GetErrorCode((MeasurementErrors)Math.Pow(2, i));
                        }
                    }
                }
                return err;
            }

            /// <summary>
            /// Decodes the bits the same way as ErrorNumberToErrorString but keeps the enum values,
            /// lowest bit first; zero or negative input returns an empty list.
            /// </summary>
            public static List<MeasurementErrors> ErrorNumberToErrorList(int ErrorNumber)
            {
                List <MeasurementErrors> ErrorList = new List<MeasurementErrors>();
                List<bool> addedErrorCode = new List<bool>();
                while (ErrorNumber >= 1)
                {
                    addedErrorCode.Add((ErrorNumber % 2 == 1));
                    ErrorNumber /= 2;
                }

                for (int i = 0; i < addedErrorCode.Count; i++)
                {
                    if (addedErrorCode[i])
                    {
                            ErrorList.Add((MeasurementErrors)Math.Pow(2, i));
                    }
                }
                return ErrorList;
            }
        }

    }

}
