/*
 * Error codes sent to clients in ErrorDescriptor.ErrorCode: each is the prefix EP plus four
 * digits, with EPXXXX for errors that have no number. PortType names three socket roles: TCP
 * listening, UDP listening and UDP transmitting.
 */
namespace mTABLET_Print_Service.Core {
	public static class ErrorCode {
		public const string UndocumentedError = "EPXXXX";
		public const string InvalidData = "EP0001";
		public const string NoSuchPrinter = "EP0002";
		public const string InvalidMessageFormat = "EP0003";
		public const string InvalidPrinter = "EP0004";
		public const string ErrorPrinting = "EP0005";
		public const string InvalidImageFormat = "EP0006";
		public const string PrintBlocked = "EP0007";
		public const string PrinterNotAvailable = "EP0008";
		public const string OutOfPaper = "EP0009";
		public const string PrinterNeedsUserIntervention = "EP0010";
		public const string PrintCancelled = "EP0011";
		public const string PrintServerNotAvailable = "EP0012";
	}

	public enum PortType {
		TCPListen,
		UDPListen,
		UDPTransmit
	}
}
