/*
 * Dispatches incoming TCP requests to printer queries, service info, print jobs or service
 * shutdown, and turns exceptions that reach the dispatcher into error replies for the same request
 * id. Print requests are acknowledged first. The payload is then cast to PrintData or
 * ImagePrintData, validated, and either written to a PDF file (for the GARRIDOR printer name) or
 * sent to a Windows print queue. PDF and ECG jobs sent to a queue are followed by TrackPrintJob,
 * which polls the spooler and streams status replies through HandlePrintStatusResponse until a
 * final one. WPF work and notifications run on the application dispatcher, and all settings are
 * read from UserSettingsViewModel.
 */
using log4net;
using mTABLET_Print_Service.Core;
using mTABLET_Print_Service.Core.MessageObjects;
using mTABLET_Print_Service.Core.TCP;
using mTABLET_Print_Service.Extensions;
using static mTABLET_Print_Service.Extensions.Settings;
using Patagames.Pdf.Enums;
using Patagames.Pdf.Net;
using Garridor.Api.Core.Data;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Net;
using System.Printing;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using WPFPrintLibrary;
using WPFPrintLibrary.ECG;
using PdfSharp.Xps;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Patagames.Pdf.Net.Controls.WinForms;

namespace mTABLET_Print_Service.Components.TCP
{
    /// <summary>
    /// Stateless static dispatcher: every member is static, so each request depends only on its
    /// message, the CommunicationHandler passed in and the shared user settings. Replies are issued
    /// by constructing a ResponseHandler or ErrorHandler with the request id; those instances are
    /// never kept.
    /// </summary>
    public class CommandHandler
    {
        /// <summary>
        /// Shared logger for the whole class, used for unexpected failures, queue problems and
        /// per-status debug traces.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(CommandHandler));
        /// <summary>
        /// Handles the command.
        /// </summary>
        /// <param name="message">The message.</param>
        public static void HandleCommand(TCPMessage message, CommunicationHandler handler)
        {
            // This try covers the synchronous part of every branch, including exceptions rethrown
            // out of Dispatcher.Invoke calls in the print methods. Errors raised later inside
            // event handlers or the tracking loops are reported where they occur, not here.
            try
            {
                // A request type with no matching case falls through silently, and no reply of any
                // kind is sent for it.
                switch (message.RequestType)
                {
                    case RequestTypeHelper.TCP.PrinterListRequest:
                        // The whole filtered list is returned as one payload; an empty list is
                        // still a valid reply.
                        List<PrinterData> pdList = SystemInfo.UsefulPrinterList;
                        new ResponseHandler(message.RequestId, pdList, handler);

                        break;
                    case RequestTypeHelper.TCP.PrinterDetailsRequest:
                        // Null data or any non-string payload fails this pattern match and is
                        // reported as InvalidData.
                        if (!(message.Data is string printerName))
                        {
                            throw new PrinterServiceException(ErrorCode.InvalidData, "");
                        }

                        // Exact, case-sensitive name comparison; when names repeat, the first
                        // entry in the list wins.
                        PrinterData printerData = SystemInfo.UsefulPrinterList.FirstOrDefault(e =>
                            e.PrinterName == printerName);

                        if (printerData == null)
                        {
                            throw new PrinterServiceException(ErrorCode.NoSuchPrinter, "");
                        }

                        new ResponseHandler(message.RequestId, printerData, handler);
                        break;
                    case RequestTypeHelper.TCP.ServiceInfoRequest:
                        ServiceInfo si = new ServiceInfo();

                        new ResponseHandler(message.RequestId, si, handler);
                        break;
                    // ECG gets its own path because it can render the measurement itself; every
                    // other measurement type below must carry a ready PDF.
                    case RequestTypeHelper.TCP.PrintMeasurementECGRequest:
                        PrintECG(message, handler);
                        break;
                    case RequestTypeHelper.TCP.PrintMeasurementABIRequest:
                        // ABI, BP, SPO2, ABP and plain PDF requests share one handler; the label
                        // used later comes from the payload's MeasurementType, not from the
                        // request type.
                        PrintPDF(message, handler);
                        break;
                    case RequestTypeHelper.TCP.PrintMeasurementBPRequest:
                        PrintPDF(message, handler);
                        break;
                    case RequestTypeHelper.TCP.PrintMeasurementSPO2Request:
                        PrintPDF(message, handler);
                        break;
                    case RequestTypeHelper.TCP.PrintMeasurementABPRequest:
                        PrintPDF(message, handler);
                        break;
                    case RequestTypeHelper.TCP.PrintImageRequest:
                        PrintImage(message, handler);
                        break;
                    case RequestTypeHelper.TCP.PrintPdfRequest:
                        PrintPDF(message, handler);
                        break;
                    case RequestTypeHelper.TCP.PrintTestPageRequest:
                        PrintTestPage(message, handler);
                        break;
                    case RequestTypeHelper.TCP.StopService:
                        StopService(message, handler);
                        break;

                }
            }
            catch (PrinterServiceException printerServiceException)
            {
                // A PrinterServiceException keeps its own error code and description in the reply.
                // It is not logged here, unlike the general case below.
                ShowWindowsNotification(printerServiceException.ErrorDescription);

                new ErrorHandler(message.RequestId, new ErrorDescriptor
                {
                    ErrorCode = printerServiceException.ErrorCode,
                    ErrorDescription = printerServiceException.ErrorDescription,
                    Exception = printerServiceException
                }, handler);
            }
            catch (Exception exception)
            {
                // Any other exception is reported as UndocumentedError with the raw exception
                // message, and it is also logged with its stack.
                ShowWindowsNotification(exception.Message);

                Log.Error("Error handling command. Reason: ", exception);

                new ErrorHandler(message.RequestId, new ErrorDescriptor
                {
                    ErrorCode = ErrorCode.UndocumentedError,
                    ErrorDescription = exception.Message,
                    Exception = exception
                }, handler);
            }
        }

