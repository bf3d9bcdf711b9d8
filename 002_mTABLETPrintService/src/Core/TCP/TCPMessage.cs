using System;
using mTABLET_Print_Service.Extensions;
using Newtonsoft.Json;

namespace mTABLET_Print_Service.Core.TCP
{
    public class TCPMessage
    {
        public string RequestType { get; set; }
        public Guid RequestId { get; set; }
        public object Data { get; set; }

        /// <summary>
        /// Validates that the contents of this instance are valid. Throws an exception if a problem is encountered.
        /// </summary>
        public virtual void Validate()
        {
            // A message needs a known request type and a non-empty RequestId; the whole message is
            // serialized into the exception text to help diagnosis.
            if (!RequestTypeHelper.TCP.IsValidRequest(RequestType) || RequestId == Guid.Empty)
            {
                throw new Exception("Invalid TCP Message: "+JsonConvert.SerializeObject(this));
            }
        }
    }
}
