/*
 * Runs a TCP listener on a background thread and hands each accepted connection to a
 * CommunicationHandler on its own thread. It also acts as a local client that sends requests to
 * whatever process holds the same port. Default lazily creates the one shared instance, and Start
 * launches the listener thread. Stop tears everything down through Dispose, which stops the
 * listener, signals KillSwitch, waits for the thread, disposes the collected handlers and clears
 * the listener so the next run binds again. Because a Thread cannot be started twice, Stop
 * replaces ListenerThread with a fresh unstarted one, which lets Restart call Start again;
 * listener status is pushed to the main window through ShowErrorMessage.
 */
using mTABLET_Print_Service.Components.TCP;
using mTABLET_Print_Service.Core.MessageObjects;
using mTABLET_Print_Service.Core.TCP;
using mTABLET_Print_Service.Extensions;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Windows;

namespace mTABLET_Print_Service.Components
{
    public class TCPServer : IDisposable
    {
        #region Logging

        ILog Log = LogManager.GetLogger(typeof(TCPServer));

        #endregion

        #region Declarations

        private static TCPServer singleton;
        public static EventHandler ShowWindowsNotification;

        /// <summary>
        /// Created lazily inside Run and set back to null by Dispose, so each new listener thread
        /// binds the port afresh.
        /// </summary>
        private TcpListener Server;

        private Thread ListenerThread { get; set; }
        /// <summary>
        /// Signalled by Dispose to ask the accept loop to exit. The loop only sees it between
        /// accepts, so Dispose also stops the listener to break a blocked AcceptTcpClient.
        /// </summary>
        private AutoResetEvent KillSwitch { get;  set; } = new AutoResetEvent(false);
        /// <summary>
        /// Every handler created for an accepted client, kept so Dispose can dispose them all;
        /// entries are added from the per-client threads.
        /// </summary>
        private List<TCP.CommunicationHandler> CommunicationHandlers = new List<TCP.CommunicationHandler>();
        public System.Windows.Threading.Dispatcher Dispatcher { get; set; }

        #endregion

        #region Constructors

        private TCPServer()
        {
            Log.Info("Started new TCP Server instance");
            // Created unstarted; only Start runs it.
            this.ListenerThread = new Thread(new ThreadStart(Run));
        }

        public static TCPServer Default
        {
            get
            {
                if (singleton == null)
                {
                    singleton = new TCPServer();
                }
                return singleton;
            }
        }

        #endregion

        #region Methods

        public void Start()
        {
            try
            {
                Log.Info("Starting TCP Server thread.");
                // Only an unstarted thread is started, so calling Start while the listener runs,
                // or after it finished without a Stop, does nothing.
                if (ListenerThread?.ThreadState == ThreadState.Unstarted) ListenerThread.Start();

            }
            catch (Exception e)
            {
                Log.Error("TCP Server start failed. Reason: ", e);
            }
        }

        public void Stop()
        {
            try
            {
                Log.Info("Stopping TCP Server thread.");

                Dispose();
                // A finished Thread cannot be restarted, so a new unstarted one is prepared for
                // the next Start.
                this.ListenerThread = new Thread(new ThreadStart(Run));

            }
            catch (Exception e)
            {
                Log.Error("TCP Server stop failed. Reason: ", e);
            }
        }

        public void Restart()
        {
            Stop();
            Start();
        }

