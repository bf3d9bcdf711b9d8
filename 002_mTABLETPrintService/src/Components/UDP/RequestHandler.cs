/*
 * Handles one received UDP datagram. It decodes the bytes as a JSON ping request and validates it,
 * then answers by sending each item from ComputerData.RetrieveMany(4) back to the sender through a
 * ResponseHandler.
 */
using log4net;
using Newtonsoft.Json;
using mTABLET_Print_Service.Core.MessageObjects;
using mTABLET_Print_Service.Core.UDP;
using System;
using System.Net;
using System.Text;

namespace mTABLET_Print_Service.Components.UDP
{
    public class RequestHandler
    {
        #region Logging

        static ILog Log = LogManager.GetLogger(typeof(RequestHandler));

        #endregion

        #region Declarations

        private byte[] Message;
        private IPEndPoint ClientEndPoint;

        #endregion

        #region Constructors

        public RequestHandler(byte[] Message, IPEndPoint ClientEndPoint)
        {
            this.Message = Message;
            this.ClientEndPoint = ClientEndPoint;
        }

        #endregion

        #region Methods

        public void HandleMessage()
        {
            try
            {
                if (Message == null) throw new ArgumentNullException("Message was null.");
                if (ClientEndPoint == null) throw new ArgumentNullException("IPEndPoint was null.");

                // A null deserialization result is replaced by a default request, which still goes
                // through Validate.
                var request = JsonConvert.DeserializeObject<UDPPingRequest>(Encoding.UTF8.GetString(Message)) ?? new UDPPingRequest();
                request.Validate();

                // Replies go out only after decoding and validation succeed. Any exception on the
                // way is logged here and not rethrown, since this runs on its own handler thread.
                foreach (var data in ComputerData.RetrieveMany(4))
                {
                    Components.UDP.ResponseHandler resp = new Components.UDP.ResponseHandler(data, ClientEndPoint);
                    resp.TransmitResponse();
                }




            }
            catch (Exception e)
            {
                Log.Error("Handling UDP Broadcast mesasge failed. Reason: ", e);
            }
        }

        #endregion

    }
}
