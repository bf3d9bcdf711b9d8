/*
 * Runs a UDP background thread in one of two modes chosen at construction. Without an address
 * list, the thread binds the broadcast listen port, receives datagrams with a 500 ms timeout and
 * hands each one to a RequestHandler on a new thread. With a list, it instead pushes ComputerData
 * replies to every listed endpoint about every 5 seconds. Both loops check KillSwitch between
 * iterations; Stop waits for the thread to end, then prepares a new unstarted thread of the same
 * mode so Start can run it again. Send works apart from that thread and carries every reply
 * ResponseHandler makes.
 */
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows;
using System.Net.NetworkInformation;
using mTABLET_Print_Service.Core.MessageObjects;
using mTABLET_Print_Service.Extensions;


namespace mTABLET_Print_Service.Components
{
    public class UDPServer : IDisposable
    {
        #region Logging

        private static ILog Log = LogManager.GetLogger(typeof(UDPServer));

        #endregion

        #region Declarations
        // lazy load this guy

        private static UDPServer singleton;

        private Thread ListenerThread { get; set; }
        private AutoResetEvent KillSwitch { get; set; } = new AutoResetEvent(false);

        #endregion

        #region Constructors

        /// <summary>
        /// The shared instance is built with no address list, so it runs in listener mode.
        /// </summary>
        public static UDPServer Default
        {
            get
            {
                if (singleton == null)
                {
                    singleton = new UDPServer();
                }
                return singleton;
            }
        }

        /// <summary>
        /// Null in listener mode; Stop uses this to pick which loop the replacement thread runs.
        /// </summary>
        private List<IPEndPoint> PredefinedAddresses;


        public UDPServer(List<string> PredefinedIPList = null)
        {
            Log.Info("Created new UDP Server.");
            if (PredefinedIPList == null)
            {
                this.ListenerThread = new Thread(new ThreadStart(Run));
                return;
            }
            PredefinedAddresses = new List<IPEndPoint>();
            foreach (var ip in PredefinedIPList)
            {
                var addr = new IPEndPoint(IPAddress.TryParse(ip, out var addressReference) ? addressReference : IPAddress.None,
                    Config.Ports.UDPBroadcastTransmitPort);
                PredefinedAddresses.Add(addr);
            }


            this.ListenerThread = new Thread(new ThreadStart(RunPredefinedIPList));

        }


        #endregion

        #region Methods

        public void Start()
        {
            try
            {
                Log.Info("Starting UDP Server thread.");
                // Only an unstarted thread is started, so repeated calls do nothing.
                if (ListenerThread?.ThreadState == ThreadState.Unstarted) ListenerThread.Start();
            }
            catch (Exception e)
            {
                Log.Error("UDP Server start failed. Reason: ", e);
            }
        }

        public void Stop()
        {
            try
            {
                Log.Info("Stopping UDP Server thread.");
                // Nothing interrupts a blocking call here, so the wait below lasts until the loop
                // next checks KillSwitch: up to roughly 0.5 s in listener mode and roughly 5 s in
                // broadcaster mode.
                KillSwitch.Set();
                while (ListenerThread.IsAlive)
                {
                    Thread.Sleep(100);
                }
                // Clears the signal in case the thread had already ended without consuming it.
                KillSwitch.Reset();

                this.ListenerThread = new Thread(PredefinedAddresses == null ? new ThreadStart(Run) : new ThreadStart(RunPredefinedIPList));
            }
            catch (Exception e)
            {
                Log.Error("UDP Server stop failed. Reason: ", e);
            }
        }

        public void Restart()
        {
            Stop();
            Start();
        }

        /// <summary>
        /// Sends one UTF-8 datagram with a newline appended, from a new socket bound to an
        /// ephemeral port on any address; the socket is disposed when the method returns. Failures
        /// of the send itself are logged, not thrown.
        /// </summary>
        public void Send(string Message, IPEndPoint ServerEndPoint)
        {
            Log.Info($"UDP Server responding to client at {new { IP = ServerEndPoint.Address.ToString(), Port = ServerEndPoint.Port }.ToJson()}");
            using UdpClient Client = new UdpClient(new IPEndPoint(IPAddress.Any, 0));
            Client.EnableBroadcast = false;

            byte[] data = Encoding.UTF8.GetBytes(Message + Environment.NewLine);
            try
            {
                Client.Send(data, data.Length, ServerEndPoint);
                Log.Info($"UDP Server response to client at {new { IP = ServerEndPoint.Address.ToString(), Port = ServerEndPoint.Port }.ToJson()} successful.");
            }
            catch (Exception e)
            {
                Log.Error($"UDP Server response to client at  {new { IP = ServerEndPoint.Address.ToString(), Port = ServerEndPoint.Port }.ToJson()} failed. Reason: ", e);
            }
        }

