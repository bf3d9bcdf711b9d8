/*
 * Holds the request-type strings for both protocols. The UDP names are static read-only fields and
 * the TCP names are constants. ValidRequests pairs each of the twelve TCP constants with a
 * description. IsValidRequest accepts a string only when it exactly equals one of those names, so
 * a new request type must be added to ValidRequests as well as declared, or it is rejected.
 */
using mTABLET_Print_Service.Core.TCP;
using System.Collections.Generic;
using System.Linq;

namespace mTABLET_Print_Service.Extensions {
	public static class RequestTypeHelper {
		public static class UDP {
			/// <summary>
			/// Unlike the TCP names, these are static readonly fields, not constants.
			/// </summary>
			public readonly static string mSERVICETabletRequest = "mservice_tablet_request";
			public readonly static string mSERVICETabletResponse = "mservice_tablet_response";
		}

		public static class TCP {
			public const string PrinterListRequest = "printer_list";
			public const string PrinterDetailsRequest = "printer_details";
			public const string ServiceInfoRequest = "service_info";
			public const string PrintMeasurementECGRequest = "print_measurement_ecg";
			public const string PrintMeasurementBPRequest = "print_measurement_bp";
			public const string PrintMeasurementABIRequest = "print_measurement_abi";
			public const string PrintMeasurementSPO2Request = "print_measurement_spo2";
			public const string PrintMeasurementABPRequest = "print_measurement_abp";
			public const string PrintImageRequest = "print_image";
			public const string PrintPdfRequest = "print_pdf";
			public const string PrintTestPageRequest = "print_test_page";
			public const string StopService = "stop_service";

			/// <summary>
			/// Uses an ordinal, case-sensitive comparison against each entry: "Print_Image" fails,
			/// and so does null, since no entry has a null name.
			/// </summary>
			public static bool IsValidRequest(string Request) {
				return TCP.ValidRequests.Any(e => e.Name == Request);
			}

			/// <summary>
			/// IsValidRequest scans these entries in order; the descriptions play no part in that
			/// check.
			/// </summary>
			public static readonly List<RequestData> ValidRequests = new List<RequestData>() {
				new RequestData { Name = PrinterListRequest, Description = "Retrieves an updated list of available printers." },
				new RequestData { Name = PrinterDetailsRequest, Description = "Retrieves details on a printer by name." },
				new RequestData { Name = ServiceInfoRequest, Description = "Returns info on the service, such as version, supported requests..." },
				new RequestData { Name = PrintMeasurementECGRequest, Description = "Prints out an ECG result on the selected printer." },
				new RequestData { Name = PrintMeasurementABIRequest, Description = "Prints out an ABI result on the selected printer." },
				new RequestData { Name = PrintMeasurementBPRequest, Description = "Prints out an BP result on the selected printer." },
				new RequestData { Name = PrintMeasurementSPO2Request, Description = "Prints out an SPO2 result on the selected printer." },
				new RequestData { Name = PrintMeasurementABPRequest, Description = "Prints out an ABP result on the selected printer." },
				new RequestData { Name = PrintImageRequest, Description = "Prints the sent image." },
				new RequestData { Name = PrintPdfRequest, Description = "Prints the sent pdf file." },
				new RequestData { Name = PrintTestPageRequest, Description = "Prints the test page." },
				new RequestData { Name = StopService, Description = "Stops the print service." },
			};
		}
	}
}
