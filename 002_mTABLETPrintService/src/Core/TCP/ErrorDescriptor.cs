/*
 * Holds an error code, its description and an optional causing exception.
 */
using System;

namespace mTABLET_Print_Service.Core.TCP
{
    public class ErrorDescriptor
    {
        public string ErrorCode { get; set; }
        public string ErrorDescription { get; set; }
        public Exception Exception { get; set; }
    }
}
