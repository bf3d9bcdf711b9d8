/*
 * Exercises the print service: the TCP CommunicationHandler's reply to an invalid request and its
 * release of a closed connection, TCP and UDP message validation, and file naming by
 * StringFormatter. It also covers JSON settings files, PrintData checks and conversion, and the
 * user-settings view model's tracking of unsaved changes. The TCP test drives a real loopback
 * socket pair with one end wrapped by the handler, and it reads newline-delimited JSON replies.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Garridor.Api.Core.Data;
using Garridor.Api.Core.Identity;
using mTABLET_Print_Service.Components.TCP;
using mTABLET_Print_Service.Core;
using mTABLET_Print_Service.Core.MessageObjects;
using mTABLET_Print_Service.Core.TCP;
using mTABLET_Print_Service.Core.UDP;
using mTABLET_Print_Service.Extensions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    public class PrintServiceTests
    {
        static string TempFile()
        {
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dat");
        }

        [Fact]
        public void AnInvalidLineGetsOneInvalidFormatErrorReplyAndAClosedConnectionIsReleased()
        {
            // Port 0 lets the OS pick a free port; the listener is stopped once its single
            // connection is accepted.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            TcpClient client = new TcpClient();
            client.Connect((IPEndPoint)listener.LocalEndpoint);
            CommunicationHandler handler = new CommunicationHandler(listener.AcceptTcpClient());
            listener.Stop();

            NetworkStream stream = client.GetStream();
            // AutoFlush sends the line at once; "print_everything" is not a known request type.
            new StreamWriter(stream) { AutoFlush = true }.WriteLine("{\"RequestType\":\"print_everything\"}");
            StreamReader reader = new StreamReader(stream);
            JObject reply = JObject.Parse(reader.ReadLine());

            Assert.Equal("error", (string)reply["RequestType"]);
            // An invalid request gets the empty Guid as its RequestId, with error code EP0003.
            Assert.Equal(Guid.Empty, (Guid)reply["RequestId"]);
            Assert.Equal("EP0003", (string)reply["Data"]["ErrorCode"]);
            // A read that times out after 500 ms shows that only one reply was sent.
            stream.ReadTimeout = 500;
            Assert.Throws<IOException>(() => reader.ReadLine());

            // Shutting down the send side lets the handler see the end of the stream; it then
            // closes the connection, so ReadLine returns null within the longer timeout.
            client.Client.Shutdown(SocketShutdown.Send);
            stream.ReadTimeout = 5000;
            Assert.Null(reader.ReadLine());

            client.Close();
            handler.Dispose();
        }

        [Fact]
        public void MessagesWithAnUnknownTypeOrNoIdOrAPayloadedPingAreRejected()
        {
            // A known type with an id passes; an unknown type or a missing id throws.
            new TCPMessage { RequestType = "printer_list", RequestId = Guid.NewGuid() }.Validate();
            Assert.ThrowsAny<Exception>(() => new TCPMessage { RequestType = "print_everything", RequestId = Guid.NewGuid() }.Validate());
            Assert.ThrowsAny<Exception>(() => new TCPMessage { RequestType = "printer_list" }.Validate());

            // A ping is valid only with the request type and no Data; the response type or any
            // payload throws ArgumentException.
            new UDPPingRequest { RequestType = "mservice_tablet_request" }.Validate();
            Assert.Throws<ArgumentException>(() => new UDPPingRequest { RequestType = "mservice_tablet_response" }.Validate());
            Assert.Throws<ArgumentException>(() => new UDPPingRequest { RequestType = "mservice_tablet_request", Data = "x" }.Validate());
        }

        [Fact]
        public void FileNamesFollowTheTemplate()
        {
            mTABLET_Print_Service.Core.MeasurementData data = new mTABLET_Print_Service.Core.MeasurementData
            {
                MeasurementType = "ECG",
                MeasurementDate = new DateTime(2024, 3, 5, 14, 7, 9),
                IdNumber = "123",
                PatientFirstName = "Mary Ann",
                PatientLastName = "Doe",
                PatientGender = "female",
                PatientBirthDate = new DateTime(1970, 12, 31)
            };

            // The default template gives type, date and time joined by underscores, with dashes
            // inside the date and the time. Placeholders take a format in parentheses, and spaces
            // inside a value are removed, as the first name shows.
            Assert.Equal("ECG_2024-03-05_14-07-09", StringFormatter.FormatFileName(data, new UserSettings().FileNameTemplate));
            Assert.Equal("ECG MaryAnn Doe 123 female 2024 14.07 31.12.1970",
                StringFormatter.FormatFileName(data, "[m_type] [p_first_name] [p_last_name] [p_id] [p_gender] [m_date(yyyy)] [m_time(HH.mm)] [p_birth_date(dd.MM.yyyy)]"));

            data.PatientBirthDate = null;
            // A null birth date leaves its placeholder text as written; null data or a blank
            // template gives null.
            Assert.Equal("Doe_[p_birth_date(yyyy)]", StringFormatter.FormatFileName(data, "[p_last_name]_[p_birth_date(yyyy)]"));
            Assert.Null(StringFormatter.FormatFileName(null, "[m_type]"));
            Assert.Null(StringFormatter.FormatFileName(data, " "));
        }

        [Fact]
        public void SettingsFilesAreCreatedSavedAndReadBack()
        {
            string missing = TempFile();
            // A missing file yields the defaults (TCP 50000, UDP broadcast 50002) and is created
            // on disk.
            Assert.Equal(50000, Settings.Get<PortsConfiguration>(missing).TCPListenPort);
            Assert.Equal(50002, Settings.Get<PortsConfiguration>(missing).UDPBroadcastTransmitPort);
            Assert.True(File.Exists(missing));

            string saved = TempFile();
            Settings.Save(saved, new UserSettings { FriendlyName = "Front desk", FileStoragePath = "/reports", ScaleX = 95 });
            UserSettings read = Settings.Get<UserSettings>(saved);
            Assert.Equal(("Front desk", "/reports", 95d), (read.FriendlyName, read.FileStoragePath, read.ScaleX));

            string malformed = TempFile();
            // Truncated JSON falls back to the defaults, here ScaleX 100, instead of throwing.
            File.WriteAllText(malformed, "{ \"ScaleX\": ");
            Assert.Equal(100, Settings.Get<UserSettings>(malformed).ScaleX);
        }

        static PrintData FilePrinterData(string pdfFile, string language)
        {
            // Targets the built-in file printer by its constant name.
            return new PrintData { PrinterName = Settings.Constants.GARRIDORPrinterName, PdfFile = pdfFile, Language = language };
        }

        [Fact]
        public void FilePrinterRequestsAreValidatedAndCorrected()
        {
            // For the file printer, a PdfFile that is not Base64, or a missing PdfFile with no
            // user, working group or patient, fails with EP0001.
            Assert.Equal("EP0001", Assert.Throws<PrinterServiceException>(() => FilePrinterData("%PDF?", "en_US").ValidateAndCorrect(true)).ErrorCode);
            Assert.Equal("EP0001", Assert.Throws<PrinterServiceException>(() => FilePrinterData(null, "en_US").ValidateAndCorrect(true)).ErrorCode);
            // With those three set, a missing PdfFile is accepted and an unknown language is
            // replaced by en_US.
            PrintData gist = FilePrinterData(null, "xx_XX");
            gist.User = new ApplicationUser();
            gist.WorkingGroup = new WorkingGroup();
            gist.Patient = new Patient();
            gist.ValidateAndCorrect(true);
            Assert.Equal("en_US", gist.Language);

            // A Base64 PdfFile is decoded into PdfFileBytes, and a known language is kept.
            PrintData pdf = FilePrinterData(Convert.ToBase64String(new byte[] { 37, 80, 68, 70 }), "sl_SI");
            pdf.ValidateAndCorrect(true);
            Assert.Equal(new byte[] { 37, 80, 68, 70 }, pdf.PdfFileBytes);
            Assert.Equal("sl_SI", pdf.Language);
        }

        [Fact]
        public void MeasurementDataNamesThePatientsGenderAndLeavesAMissingPatientEmpty()
        {
            PrintData data = new PrintData { Patient = new Patient { Gender = Gender.Male } };
            // The gender is written in lower case.
            Assert.Equal("male", data.ToMeasurementData().PatientGender);
            data.Patient.Gender = Gender.Female;
            Assert.Equal("female", data.ToMeasurementData().PatientGender);
            data.Patient = null;
            // Without a patient the id is null, while the gender is an empty string.
            Assert.Equal((null, ""), (data.ToMeasurementData().PatientId, data.ToMeasurementData().PatientGender));
        }

        [Fact]
        public void SettingsEditsAreUnsavedUntilAcceptedOrDiscarded()
        {
            UserSettingsViewModel viewModel = new UserSettingsViewModel();
            viewModel.SetUserSettings(new UserSettings { FileStoragePath = "/reports" });
            // The values just set become the baseline, so nothing is unsaved yet.
            Assert.False(viewModel.HasUnsavedChanges());

            viewModel.FileStoragePath = new DirectoryInfo("/elsewhere");
            Assert.True(viewModel.HasUnsavedChanges());
            // DiscardChanges restores the baseline path as a full DirectoryInfo path.
            viewModel.DiscardChanges();
            Assert.False(viewModel.HasUnsavedChanges());
            Assert.Equal(new DirectoryInfo("/reports").FullName, viewModel.FileStoragePath.FullName);

            viewModel.FileStoragePath = null;
            // Accepting a null path stores null in the shared settings and makes it the new
            // baseline.
            viewModel.AcceptChanges();
            Assert.Null(UserSettingsViewModel.GetUserSettings.FileStoragePath);
            Assert.False(viewModel.HasUnsavedChanges());
        }
    }
}
