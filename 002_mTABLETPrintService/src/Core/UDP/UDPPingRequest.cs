using System;
using mTABLET_Print_Service.Extensions;

namespace mTABLET_Print_Service.Core.UDP
{
    public class UDPPingRequest : UDPMessage
    {
        #region Public methods

        /// <summary>
        /// Validates that the contents of this instance are valid. Throws an exception if a problem is encountered.
        /// </summary>
        public override void Validate()
        {
            // A ping must carry exactly the tablet request type and no payload; anything else is
            // rejected before a reply is sent.
            if (RequestType != RequestTypeHelper.UDP.mSERVICETabletRequest)
            {
                throw new ArgumentException(GetType().Name+": Request type invalid.");
            }
            if (Data!=null)
            {
                throw new ArgumentException(GetType().Name + ": Data was not null.");
            }
        }

        #endregion

    }
}
