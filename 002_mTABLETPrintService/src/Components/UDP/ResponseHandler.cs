/*
 * Sends one piece of content back to a client as a JSON UDPMessage tagged as a tablet response,
 * through the shared UDPServer.Default.Send.
 */
using log4net;
using Newtonsoft.Json;
using mTABLET_Print_Service.Core.UDP;
using mTABLET_Print_Service.Extensions;
using System;
using System.Net;

namespace mTABLET_Print_Service.Components.UDP
{
    public class ResponseHandler
    {
        #region Logging

        static ILog Log = LogManager.GetLogger(typeof(RequestHandler));

        #endregion

        #region Declarations

        private object Content;
        private IPEndPoint ClientEndPoint;

        #endregion


        public ResponseHandler(object Content, IPEndPoint ClientEndPoint)
        {
            this.Content = Content;
            this.ClientEndPoint = new IPEndPoint(ClientEndPoint.Address, Config.Ports.UDPBroadcastTransmitPort);
            Log.Info($"Response handler crated for client at {new { IP = ClientEndPoint.Address.ToString(), Port = ClientEndPoint.Port }.ToJson()}");
        }



        #region Methods

        public void TransmitResponse()
        {

            UDPMessage message = new UDPMessage()
            {
                RequestType = RequestTypeHelper.UDP.mSERVICETabletResponse,
                Data = Content
            };





            try
            {
                // Send logs its own send failures; this catch covers serialization errors and
                // errors creating the socket.
                UDPServer.Default.Send(JsonConvert.SerializeObject(message), ClientEndPoint);

            }
            catch (Exception e)
            {
                Log.Error($"Error returning answer for client at {new { IP = ClientEndPoint.Address.ToString(), Port = ClientEndPoint.Port }.ToJson()}. Reason: ", e);
            }



        }

        #endregion

    }
}
