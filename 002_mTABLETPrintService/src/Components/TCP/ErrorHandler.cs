/*
 * Sends an error reply: the descriptor goes into a TCPMessage of type "error" under the caller's
 * RequestId, and the constructor writes it out through the connection's Respond.
 */
using log4net;
using mTABLET_Print_Service.Core.TCP;
using mTABLET_Print_Service.Extensions;
using System;

namespace mTABLET_Print_Service.Components.TCP {
	public class ErrorHandler {
		private static ILog Log = LogManager.GetLogger(typeof(ErrorHandler));

		public ErrorHandler(Guid RequestId, ErrorDescriptor Payload, CommunicationHandler handler) {
			Log.Info($"Generating error response for Client {handler.Client?.GetHashCode()}, message {RequestId}. ErrorMessage: {Payload.ToJson(true)}.");
			
			var message = new TCPMessage() {
				RequestId = RequestId,
				Data = Payload,
				RequestType = "error"
			};

			handler.Respond(message);
		}
	}
}