        /// <summary>
        /// Listener thread body: binds the port if no listener exists, then loops accepting clients
        /// until KillSwitch is seen. If binding fails, the outer catch reports the error in the
        /// window and the thread ends.
        /// </summary>
        private void Run()
        {
            try
            {
                Log.Info($"Starting new TCP server thread. Attemting to create server on port {Config.Ports.TCPListenPort} with a baclog of {Config.TCP.Backlog}.");
                if (Server == null)
                {
                    Server = new TcpListener(IPAddress.Any, Config.Ports.TCPListenPort);
                    // The backlog caps how many pending connections the OS queues before
                    // AcceptTcpClient takes them.
                    Server.Start(Config.TCP.Backlog);
                }

                Log.Info("Server started successfully.");
                // Clears the TCP error text in the main window now that the port is bound.
                ShowErrorMessage("");

                while (true)
                {
                    try
                    {
                        // Waits at most 10 ms; an AutoResetEvent clears itself when this returns
                        // true.
                        if (KillSwitch.WaitOne(10))
                        {
                            Log.Info("TCP server KillSwitch flipped. Exiting thread.");
                            break;
                        }
                    }
                    catch { }

                    try
                    {
                        Log.Info($"TCP server {Server.GetHashCode()} waiting for client.");
                        // Blocks until a client connects. Server.Stop from Dispose makes this
                        // throw a SocketException, after which the loop returns to the KillSwitch
                        // check and exits.
                        TcpClient Client = Server.AcceptTcpClient();
                        Log.Info($@"TCP server {Server.GetHashCode()} accepted client with ID {Client.GetHashCode()}. Client IP and PORT: {Client.Client.RemoteEndPoint}. Forwarding to new thread.");

                        // Each client gets its own thread. The handler is added to the list only
                        // after its constructor returns, so a handler still being constructed is
                        // not yet in the list.
                        Thread handlerThread = new Thread(new ThreadStart(() =>
                        {
                            var communicationHandlerRef = new TCP.CommunicationHandler(Client);
                            CommunicationHandlers.Add(communicationHandlerRef);
                        }));

                        handlerThread.Start();
                        Log.Info($"Client with ID {Client.GetHashCode()} forwarded to communication handler on thread {handlerThread.ManagedThreadId}.");
                    }
                    catch (SocketException e)
                    {
                        // Timeouts are not logged; other socket errors, including the one raised
                        // when Dispose stops the listener, are logged and the loop continues.
                        if (e.SocketErrorCode != SocketError.TimedOut)
                        {
                            Log.Error("TCP Server socket ended. Reason: ", e);
                        }

                        // An aborted connection also shows a message box, raised from this
                        // listener thread.
                        if (e.SocketErrorCode == SocketError.ConnectionAborted)
                        {
                            MessageBox.Show("TCP connection has been aborted. Reason: " + e.Message);
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Error($"Accepting client connection failed. Reason: ", e);
                    }
                }


            }
            catch (Exception e)
            {
                ShowErrorMessage($"Error establishing TCP listener on port {Config.Ports.TCPListenPort}.");
                Log.Error($"Error establishing TCP listener on port {Config.Ports.TCPListenPort}. Reason: ", e);
            }

        }


        /// <summary>
        /// Runs synchronously on the UI dispatcher, so the caller waits until the main window's TCP
        /// error text is set. It needs Application.Current and a main window of type MainWindow.
        /// </summary>
        public void ShowErrorMessage(string message)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                var mw = (MainWindow) Application.Current.MainWindow;
                mw.PortsConfiguration.MwTcpErrorMessage = message;
            });
        }

        /// <summary>
        /// Shutdown order: stop the listener so a blocked accept returns, then signal and wait for
        /// the thread, then dispose the handlers, and finally drop the listener so Run creates a
        /// new one next time.
        /// </summary>
        public void Dispose()
        {
            Log.Info("Disposing of TCP server.");
            try
            {
                // Throws if no listener was ever created; that is swallowed so the rest of the
                // teardown still runs.
                Server.Stop();

               
            }
            catch { }

            KillSwitch.Set();

            // Polls every 100 ms until the listener thread ends; an unstarted thread reports not
            // alive, so this returns at once.
            while (ListenerThread.IsAlive)
            {
                Thread.Sleep(100);
            }
            // Clears the signal if the thread ended without consuming it, for example when it
            // never started or failed to bind, so the next run does not exit immediately.
            KillSwitch.Reset();

            Log.Info("TCP server thread killed.");

            // One failing handler does not stop the others from being disposed.
            foreach (TCP.CommunicationHandler communicationHandler in CommunicationHandlers)
            {
                try
                {
                    communicationHandler.Dispose();
                }
                catch { }
            }

            Server = null;

            Log.Info("TCP server children killed.");

            Log.Info("TCP server disposed of.");

        }


        /// <summary>
        /// Probes the listen port by binding and immediately releasing it: true means nothing held
        /// the port at that moment, and false means binding threw. The 500 ms sleep first gives a
        /// process that was just asked to stop time to release the port.
        /// </summary>
        public bool IsTcpAvailable()
        {
            try
            {
                Thread.Sleep(500);
                TcpListener l = new TcpListener(IPAddress.Any, Config.Ports.TCPListenPort);
                l.Start();
                l.Stop();
                return true;
            }
            catch
            {
                Log.Info($"TCP port {Config.Ports.TCPListenPort} is busy.");
                return false;
            }
        }


        /// <summary>
        /// Asks the user first, then connects to the port on localhost and sends one
        /// newline-terminated JSON StopService request carrying this machine's MAC address. The
        /// result is the IsTcpAvailable probe, taken while this connection is still open; a refused
        /// connection or any other failure returns false.
        /// </summary>
        public bool ShutdownRunningPrintService()
        {
            try
            {
                if (MessageBox.Show("Print service is already running on other Windows account. Do you wish to terminate it?", "Service Termination Confirmation", MessageBoxButton.YesNo) == MessageBoxResult.No)
                {
                    return false;
                }

                Log.Info("Sending request to tcp server.");
                using (TcpClient socket = new TcpClient("localhost", Config.Ports.TCPListenPort))
                {
                    using (NetworkStream ns = socket.GetStream())
                    {
                        using (StreamWriter sw = new StreamWriter(ns))
                        {
                            TCPMessage req = new TCPMessage()
                            {
                                RequestId = Guid.NewGuid(),
                                RequestType = RequestTypeHelper.TCP.StopService,
                                Data = new AdditionalData() { Key = "mac_address", Value = mTABLET_Print_Service.Extensions.NetworkInfo.MacAddress }
                            };

                            sw.WriteLine(JsonConvert.SerializeObject(req));

                            // Pushes the buffered line onto the socket before the probe starts.
                            sw.Flush();
                            return IsTcpAvailable();


                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("TCPServer.ShutdownRunningPrintService", e);
                return false;
            }
        }


        /// <summary>
        /// Sends one PrintPdfRequest for the given file and printer with fixed measurement and
        /// patient values, using the same one-line JSON framing as ShutdownRunningPrintService. It
        /// returns the port probe result, not whether anything printed; on failure it logs a
        /// warning and returns false.
        /// </summary>
        public bool PrintPDFTest(string file, string printerName)
        {
            try
            {
                using (TcpClient socket = new TcpClient("localhost", Config.Ports.TCPListenPort))
                {
                    using (NetworkStream ns = socket.GetStream())
                    {
                        using (StreamWriter sw = new StreamWriter(ns))
                        {
                            TCPMessage req = new TCPMessage()
                            {
                                RequestId = Guid.NewGuid(),
                                RequestType = RequestTypeHelper.TCP.PrintPdfRequest,
                                Data = new PrintData()
                                {
                                    PrinterName = printerName,
                                    PdfFile = file,
                                    MeasurementType = "ECG",
                                    MeasurementDate = new DateTime(2020, 1, 1, 1, 1, 1),
                                    MeasurementTime = 3324,
                                    Patient = new Garridor.Api.Core.Data.Patient()
                                    {
                                        Id = Guid.NewGuid(),
                                        IdNumber = "43243243",
                                        FirstName = "Jane",
                                        LastName = "Doe",
                                        Birthdate = new DateTime(1876, 05, 10)

                                    }

                                }

                            };

                            sw.WriteLine(JsonConvert.SerializeObject(req));

                            sw.Flush();
                            return IsTcpAvailable();


                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warn("TCPServer.PrintPDFTest", e);
                return false;
            }
        }

        #endregion
    }
}
