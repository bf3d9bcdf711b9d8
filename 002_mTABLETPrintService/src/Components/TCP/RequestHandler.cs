/*
 * Turns one received line into a command, with all the work done in the constructor. The
 * constructor parses the line as a TCPMessage and, if deserialisation and Validate both succeed,
 * passes it with the connection to CommandHandler. Otherwise it replies with an
 * InvalidMessageFormat error.
 */
using log4net;
using mTABLET_Print_Service.Core.TCP;
using mTABLET_Print_Service.Extensions;
using Newtonsoft.Json;
using System;
using System.Net.Sockets;

namespace mTABLET_Print_Service.Components.TCP {
	public class RequestHandler {
		private static ILog Log = LogManager.GetLogger(typeof(RequestHandler));

		public CommunicationHandler CommunicationHandler { get; set; }
		public string Message { get; set; }

		public RequestHandler(string Message, CommunicationHandler Handler) {
			this.CommunicationHandler = Handler;
			this.Message = Message;

			Log.Info($"RequestHandler {this.GetHashCode()} created for client {Handler.Client.GetHashCode()}. Attempting to parse message.");

			if (TryParseMessage(Message, out TCPMessage message)) {
				Log.Info($"Message parsing for RequestHandler {this.GetHashCode()} successful. Client is {Handler.Client.GetHashCode()} Message RequestId is {message.RequestId}. RequestType is {message.RequestType}. Passing to CommandHandler.");
				CommandHandler.HandleCommand(message, this.CommunicationHandler);
			}
			else {
				Log.Warn($"Message parsing for RequestHandler {this.GetHashCode()} failed. Client is {Handler.Client.GetHashCode()}. Message content is {Message}.");
				// message is null when deserialisation or validation fails, so the error reply
				// then carries Guid.Empty because the request's id could not be read.
				new ErrorHandler(
					message?.RequestId ?? Guid.Empty,
					new ErrorDescriptor() {
						ErrorCode = Core.ErrorCode.InvalidMessageFormat,
						ErrorDescription = "",
						Exception = null
					},
					Handler
				);
			}
		}

		/// <summary>
		/// Any exception from deserialisation or from Validate turns into false. JSON text that is
		/// just null deserialises to null, whose Validate call throws, so that input also yields
		/// false.
		/// </summary>
		public bool TryParseMessage(string Message, out TCPMessage message) {
			message = null;
			try {

				if (Config.Debug.IsDebugEnabled) {
					Log.Debug("Parsing message with content: " + Message);
				}
				var tmpMessage = JsonConvert.DeserializeObject<TCPMessage>(Message);
				tmpMessage.Validate();
				message = tmpMessage;
				if (Config.Debug.IsDebugEnabled) {
					Log.Debug("Parsing message with content " + Message + " succeeded.");
				}
				return true;
			}
			catch (Exception ex) {
				if (Config.Debug.IsDebugEnabled) {
					Log.Debug($"Parsing message with content {Message} failed. Reason: ", ex);
				}
				return false;
			}
		}
	}
}
