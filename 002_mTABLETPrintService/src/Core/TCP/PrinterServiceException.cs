/*
 * Exception carrying a string error code and description; the description defaults to empty and no
 * message is passed to the base Exception.
 */
using System;

namespace mTABLET_Print_Service.Core.TCP
{
    public class PrinterServiceException : Exception
    {
        public string ErrorCode { get; set; }
        public string ErrorDescription { get; set; }

        public PrinterServiceException(string errorCode, string errorDescription = "")
        {
            ErrorCode = errorCode;
            ErrorDescription = errorDescription;
        }
    }
}