        /// <summary>
        /// Prints the ECG.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <exception cref="mTABLET_Print_Service.Core.TCP.PrinterServiceException">EP0001</exception>
        private static void PrintECG(TCPMessage message, CommunicationHandler handler)
        {
            // The acknowledgement is sent before the payload is even parsed, so a client can
            // receive ReceivedRequest and then an InvalidData error for the same request id.
            PrintStatusDescriptor printStatusDescriptor = new PrintStatusDescriptor
            {
                Status = PrintSuccessCode.ReceivedRequest,
                StatusDescription = "ECG print request received."
            };

            new ResponseHandler(message.RequestId, printStatusDescriptor, handler);

            ShowWindowsNotification("Received new ECG print request");

            // A payload that cannot be cast to PrintData ends in the else branch at the bottom and
            // becomes InvalidData.
            if (message.Data.TryCastToObject(out PrintData pData))
            {
                // The flag is true only for the GARRIDOR printer name and tells validation to
                // force print-to-file for that target.
                bool forceToPrintFileOnGarridorPrinter = pData.PrinterName == Constants.GARRIDORPrinterName;
                pData.ValidateAndCorrect(forceToPrintFileOnGarridorPrinter);

                // When a PDF is included, the canvas rendering below is skipped and the PDF path
                // is used with the fixed label "ECG".
                if (pData.PdfFileIncluded)
                {
                    PrintPDF(message.RequestId, pData, handler, "ECG");
                    return;
                }

                PrinterData printer;

                // GARRIDOR printer
                if (pData.PrinterName == Constants.GARRIDORPrinterName)
                {
                    // Unlike the PDF path, this placeholder leaves PrintToFile unset; the branch
                    // below decides by name alone.
                    printer = new PrinterData
                    {
                        PrinterName = Constants.GARRIDORPrinterName
                        };
                }
                else
                {
                    // Any other name is resolved to an installed printer and converted, which
                    // fills ServerName for network queues.
                    printer = pData.PrinterName.GetPrinter().ToPrinterData();
                }

                // Print to GARRIDOR native printer

                if (printer.PrinterName == Constants.GARRIDORPrinterName)
                {
                    // Canvas creation, layout and bitmap rendering are WPF operations, so they run
                    // on the application dispatcher. DispatcherPriority.Send runs the delegate
                    // ahead of other queued work, and Invoke blocks this thread until the file is
                    // written.
                    System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Send, (Action)(() =>
                    {
                        # region viz canvas to PDF

                        // Fixed page size in WPF units shared with PrintToPDF, which sets the same
                        // 1065.6 by 768 on the visual; change both together.
                        var pageWidth = 1065.6;
                        var pageHeight = 768;
                        // Note the rectangle gets pageHeight as its width and pageWidth as its
                        // height, with a top offset of 19.2. The trailing 1, 1, 0, 0 arguments sit
                        // where the queue path passes its X/Y scale factors and two zeros.
                        var ecgCanvas = new EcgCanvas(
                            new Rect(0, 19.2, pageHeight, pageWidth),
                            pData.Language,
                            pData.EcgMeasurement,
                            pData.Patient,
                            pData.User,
                            pData.WorkingGroup,
                            new MemoryStream(pData.FileData),
                            pData.MeasurementComment,
                            1,
                            1,
                            0,
                            0
                        );

                        // Logo and company name come from the user settings, so the saved document
                        // carries the institution branding.
                        ecgCanvas.SetLogo(new FileInfo(UserSettingsViewModel.GetUserSettings.LogoPath));
                        ecgCanvas.SetCompanyName(UserSettingsViewModel.GetUserSettings.InstitutionName);

                        // The file name is built from the measurement time converted to local
                        // time, not from the time of the request.
                        var d = pData.EcgMeasurement.MeasurementDate.ToLocalTime();

                        // Arrange and UpdateLayout force a layout pass; without it the canvas is
                        // not laid out when it is rendered below.
                        ecgCanvas.Arrange(new Rect(0, 0, ecgCanvas.ActualWidth, ecgCanvas.ActualHeight));
                        ecgCanvas.UpdateLayout();

                        // The bitmap is four times the canvas size in each direction, at 384 DPI,
                        // which is four times WPF's 96 DPI base. The image therefore keeps the
                        // canvas's logical size while holding four times the pixel detail.
                        var targetBitmap = new RenderTargetBitmap((int)(ecgCanvas.Width * 4), (int)(ecgCanvas.Height * 4), 384, 384, System.Windows.Media.PixelFormats.Pbgra32);
                        
                        targetBitmap.Render(ecgCanvas);
                        
                        using (var stream = new MemoryStream())
                        {
                            // The rendered bitmap is round-tripped through PNG to get a decoded
                            // BitmapFrame. BitmapCacheOption.OnLoad reads the whole stream at
                            // creation, so the image no longer depends on the stream once the
                            // using block closes it.
                            var pngBitmapEncoder = new PngBitmapEncoder { Interlace = PngInterlaceOption.Off };
                            pngBitmapEncoder.Frames.Add(BitmapFrame.Create(targetBitmap));
                            pngBitmapEncoder.Save(stream);
                            stream.Position = 0;
                            var image = new System.Windows.Controls.Image();
                            image.Source = BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                            stream.Position = 0;
                            // The storage folder is created on demand so saving does not fail on
                            // first use or after the folder is removed.
                            if (!Directory.Exists(UserSettingsViewModel.GetUserSettings.FileStoragePath))
                            {
                                Directory.CreateDirectory(UserSettingsViewModel.GetUserSettings.FileStoragePath);
                            }

                            // The name has zero-padded fields down to the second, e.g.
                            // ecg_YYYY-MM-DD_hh-mm-ss.pdf. Two measurements taken in the same
                            // second map to the same path, and no free-name search is done here,
                            // unlike the PDF path.
                            PrintToPDF(image, Path.Combine(UserSettingsViewModel.GetUserSettings.FileStoragePath,
                                $"ecg_{d.Year:D4}-{d.Month:D2}-{d.Day:D2}_{d.Hour:D2}-{d.Minute:D2}-{d.Second:D2}.pdf"));
                        }

                        #endregion
                    }));

                    // The reply carries no data and is sent only after Invoke returns, which means
                    // after the file has been written.
                    new ResponseHandler(message.RequestId, null, handler);

                }
                else
                {
                    try
                    {
                        // Queue printing also runs on the dispatcher, at Loaded priority.
                        // Exceptions from the delegate come back through Invoke to the catch
                        // below.
                        System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Loaded, (Action) (() =>
                        {
                            // This is assigned by exactly one of the two server branches below
                            // before it is used.
                            PrintQueue printQueue;

                            // Because "Microsoft Print to PDF" does not work quite well with the PrintDialog.PrintVisual method, we intercept
                            // a custom setting that has been introduced for printing into PDF

                            if (mTABLET_Print_Service.Properties.Settings.Default.PrintToPDF)
                            {
                                // When the PrintToPDF setting is on, the queue name is overwritten
                                // regardless of the requested printer; ServerName is left as it
                                // was.
                                printer.PrinterName = "Microsoft Print to PDF";
                            }

                            // A nonblank ServerName means a network queue. The name is stripped of
                            // leading backslashes and resolved through DNS to the host name that
                            // is checked and connected to.
                            if (!string.IsNullOrWhiteSpace(printer.ServerName))
                            {
                                string serverName =
                                    Dns.GetHostEntry(printer.ServerName?.TrimStart('\\'))?.HostName;

                                // If the server is unreachable, the error is reported and the
                                // return leaves only this lambda; PrintECG then returns normally
                                // and HandleCommand sends nothing more.
                                if (!NetworkInfo.IsHostAvailable(serverName))
                                {
                                    ShowWindowsNotification(
                                        $"Print server {serverName} is not available.");
                                    new ErrorHandler(message.RequestId, new ErrorDescriptor
                                    {
                                        ErrorCode = ErrorCode.PrintServerNotAvailable
                                    }, handler);

                                    return;
                                }

                                // The queue is fetched inside the using, so the PrintServer object
                                // is disposed immediately while the queue object stays in use.
                                using (PrintServer printServer =
                                    new PrintServer(@"\\" + serverName))
                                    printQueue = printServer.GetPrintQueue(printer.PrinterName);
                            }
                            else
                            {
                                using (LocalPrintServer ls = new LocalPrintServer())
                                    printQueue = ls.GetPrintQueue(printer.PrinterName);
                            }

                            PrintDialog pd = new PrintDialog {PrintQueue = printQueue};
                            // The ticket is set to landscape before capabilities are read, and the
                            // imageable-area mapping below depends on that orientation.
                            pd.PrintTicket.PageOrientation = PageOrientation.Landscape;

                            PrintCapabilities printCapabilities = pd.PrintQueue.GetPrintCapabilities();

                            // The user offsets are stored in centimetres and converted to the
                            // device units used by the Arrange rectangle with the two configured
                            // constants.
                            var defaultDPI = Config.Constants.DefaultDPI;
                            var offsetX = UserSettingsViewModel.GetUserSettings.OffsetXCm * Config.Constants.cm2inch * defaultDPI;
                            var offsetY = UserSettingsViewModel.GetUserSettings.OffsetYCm * Config.Constants.cm2inch * defaultDPI;

                            // ScaleX and ScaleY are percentages. Multiplying by 0.01 gives the
                            // factor, e.g. 100 becomes 1.0 and 95 becomes 0.95.
                            WPFModifier mod = new WPFModifier(pData.Language, pData.EcgMeasurement, pData.Patient, pData.User,
                                pData.WorkingGroup, printCapabilities, new MemoryStream(pData.FileData), pData.MeasurementComment,
                                UserSettingsViewModel.GetUserSettings.ScaleX * 0.01, UserSettingsViewModel.GetUserSettings.ScaleY * 0.01
                                , 0, 0);

                            mod.Output.SetLogo(new FileInfo(UserSettingsViewModel.GetUserSettings.LogoPath));
                            mod.Output.SetCompanyName(UserSettingsViewModel.GetUserSettings.InstitutionName);

                            try
                            {
                                // The handler is attached before SetupForPrint is called, so it is
                                // in place when setup raises PrintReady. Failures inside it are
                                // reported from its own catch, not through HandleCommand.
                                mod.Output.PrintReady += () =>
                                {
                                    try
                                    {
                                        // Print-to-file targets skip the hardware check. Real
                                        // queues with paper, toner, door, error or pause problems
                                        // get PrinterNotAvailable, and nothing is printed.
                                        if (!printer.PrintToFile && !CheckPrintQueue(pd.PrintQueue, out string statusReport))
                                        {
                                            ShowWindowsNotification(
                                                $"Printer {printer.PrinterName} is not available.");
                                            new ErrorHandler(message.RequestId, new ErrorDescriptor
                                            {
                                                ErrorCode = ErrorCode.PrinterNotAvailable
                                            }, handler);

                                            return;
                                        }

                                        // The output is re-measured and then arranged into the
                                        // printable area, shifted by the user offsets. The X
                                        // offset is added to OriginHeight and the Y offset to
                                        // OriginWidth, with the extents passed height first. Keep
                                        // this crossed pairing in step with the landscape ticket.
                                        mod.Output.Remeasure();

                                        mod.Output.Arrange(
                                            new Rect(printCapabilities.PageImageableArea.OriginHeight+offsetX,
                                                printCapabilities.PageImageableArea.OriginWidth+offsetY,
                                                printCapabilities.PageImageableArea.ExtentHeight,
                                                printCapabilities.PageImageableArea.ExtentWidth));

                                        mod.Output.UpdateLayout();

                                        // This interim reply and the notification go out before
                                        // PrintVisual, so the client hears "sending to print" even
                                        // if spooling then fails.
                                        new ResponseHandler(message.RequestId,
                                            "ECG measurement successfully processed, sending to print.", handler);
                                        ShowWindowsNotification(
                                            "ECG measurement successfully processed, sending to print.");
                                        DateTime reqDate = DateTime.UtcNow;

                                        // The UTC timestamp gives each job a name to the second.
                                        // TrackPrintJob finds the job in the spooler by this exact
                                        // name, so both must stay in agreement.
                                        string documentName = $"ECG_Print_{reqDate:yyyyMMddHHmmss}";

                                        pd.PrintVisual(mod.Output, documentName);

                                        // Network printers are tracked by name lookup through
                                        // SystemInfo rather than by this queue object; see
                                        // TrackPrintJob.
                                        bool isNetworkPrinter = !string.IsNullOrWhiteSpace(printer.ServerName);

                                        // Tracking runs inside the dispatcher delegate, so the UI
                                        // thread is busy until tracking ends, which can take up to
                                        // 30 seconds.
                                        TrackPrintJob(message.RequestId, handler, printQueue, documentName, isNetworkPrinter);
                                    }
                                    catch (Exception e)
                                    {
                                        Log.Error("Error printing. Reason: ", e);
                                        new ErrorHandler(message.RequestId, new ErrorDescriptor
                                        {
                                            ErrorCode = ErrorCode.ErrorPrinting,
                                            Exception = e
                                        }, handler);
                                    }
                                };

                                // Starts preparing the output; actual printing happens only when
                                // PrintReady fires.
                                mod.Output.SetupForPrint();
                            }
                            catch (Exception ex)
                            {
                                new ErrorHandler(message.RequestId, new ErrorDescriptor
                                {
                                    ErrorCode = ErrorCode.ErrorPrinting,
                                    ErrorDescription = string.Empty,
                                    Exception = ex
                                }, handler);
                            }
                        }));
                    }
                    catch (Exception ex)
                    {
                        // Any failure surfacing from Invoke is logged with this tag and then
                        // reported to the client as InvalidData, not ErrorPrinting.
                        Log.Error("mTABLET_Print_Service.Components.TCP.PrintECG", ex);
                        throw new PrinterServiceException(ErrorCode.InvalidData, "");
                    }
                }
            }
            else
            {
                throw new PrinterServiceException(ErrorCode.InvalidData, "");
            }
        }

        /// <summary>
        /// Handles the print of PDF.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <exception cref="mTABLET_Print_Service.Core.TCP.PrinterServiceException">EP0001</exception>
        private static void PrintPDF(TCPMessage message, CommunicationHandler handler)
        {
            // As with ECG, the acknowledgement goes out before the payload is checked.
            PrintStatusDescriptor printStatusDescription = new PrintStatusDescriptor
            {
                Status = PrintSuccessCode.ReceivedRequest,
                StatusDescription = "PDF print request received."
            };

            new ResponseHandler(message.RequestId, printStatusDescription, handler);

            ShowWindowsNotification("Received new PDF print request");

            

            // Both a failed cast and a payload without PDF bytes drop through to the InvalidData
            // throw below.
            if (message.Data.TryCastToObject(out PrintData pData))
            {
                // Validation is told to force print-to-file only for the GARRIDOR printer name.
                var forceToPrintFileOnGarridorPrinter = pData.PrinterName == Constants.GARRIDORPrinterName;
                pData.ValidateAndCorrect(forceToPrintFileOnGarridorPrinter);
                if (pData.PdfFileIncluded)
                {
                    // The label passed on is the payload's own MeasurementType.
                    PrintPDF(message.RequestId, pData, handler, pData.MeasurementType);
                    return;
                }
            }

            throw new PrinterServiceException(ErrorCode.InvalidData, "");
        }

        /// <summary>
        /// Handles the print of PDF.
        /// </summary>
        /// <param name="pData">The p data.</param>
        /// <exception cref="mTABLET_Print_Service.Core.TCP.PrinterServiceException"></exception>
        private static void PrintPDF(Guid requestId, PrintData pData, CommunicationHandler handler, string measurementType)
        {
            // Shared by the ECG, measurement and image requests once a PDF is present. It either
            // saves the PDF into the storage folder or prints it through the PDF library, then
            // reports the outcome.
            PrinterData printer;

            if (pData.PrinterName == Constants.GARRIDORPrinterName)
            {
                // The GARRIDOR name never needs a Windows queue: PrintToFile is set true, so queue
                // lookup, queue checks and job tracking are all skipped.
                printer = new PrinterData
                {
                    PrinterName = Constants.GARRIDORPrinterName,
                    PrintToFile = true
                };
            } else
            {
                printer = pData.PrinterName.GetPrinter().ToPrinterData();
            }

            PrintQueue printQueue = null;

            // A queue is resolved only for real printers. For print-to-file it stays null, and
            // every later use of it is guarded by the same flag.
            if (!printer.PrintToFile)
            {
                if (!string.IsNullOrWhiteSpace(printer.ServerName))
                {
                    string serverName = Dns.GetHostEntry(printer.ServerName?.TrimStart('\\'))?.HostName;

                    // An unreachable print server ends the request with PrintServerNotAvailable,
                    // and no PDF is loaded.
                    if (!NetworkInfo.IsHostAvailable(serverName))
                    {
                        ShowWindowsNotification($"Print server {serverName} is not available.");
                        new ErrorHandler(requestId, new ErrorDescriptor
                        {
                            ErrorCode = ErrorCode.PrintServerNotAvailable
                        }, handler);

                        return;
                    }

                    // Disposing the server right after GetPrintQueue leaves the returned queue
                    // object in use for the status check and tracking.
                    using (PrintServer pserver = new PrintServer(@"\\" + serverName))
                        printQueue = pserver.GetPrintQueue(printer.PrinterName);
                }
                else
                {
                    using (LocalPrintServer pserver = new LocalPrintServer())
                        printQueue = pserver.GetPrintQueue(printer.PrinterName);
                }
            }

            if (!printer.PrintToFile)
            {
                // The status text is discarded here; CheckPrintQueue has already logged it and
                // shown it as a notification.
                if (!CheckPrintQueue(printQueue, out string statusReport))
                {
                    new ErrorHandler(requestId, new ErrorDescriptor { ErrorCode = ErrorCode.PrinterNotAvailable }, handler);

                    return;
                }
            }

            // The document name is built from the measurement data through the user's file name
            // template. It serves both as the saved file name and as the spooler job name that
            // tracking searches for.
            var documentName = StringFormatter.FormatFileName(pData.ToMeasurementData(), UserSettingsViewModel.GetUserSettings.FileNameTemplate);

            // The PDF library is initialised with the configured license key on every call, before
            // any document is loaded.
            PdfCommon.Initialize(mTABLET_Print_Service.Properties.Settings.Default.PDFLibraryLicenseKey, null, null);

            using (MemoryStream ms = new MemoryStream(pData.PdfFileBytes))
            {
                // The document is loaded from the in-memory bytes; the stream is disposed when
                // this using block ends.
                var document = PdfDocument.Load(ms, null, null, true);

                // Saving happens only for the GARRIDOR name with a nonblank storage path. With a
                // blank path, the GARRIDOR name falls to the else branch and is handed to the
                // print document under that name.
                if (printer.PrinterName == Constants.GARRIDORPrinterName
                    && !string.IsNullOrWhiteSpace(UserSettingsViewModel.GetUserSettings.FileStoragePath))
                {
                    if (!string.IsNullOrWhiteSpace(UserSettingsViewModel.GetUserSettings.FileStoragePath))
                    {
                        if (!Directory.Exists(UserSettingsViewModel.GetUserSettings.FileStoragePath))
                        {
                            Directory.CreateDirectory(UserSettingsViewModel.GetUserSettings.FileStoragePath);
                        }
                    }


                    // The template output becomes the file name plus ".pdf" inside the storage
                    // folder.
                    var filename = Path.Combine
                    (
                        UserSettingsViewModel.GetUserSettings.FileStoragePath,
                        documentName + ".pdf");

                    // The name comes from request data, so separators or ".." could resolve
                    // outside the storage folder; such a request is rejected as InvalidData before
                    // anything is written.
                    if (!IsInsideFolder(filename, UserSettingsViewModel.GetUserSettings.FileStoragePath))
                    {
                        throw new PrinterServiceException(ErrorCode.InvalidData, "");
                    }

                    // Takes the next free variant of the name so an existing file with the same
                    // name is not overwritten.
                    filename = filename.NextAvailableFilename();

                    document.Save(filename, SaveFlags.Incremental, 0);

                    ShowWindowsNotification("Saved to \"" +  filename + "\".");
                }
                else
                {

                    // Prints through the PDF library's print document to the named printer. The
                    // document name is what the spooler job will be called, and TrackPrintJob
                    // depends on that.
                    GarridorPdfPrintDocument printDocument = new GarridorPdfPrintDocument(document, printer.PrinterName, 0)
                    {
                        DocumentName = documentName

                    };

                    // HINT: it is very complicated when it comes to combining PrintDialog and PrintVisual with this library
                    printDocument.Print();
                }

            }

            // Only real queues are tracked. Print-to-file gets one final Printed reply straight
            // away, because the file is already saved at this point.
            if (!printer.PrintToFile)
            {
                bool isNetworkPrinter = !string.IsNullOrWhiteSpace(printer.ServerName);

                TrackPrintJob(requestId, handler, printQueue, documentName, isNetworkPrinter);
            }
            else
            {
                // For GARRIDOR printer don't track the result by response chain, because it takes a while in GUI during daytime

                PrintStatusDescriptor printStatusDescriptor = new PrintStatusDescriptor
                {
                    Status = PrintSuccessCode.Printed,
                    StatusDescription = $"The print job has finished.",
                    IsFinal = true
                };

                new ResponseHandler(requestId, printStatusDescriptor, handler);
                ShowWindowsNotification(printStatusDescriptor.StatusDescription);
            }
        }

        /// <summary>
        /// Prints the image.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="handler">The handler.</param>
        /// <exception cref="mTABLET_Print_Service.Core.TCP.PrinterServiceException">EP0001</exception>
        private static void PrintImage(TCPMessage message, CommunicationHandler handler)
        {
            // The acknowledgement precedes parsing, as in the other print handlers.
            PrintStatusDescriptor printStatusDescription = new PrintStatusDescriptor
            {
                Status = PrintSuccessCode.ReceivedRequest,
                StatusDescription = "Image print request received."
            };

            new ResponseHandler(message.RequestId, printStatusDescription, handler);


            // PdfFileIncluded is tested before ValidateAndCorrect runs. So a PrintData payload
            // goes the PDF way only if the flag is already true; otherwise the ImagePrintData cast
            // below is tried.
            if (message.Data.TryCastToObject(out PrintData pData) && pData.PdfFileIncluded)
            {
                var forceToPrintFileOnGarridorPrinter = pData.PrinterName == Constants.GARRIDORPrinterName;
                pData.ValidateAndCorrect(forceToPrintFileOnGarridorPrinter);

                PrintPDF(message.RequestId, pData, handler, "IMAGE");

                return;
            }

            if (message.Data.TryCastToObject(out ImagePrintData imgData))
            {
                // The job is started by constructing it. The empty reply follows at once and says
                // nothing about whether printing succeeded.
                new ImagePrintJob(imgData);

                new ResponseHandler(message.RequestId, null, handler);

                return;
            }

            // A payload matching neither form is InvalidData.
            throw new PrinterServiceException(ErrorCode.InvalidData, "");
        }

        /// <summary>
        /// Prints the test page.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <exception cref="mTABLET_Print_Service.Core.TCP.PrinterServiceException">
        /// EP0001
        /// or
        /// EP0005
        /// </exception>
        private static void PrintTestPage(TCPMessage message, CommunicationHandler handler)
        {
            // The acknowledgement precedes parsing, as in the other print handlers.
            PrintStatusDescriptor printStatusDescription = new PrintStatusDescriptor
            {
                Status = PrintSuccessCode.ReceivedRequest,
                StatusDescription = "Test page print request received."
            };

            new ResponseHandler(message.RequestId, printStatusDescription, handler);
            ShowWindowsNotification("Received new test page print request");

            if (message.Data.TryCastToObject(out PrintData pData))
            {
                // A false result from the system test page call becomes ErrorPrinting and is
                // reported by HandleCommand's catch.
                if (!SystemInfo.PrintTestPage(pData.PrinterName))
                {
                    throw new PrinterServiceException(ErrorCode.ErrorPrinting, "");
                }

                // Printing is the last status sent for a test page, because no job tracking
                // follows.
                printStatusDescription = new PrintStatusDescriptor
                {
                    Status = PrintSuccessCode.Printing,
                    StatusDescription = "Test page has been successfully sent to print."
                };

                new ResponseHandler(message.RequestId, printStatusDescription, handler);
                ShowWindowsNotification("Test page has been successfully sent to print.");

                return;
            }

            // Reached only when the payload is not PrintData.
            throw new PrinterServiceException(ErrorCode.InvalidData, "");
        }

        /// <summary>
        /// Compares normalised full paths and appends exactly one trailing separator to the folder.
        /// Example: folder C:\Out becomes C:\Out\, so C:\Outside\a.pdf fails the prefix test and
        /// C:\Out\..\a.pdf normalises to C:\a.pdf and fails too. The comparison ignores case.
        /// </summary>
        private static bool IsInsideFolder(string path, string folder)
        {
            string fullPath = Path.GetFullPath(path);
            string baseFolder = Path.GetFullPath(folder)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;

            return fullPath.StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Wraps the visual in a one-page FixedDocument, writes it as XPS into a memory package and
        /// converts that package to a PDF at filename. It must run on the dispatcher thread because
        /// it sizes, arranges and re-parents a WPF element.
        /// </summary>
        private static void PrintToPDF(FrameworkElement visual, string filename = "")
        {
            try
            {
                visual.InvalidateVisual();
                visual.UpdateLayout();
                var stream = new MemoryStream();
                var package = Package.Open(stream, FileMode.Create);

                var document = new FixedDocument();
                var pageContent = new PageContent();
                // The page is wider than the visual (1104 against 1065.6); the side margins of 9.6
                // + 9.6 on each side centre the visual within that extra width.
                var page = new FixedPage{ Height = 768, Width = 1104 };
                visual.InvalidateVisual();
                // The visual is given the same fixed size as the ECG canvas before being arranged
                // and added to the page.
                visual.Width = 1065.6;
                visual.Height = 768;
                visual.Arrange(new Rect(0,0,768,1065.6));
                visual.UpdateLayout();
                // Adding the visual to the page makes the page its parent, so the same element
                // cannot be placed in another page afterwards.
                page.Children.Add(visual);

                page.Margin = new Thickness(9.6 + 9.6, 0, 9.6 + 9.6, 0);
                ((IAddChild)pageContent).AddChild(page);
                document.Pages.Add(pageContent);
                // XPS writing needs the package open; both are closed before conversion so the XPS
                // content is complete in the memory stream.
                var xpsDocument = new System.Windows.Xps.Packaging.XpsDocument(package);
                var xpsWriter = System.Windows.Xps.Packaging.XpsDocument.CreateXpsDocumentWriter(xpsDocument);
                xpsWriter.Write(document);
                xpsDocument.Close();
                package.Close();

                // The closed package's memory stream is reopened as an XPS model and converted
                // into the PDF file at filename.
                var xpsModel = PdfSharp.Xps.XpsModel.XpsDocument.Open(stream);
                XpsConverter.Convert(xpsModel, filename, 0);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Stops the service.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <exception cref="System.Exception">EP0001</exception>
        private static void StopService(TCPMessage message, CommunicationHandler handler)
        {
            // Shutdown needs key "mac_address" (case-insensitive), type "String" and a value equal
            // to this machine's MAC address. Anything else falls through to the throw.
            if (message.Data.TryCastToObject(out AdditionalData additionalData))
            {
                if (!string.IsNullOrWhiteSpace(additionalData.Key) && additionalData.Value != null &&
                    additionalData.Key.ToLower() == "mac_address" &&
                    additionalData.Type == "String" && (string)additionalData.Value == NetworkInfo.MacAddress)
                {
                    // The process is killed on the dispatcher thread, so no reply is ever sent for
                    // a successful stop.
                    System.Windows.Application.Current.Dispatcher.Invoke((Action)(() =>
                    {
                        System.Diagnostics.Process pProcess = System.Diagnostics.Process.GetCurrentProcess();
                        pProcess.Kill();
                    }));

                    return;
                }
            }

            // A plain Exception, not PrinterServiceException, so HandleCommand reports it as
            // UndocumentedError with the error code's text as the message.
            throw new Exception(ErrorCode.InvalidData);
        }

        /// <summary>
        /// Follows the spooled job named documentName and reports each status change until it
        /// reaches a finishing state or times out. Then it sends one final reply carrying the last
        /// observed status.
        /// </summary>
        private static void TrackPrintJob(Guid requestId, CommunicationHandler handler, PrintQueue pq, string documentName, bool isNetworkPrinter)
        {
            // Holds the last status that was reported. Starting at None means the first real
            // status always counts as a change.
            PrintJobStatus currentJobStatus = PrintJobStatus.None;

            pq.Refresh();

            // Local queues holding jobs are searched through the PrintQueue API. Network printers,
            // or a local queue that already shows zero jobs, use the SystemInfo lookup in the else
            // branch.
            if (!isNetworkPrinter && pq.NumberOfJobs > 0)
            {
                PrintSystemJobInfo pji = null;

                bool printInfoRetrieved = false;

                int counter = 0;

                // Up to 10 attempts, 100 ms apart, about one second in all, for the job to show
                // up. counter++ < 10 allows counts 0 to 9.
                while (!printInfoRetrieved && counter++ < 10)
                {
                    pq.Refresh();
                    try
                    {
                        // An exact, case-insensitive name match is preferred, taking the newest
                        // job when names repeat. A case-sensitive substring match is the fallback,
                        // which lets prefixes or suffixes added by the driver still match.
                        pji = pq.GetPrintJobInfoCollection()
                            .OrderByDescending(o => o.TimeJobSubmitted)
                            .FirstOrDefault(x => x.Name.Equals(documentName, StringComparison.OrdinalIgnoreCase));

                        if (pji == null && !string.IsNullOrWhiteSpace(documentName))
                            pji = pq.GetPrintJobInfoCollection()
                                .OrderByDescending(o => o.TimeJobSubmitted)
                                .FirstOrDefault(x => x.Name.Contains(documentName));

                        printInfoRetrieved = (pji != null);
                    }
                    catch
                    {
                    }

                    Thread.Sleep(100);
                }

                // When the job is never found, only a notification is shown. The client receives
                // no further status and no final reply.
                if (pji == null)
                {
                    ShowWindowsNotification(
                        $"Error tracking print job for document {documentName} client {handler.Client?.GetHashCode()}. Reason: Required document was NOT within current queue.");
                    return;
                }

                bool printJobFinished = false;

                Stopwatch trackStopwatch = new Stopwatch();
                trackStopwatch.Start();

                // The job is followed for up to 10 seconds. The loop has no delay, so it polls
                // continuously during that time.
                while (!printJobFinished && trackStopwatch.Elapsed.TotalSeconds < 10)
                {
                    pji.Refresh();

                    // Completed, printed, deleting, deleted, error, paper out, user intervention
                    // and offline all end the loop. Blocked, paused, spooling and printing keep it
                    // going.
                    printJobFinished =
                        (pji.JobStatus & PrintJobStatus.Completed) == PrintJobStatus.Completed ||
                        (pji.JobStatus & PrintJobStatus.Printed) == PrintJobStatus.Printed ||

                        (pji.JobStatus & PrintJobStatus.Deleting) == PrintJobStatus.Deleting ||
                        (pji.JobStatus & PrintJobStatus.Deleted) == PrintJobStatus.Deleted ||

                        (pji.JobStatus & PrintJobStatus.Error) == PrintJobStatus.Error ||

                        (pji.JobStatus & PrintJobStatus.PaperOut) == PrintJobStatus.PaperOut ||
                        (pji.JobStatus & PrintJobStatus.UserIntervention) == PrintJobStatus.UserIntervention ||

                        (pji.JobStatus & PrintJobStatus.Offline) == PrintJobStatus.Offline;

                    if (pji.JobStatus != currentJobStatus)
                    {
                        // A finishing status is not sent here; it is recorded in currentJobStatus
                        // and sent once by the final call after the loop.
                        if (!printJobFinished)
                        {
                            HandlePrintStatusResponse(requestId, handler, documentName, pji.JobStatus);
                        }

                        currentJobStatus = pji.JobStatus;
                    }
                }

                trackStopwatch.Stop();
            }
            else
            {
                Win32_PrintJob finishedWin32PrintJob = null;

                bool printJobFinished = false;

                Stopwatch trackStopwatch = new Stopwatch();
                trackStopwatch.Start();

                // Same scheme with a 30-second limit, looking the job up by name on each pass,
                // again without a delay between passes.
                while (!printJobFinished && trackStopwatch.Elapsed.TotalSeconds < 30)
                {
                    Win32_PrintJob currentWin32PrintJob = SystemInfo.GetPrintJob(documentName);

                    // A job that was seen earlier and is now gone has left the queue. The loop
                    // stops, and the last status seen is reported as final.
                    if (finishedWin32PrintJob != null && currentWin32PrintJob == null)
                    {
                        break;
                    }

                    if (currentWin32PrintJob != null)
                    {
                        // Keeps the latest snapshot of the job, so a later miss can be told apart
                        // from never having seen it.
                        finishedWin32PrintJob = currentWin32PrintJob;

                        printJobFinished = (finishedWin32PrintJob.JobStatus & PrintJobStatus.Completed) ==
                                                   PrintJobStatus.Completed ||
                                                   (finishedWin32PrintJob.JobStatus & PrintJobStatus.Printed) ==
                                                   PrintJobStatus.Printed ||

                                                   (finishedWin32PrintJob.JobStatus & PrintJobStatus.Deleting) ==
                                                   PrintJobStatus.Deleting ||
                                                   (finishedWin32PrintJob.JobStatus & PrintJobStatus.Deleted) ==
                                                   PrintJobStatus.Deleted ||

                                                   (finishedWin32PrintJob.JobStatus & PrintJobStatus.Error) ==
                                                   PrintJobStatus.Error ||

                                                   (finishedWin32PrintJob.JobStatus & PrintJobStatus.PaperOut) ==
                                                   PrintJobStatus.PaperOut ||
                                                   (finishedWin32PrintJob.JobStatus &
                                                    PrintJobStatus.UserIntervention) ==
                                                   PrintJobStatus.UserIntervention ||

                                                   (finishedWin32PrintJob.JobStatus & PrintJobStatus.Offline) ==
                                                   PrintJobStatus.Offline;

                        if (finishedWin32PrintJob.JobStatus != currentJobStatus)
                        {
                            if (!printJobFinished)
                            {
                                HandlePrintStatusResponse(requestId, handler, documentName, finishedWin32PrintJob.JobStatus);
                            }

                            currentJobStatus = finishedWin32PrintJob.JobStatus;
                        }
                    }
                }

                trackStopwatch.Stop();

                // Never seeing the job in 30 seconds gives a notification and no final reply, as
                // in the local branch.
                if (finishedWin32PrintJob == null)
                {
                    ShowWindowsNotification(
                        $"Error tracking print job for document {documentName} client {handler.Client?.GetHashCode()}. Reason: Required document was NOT within current queue.");
                    return;
                }
            }

            // Send also the final report with the last print job system state
            HandlePrintStatusResponse(requestId, handler, documentName, currentJobStatus, true);
        }

        /// <summary>
        /// Returns false if the refreshed queue shows any of the listed problems, and collects one
        /// line per problem. Example: Paused plus PaperOut gives "&lt;queue&gt; problem:", then
        /// "Out of paper", then "Print queue is paused". On success statusReport is reset to an
        /// empty string.
        /// </summary>
        private static bool CheckPrintQueue(PrintQueue pq, out string statusReport)
        {
            // Refresh first so the status flags are current and not what they were when the queue
            // object was obtained.
            pq.Refresh();

            bool printerIsOK = true;

            // The header always starts the report but is kept only on failure; it is cleared below
            // when no flag is set.
            statusReport = $"{pq.FullName} problem:\r\n";

            if ((pq.QueueStatus & PrintQueueStatus.PaperProblem) == PrintQueueStatus.PaperProblem)
            {
                statusReport += "- Paper problem\r\n";
                printerIsOK = false;
            }

            if ((pq.QueueStatus & PrintQueueStatus.NoToner) == PrintQueueStatus.NoToner)
            {
                statusReport += "- Out of toner\r\n";
                printerIsOK = false;
            }

            if ((pq.QueueStatus & PrintQueueStatus.DoorOpen) == PrintQueueStatus.DoorOpen)
            {
                statusReport += "- Open door\r\n";
                printerIsOK = false;
            }

            if ((pq.QueueStatus & PrintQueueStatus.Error) == PrintQueueStatus.Error)
            {
                statusReport += "- Printer is in an error state\r\n";
                printerIsOK = false;
            }

            if ((pq.QueueStatus & PrintQueueStatus.NotAvailable) == PrintQueueStatus.NotAvailable)
            {
                statusReport += "- Not available\r\n";
                printerIsOK = false;
            }

            if ((pq.QueueStatus & PrintQueueStatus.Offline) == PrintQueueStatus.Offline)
            {
                statusReport += "- Offline\r\n";
                printerIsOK = false;
            }

            if ((pq.QueueStatus & PrintQueueStatus.OutOfMemory) == PrintQueueStatus.OutOfMemory)
            {
                statusReport += "Out of memory\r\n";
                printerIsOK = false;
            }

            if ((pq.QueueStatus & PrintQueueStatus.PaperOut) == PrintQueueStatus.PaperOut)
            {
                statusReport += "Out of paper\r\n";
                printerIsOK = false;
            }

            if ((pq.QueueStatus & PrintQueueStatus.OutputBinFull) == PrintQueueStatus.OutputBinFull)
            {
                statusReport += "Output bin is full\r\n";
                printerIsOK = false;
            }

            if ((pq.QueueStatus & PrintQueueStatus.PaperJam) == PrintQueueStatus.PaperJam)
            {
                statusReport += "Paper jam\r\n";
                printerIsOK = false;
            }

            if ((pq.QueueStatus & PrintQueueStatus.Paused) == PrintQueueStatus.Paused)
            {
                statusReport += "Print queue is paused\r\n";
                printerIsOK = false;
            }

            if ((pq.QueueStatus & PrintQueueStatus.UserIntervention) == PrintQueueStatus.UserIntervention)
            {
                statusReport += "Printer needs user intervention\r\n";
                printerIsOK = false;
            }

            // Failures are logged with a UTC time prefix and shown as a notification; callers only
            // decide what error to reply with.
            if (!printerIsOK)
            {
                Log.Error($"{DateTime.UtcNow:yyyy-MM-dd HH:mm:ss} - {statusReport}");
                ShowWindowsNotification(statusReport);
            }
            else
            {
                statusReport = "";
            }

            return printerIsOK;
        }

        /// <summary>
        /// Maps a job status to one reply and one notification. Only the first matching branch
        /// runs, in this order: blocked, completed/printed, deleted/deleting, error, offline, paper
        /// out, paused, printing, spooling, user intervention. Example: Printing plus Error sends
        /// the error reply, not "printing". A status matching none of them, such as None, sends
        /// nothing.
        /// </summary>
        private static void HandlePrintStatusResponse(Guid requestId, CommunicationHandler handler, string documentName, PrintJobStatus printStatus, bool isFinal = false)
        {
            if ((printStatus & PrintJobStatus.Blocked) == PrintJobStatus.Blocked)
            {
                // Error replies never set IsFinal. Only the Printed, Printing and Spooling success
                // replies pass isFinal through to the client.
                new ErrorHandler(requestId, new ErrorDescriptor
                {
                    ErrorCode = ErrorCode.ErrorPrinting,
                    ErrorDescription = "The print job was blocked."
                }, handler);

                ShowWindowsNotification(
                    $"The print job {documentName} for client {handler.Client?.GetHashCode()} was blocked.");

                Log.Debug(
                    $"The print job {documentName} for client {handler.Client?.GetHashCode()} was blocked.");
            }
            else if ((printStatus & PrintJobStatus.Completed) == PrintJobStatus.Completed ||
                     (printStatus & PrintJobStatus.Printed) == PrintJobStatus.Printed)
            {
                // The only success reply marked final when called from the end of tracking; it is
                // also the usual end of a normal job.
                PrintStatusDescriptor printStatusDescriptor = new PrintStatusDescriptor
                {
                    Status = PrintSuccessCode.Printed,
                    StatusDescription =
                        "The print job has finished. Have user recheck all output bins and be sure the correct printer is being checked.",
                    IsFinal = isFinal
                };

                new ResponseHandler(requestId, printStatusDescriptor, handler);

                ShowWindowsNotification(
                    $"The print job has finished. Have user recheck all output bins and be sure the correct printer is being checked. Job name: {documentName} Client: {handler.Client?.GetHashCode()}");

                Log.Debug(
                    $"The print job has finished. Have user recheck all output bins and be sure the correct printer is being checked. Job name: {documentName} Client: {handler.Client?.GetHashCode()}");
            }
            else if ((printStatus & PrintJobStatus.Deleted) == PrintJobStatus.Deleted ||
                     (printStatus & PrintJobStatus.Deleting) == PrintJobStatus.Deleting)
            {
                ErrorDescriptor errorDescriptor = new ErrorDescriptor
                {
                    ErrorCode = ErrorCode.ErrorPrinting,
                    ErrorDescription =
                        "The user or someone with administration rights to the queue has deleted the job. It must be resubmitted."
                };

                new ErrorHandler(requestId, errorDescriptor, handler);

                ShowWindowsNotification(
                    $"The user or someone with administration rights to the queue has deleted the job. It must be resubmitted. Job name: {documentName} Client: {handler.Client?.GetHashCode()}");

                Log.Debug(
                    $"The user or someone with administration rights to the queue has deleted the job. It must be resubmitted. Job name: {documentName} Client: {handler.Client?.GetHashCode()}");
            }
            else if ((printStatus & PrintJobStatus.Error) == PrintJobStatus.Error)
            {
                ErrorDescriptor errorDescriptor = new ErrorDescriptor
                {
                    ErrorCode = ErrorCode.ErrorPrinting,
                    ErrorDescription = "The print job has errored."
                };

                new ErrorHandler(requestId, errorDescriptor, handler);
                ShowWindowsNotification(
                    $"The print job has errored. Job name: {documentName} Client: {handler.Client?.GetHashCode()}");

                Log.Debug(
                    $"The print job has errored. Job name: {documentName} Client: {handler.Client?.GetHashCode()}");
            }
            else if ((printStatus & PrintJobStatus.Offline) == PrintJobStatus.Offline)
            {
                ErrorDescriptor errorDescriptor = new ErrorDescriptor
                {
                    ErrorCode = ErrorCode.ErrorPrinting,
                    ErrorDescription = "The printer is offline. Have user put it online with printer front panel."
                };

                new ErrorHandler(requestId, errorDescriptor, handler);

                ShowWindowsNotification(
                    $"The printer is offline. Have user put it online with printer front panel. Job name: {documentName} Client: {handler.Client?.GetHashCode()}");

                Log.Debug(
                    $"The printer is offline. Have user put it online with printer front panel. Job name: {documentName} Client: {handler.Client?.GetHashCode()}");
            }
            else if ((printStatus & PrintJobStatus.PaperOut) == PrintJobStatus.PaperOut)
            {
                ErrorDescriptor errorDescriptor = new ErrorDescriptor
                {
                    ErrorCode = ErrorCode.ErrorPrinting,
                    ErrorDescription =
                        "The printer is out of paper of the size required by the job. Have user add paper."
                };

                new ErrorHandler(requestId, errorDescriptor, handler);

                ShowWindowsNotification(
                    $"The printer is out of paper of the size required by the job. Have user add paper. Job name: {documentName} Client: {handler.Client?.GetHashCode()}");

                Log.Debug(
                    $"The printer is out of paper of the size required by the job. Have user add paper. Job name: {documentName} Client: {handler.Client?.GetHashCode()}");
            }
            else if ((printStatus & PrintJobStatus.Paused) == PrintJobStatus.Paused)
            {
                ErrorDescriptor errorDescriptor = new ErrorDescriptor
                {
                    ErrorCode = ErrorCode.ErrorPrinting,
                    ErrorDescription = "The print job is paused."
                };

                new ErrorHandler(requestId, errorDescriptor, handler);

                ShowWindowsNotification(
                    $"The print job {documentName} for client {handler.Client?.GetHashCode()} is paused.");

                Log.Debug(
                    $"The print job {documentName} for client {handler.Client?.GetHashCode()} is paused.");
            }
            else if ((printStatus & PrintJobStatus.Printing) == PrintJobStatus.Printing)
            {
                // A job that is printing at timeout is reported here as a final Printing status.
                PrintStatusDescriptor printStatusDescriptor = new PrintStatusDescriptor
                {
                    Status = PrintSuccessCode.Printing,
                    StatusDescription = "The job is printing now.",
                    IsFinal = isFinal
                };

                new ResponseHandler(requestId, printStatusDescriptor, handler);

                ShowWindowsNotification(
                    $"The job is printing now. Job name: {documentName} Client: {handler.Client?.GetHashCode()}");

                Log.Debug(
                    $"The job is printing now. Job name: {documentName} Client: {handler.Client?.GetHashCode()}");
            }
            else if ((printStatus & PrintJobStatus.Spooling) == PrintJobStatus.Spooling)
            {
                PrintStatusDescriptor printStatusDescriptor = new PrintStatusDescriptor
                {
                    Status = PrintSuccessCode.Spooling,
                    StatusDescription = "The job is spooling now.",
                    IsFinal = isFinal
                };

                new ResponseHandler(requestId, printStatusDescriptor, handler);

                ShowWindowsNotification(
                    $"The job is spooling now. Job name: {documentName} Client: {handler.Client?.GetHashCode()}");

                Log.Debug(
                    $"The job is spooling now. Job name: {documentName} Client: {handler.Client?.GetHashCode()}");
            }
            else if ((printStatus & PrintJobStatus.UserIntervention) == PrintJobStatus.UserIntervention)
            {
                ErrorDescriptor errorDescriptor = new ErrorDescriptor
                {
                    ErrorCode = ErrorCode.ErrorPrinting,
                    ErrorDescription = "The printer needs human intervention."
                };

                new ErrorHandler(requestId, errorDescriptor, handler);

                ShowWindowsNotification(
                    $"The printer needs human intervention. Job name: {documentName} Client: {handler.Client?.GetHashCode()}");

                Log.Debug(
                    $"The printer needs human intervention. Job name: {documentName} Client: {handler.Client?.GetHashCode()}");
            }
        }

        /// <summary>
        /// Propagates the notification to the main window.
        /// </summary>
        /// <param name="message">The exception message.</param>
        public static void ShowWindowsNotification(string message)
        {
            // Does nothing when notifications are turned off. Otherwise Invoke blocks the caller
            // until the main window has handled the message. Calls made from code already on the
            // dispatcher thread run directly.
            if (UserSettingsViewModel.GetUserSettings.ShowWindowsNotifications)
            {
                System.Windows.Application.Current.Dispatcher.Invoke((Action)(() =>
                {
                    MainWindow.Default.ShowWindowsNotification("", message);
                }));
            }
        }
    }
}
