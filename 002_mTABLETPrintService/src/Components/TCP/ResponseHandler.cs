/*
 * Sends a success reply: the payload goes into a TCPMessage of type "success" with the request's
 * RequestId and is written out through the connection's Respond.
 */
using log4net;
using mTABLET_Print_Service.Core.TCP;
using System;

namespace mTABLET_Print_Service.Components.TCP {
	public class ResponseHandler {
		private static ILog Log = LogManager.GetLogger(typeof(ResponseHandler));

		public ResponseHandler(Guid RequestId, Object Payload, CommunicationHandler handler) {
			Log.Info($"Generating success response for Client {handler.Client.GetHashCode()}, message {RequestId}.");

			var message = new TCPMessage() {
				RequestId = RequestId,
				Data = Payload,
				RequestType = "success"
			};

			handler.Respond(message);
		}
	}
}
