/*
 * Success codes with the prefix SP, the counterpart of the EP error codes.
 */
namespace mTABLET_Print_Service.Core {
	public static class PrintSuccessCode {
		public const string Printed = "SP0001";
		public const string Printing = "SP0002";
		public const string Spooling = "SP0003";
		public const string ReceivedRequest = "SP0004";
	}

}