        private void RunPredefinedIPList()
        {
            Log.Info($"Running UDP timer broadcaster thread with ID {Thread.CurrentThread.ManagedThreadId}.");

            while (true)
            {
                try
                {
                    if (KillSwitch.WaitOne(10))
                    {
                        Log.Info("UDP server KillSwitch flipped. Exiting thread.");
                        break;
                    }
                }
                catch { }

                try
                {

                    foreach (IPEndPoint remoteEndpoint in PredefinedAddresses)
                    {
                        // The foreach variable is a fresh copy per iteration, so each thread sends
                        // to its own endpoint; a new thread is started per endpoint on every
                        // cycle.
                        Thread broadcasterThread = new Thread(new ThreadStart(() =>
                        {
                            foreach (var data in ComputerData.RetrieveMany(4))
                            {
                                Components.UDP.ResponseHandler resp = new Components.UDP.ResponseHandler(data, remoteEndpoint);
                                resp.TransmitResponse();
                            }


                        }));
                        broadcasterThread.Start();
                        Log.Info($"Client at {new { IP = remoteEndpoint.Address.ToString(), Port = remoteEndpoint.Port }.ToJson()} forwarded to communication handler on thread {broadcasterThread.ManagedThreadId}.");

                    }


                    // Sets the cycle period. KillSwitch is only checked after this sleep, which is
                    // why Stop can wait about 5 s in this mode.
                    Thread.Sleep(5000);

                }
                catch (SocketException) { }

                catch (Exception e)
                {
                    Log.Error($"Unknown exception encountered handling broadcast. Reason: ", e);

                }
            }


        }

        /// <summary>
        /// Listener-mode loop: binds the listen port on all addresses, clears the UDP error text
        /// and dispatches each datagram. A bind failure goes to the outer catch, which shows the
        /// error in the window and ends the thread.
        /// </summary>
        private void Run()
        {
            try
            {
                Log.Info($"Running UDP server listener thread with ID {Thread.CurrentThread.ManagedThreadId}.");
                UdpClient Server = new UdpClient(new IPEndPoint(IPAddress.Any, Config.Ports.UDPBroadcastListenPort));

                Server.EnableBroadcast = true;
                ShowErrorMessage("");

                while (true)
                { 
                    try
                    {
                        if (KillSwitch.WaitOne(10))
                        {
                            // The socket is closed only on this path, which frees the listen port
                            // before Stop creates the next thread.
                            Server.Client.Close();
                            Server.Close();
                            Log.Info("UDP server KillSwitch flipped. Exiting thread.");
                            break;
                        }
                    }
                    catch { }

                    try
                    {
                        IPEndPoint remoteEndpoint = null;
                        // The 500 ms receive timeout brings the loop back to the KillSwitch check
                        // when no datagrams arrive; the timeout surfaces as a SocketException that
                        // is ignored.
                        Server.Client.ReceiveTimeout = 500;
                        byte[] message = Server.Receive(ref remoteEndpoint);
                        Log.Info($"UDP broadcast received from client at {new { IP = remoteEndpoint.Address.ToString(), Port = remoteEndpoint.Port }.ToJson()}. Passing to new thread.");

                        // Each datagram is handled on its own thread, so a slow reply does not
                        // hold up receiving. message and remoteEndpoint are fresh locals per
                        // iteration, so each thread sees only its own.
                        Thread handlerThread = new Thread(new ThreadStart(() =>
                        {
                            Components.UDP.RequestHandler req = new Components.UDP.RequestHandler(message, remoteEndpoint);
                            req.HandleMessage();

                        }));

                        handlerThread.Start();
                        Log.Info($"Client at {new { IP = remoteEndpoint.Address.ToString(), Port = remoteEndpoint.Port }.ToJson()} forwarded to communication handler on thread {handlerThread.ManagedThreadId}.");
                    }
                    catch (SocketException) { }
                    catch (Exception e)
                    {
                        Log.Error($"Unknown exception encountered handling broadcast. Reason: ", e);

                    }



                }
            }
            catch (Exception e)
            {
                ShowErrorMessage($"Failed establishing UDP server listener on port {Config.Ports.UDPBroadcastListenPort}.");
                Log.Error($"Failed establishing UDP server listener on port {Config.Ports.UDPBroadcastListenPort}. Reason: ", e);
            }
        }

        /// <summary>
        /// Same as the TCP version but sets the UDP error text; Invoke blocks the calling thread
        /// until the UI thread has applied it.
        /// </summary>
        public void ShowErrorMessage(string message)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                var mw = (MainWindow)Application.Current.MainWindow;
                mw.PortsConfiguration.MwUdpErrorMessage = message;
            });
        }

        /// <summary>
        /// Disposal only runs Stop, with any exception swallowed.
        /// </summary>
        public void Dispose()
        {
            Log.Info("Disposing of UDP server.");
            try
            {
                this.Stop();
            }
            catch { }
            Log.Info("UDP server disposed of.");
        }

        #endregion
    }
}
