/*
 * Serves one accepted TCP connection. The constructor puts a line reader and an auto-flushing
 * writer on the client's stream, then starts a dedicated thread that runs Listen. Listen reads
 * newline-terminated messages and hands each one to a new RequestHandler, whose replies come back
 * through Respond as one JSON line each. Dispose releases the reader, writer and stream, clears
 * Client, and sets the kill switch that Listen checks at the top of every loop pass.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using mTABLET_Print_Service.Config;
using System.Windows;
using System.Windows.Threading;
using mTABLET_Print_Service.Core.TCP;
using System.IO;
using log4net;
using mTABLET_Print_Service.Extensions;
using Newtonsoft.Json;

namespace mTABLET_Print_Service.Components.TCP {
	public class CommunicationHandler : IDisposable {
		private ILog Log = LogManager.GetLogger(typeof(CommunicationHandler));
		public TcpClient Client { get; set; }
		private Stream ClientStream { get; set; }
		private StreamReader Reader { get; set; }
		private StreamWriter Writer { get; set; }

		/// <summary>
		/// Listen polls this with a 10 ms wait; because it is an AutoResetEvent, one successful
		/// wait uses up the signal.
		/// </summary>
		private AutoResetEvent KillSwitch = new AutoResetEvent(false);
		private Thread HandlerThread;

		public CommunicationHandler(TcpClient Client) {
			try {
				Log.Info($"CommunicationHandler started for client {Client.GetHashCode()}. The message receivetimeout is {Config.TCP.TCPReadTimeout}.");

				this.Client = Client;
				// The socket and the stream both use the configured value in milliseconds. A quiet
				// client then makes ReadLine throw on timeout instead of blocking forever, so the
				// loop can check the kill switch again.
				Client.ReceiveTimeout = Config.TCP.TCPReadTimeout;
				ClientStream = Client.GetStream();
				ClientStream.ReadTimeout = Config.TCP.TCPReadTimeout;
				Reader = new StreamReader(ClientStream);
				Writer = new StreamWriter(ClientStream);
				// Replies leave as soon as Respond writes them, with no separate Flush call.
				Writer.AutoFlush = true;
				HandlerThread = new Thread(Listen);
				HandlerThread.Start();
				
				Log.Info($"CommunicationHandler for client {Client.GetHashCode()} handling messages on thread {HandlerThread.ManagedThreadId}.");
			}
			catch (Exception ex) {
				Log.Error($"Error initializing CommunicationHandler for client {Client?.GetHashCode()}. Reason: ", ex);
				// Construction failures are logged and then passed back to the code that accepted
				// the client.
				throw ex;
			}
		}

		/// <summary>
		/// Runs on HandlerThread until it sees the kill switch. A read timeout just starts the next
		/// pass, while end of stream and other read errors call Dispose, which sets the switch so
		/// the next pass exits.
		/// </summary>
		private void Listen() {
			while (true) {
				try {
					if (KillSwitch.WaitOne(10)) {
						Log.Info($"Killswitch flipped for thread {Thread.CurrentThread.ManagedThreadId} - Stopped listening for message from client {Client?.GetHashCode()}. Exiting thread.");
						break;
					}
				} catch (Exception ex) {
					Log.Error($"Error waiting killswitch for client {Client?.GetHashCode()}. Reason: ", ex);
				}

				try {
					// Returns null when the peer closes the stream, which ends the connection; blank
					// lines are skipped rather than treated as requests.
					String message = Reader.ReadLine();
					if (message == null) {
						// Called from this thread, Dispose does not wait for the thread to end;
						// the next pass sees the kill switch and breaks out.
						Dispose();
					} else if (!String.IsNullOrWhiteSpace(message)) {
						Log.Info($"Message received from client {Client.GetHashCode()}");

						try {
							Console.WriteLine("Message: " + message);
							Log.Info($"Message from client {Client?.GetHashCode()} passed to RequestHandler.");
							// The handler does its work inside its constructor on this thread, so
							// the next line is read only after it returns. Its errors are logged
							// here and the connection stays open.
							var Handler = new RequestHandler(message, this);
							Log.Info($"Message from client {Client?.GetHashCode()} handled by RequestHandler {Handler.GetHashCode()}");
						} catch (Exception ex) {
							Log.Error($"Request handler for client {Client?.GetHashCode()} encountered an error. Reason: ", ex);
						}
					}
				} catch (SocketException ex) {
					// A timeout only means that no line arrived within TCPReadTimeout.
					if(ex.SocketErrorCode != SocketError.TimedOut) {
						Log.Error($"Socket for client {Client?.GetHashCode()} encountered an error. Reason: ", ex);
						Dispose();
					}
				} catch (IOException ex) when (ex.InnerException is SocketException socketException && socketException.SocketErrorCode == SocketError.TimedOut) {
					// The stream reports a read timeout as an IOException around the socket's; the
					// loop keeps listening.
				} catch (IOException ex) {
					Log.Error($"Stream reader for client {Client?.GetHashCode()} encountered an error. Reason: ", ex);
					Dispose();
				} catch (Exception ex) {
					Log.Error($"Unknown exception encountered handling message from client {Client?.GetHashCode()}. Reason: ", ex);
					Dispose();
				}
			}
		}

		public void Respond(TCPMessage message) {
			try {
				Log.Info($"Responding to client {Client.GetHashCode()}, message {message.RequestId}. Response type: {message.RequestType}");
				// JsonConvert's default formatting writes no line breaks, so each reply takes
				// exactly one line, the same framing Listen uses for requests.
				Writer.WriteLine(JsonConvert.SerializeObject(message));
				Log.Info($"Response to client {Client.GetHashCode()}, message {message.RequestId} successful.");
			} catch (Exception ex) {
				// Send failures are logged and swallowed, so callers never see them.
				Log.Error($"Failed to send a response to {Client?.GetHashCode()} for message {message.RequestId}. Reason: ", ex);
			}
		}

		/// <summary>
		/// Each resource is released in its own try block, so one failure does not stop the others;
		/// the kill switch is set only after the streams are closed.
		/// </summary>
		public void Dispose() {
			Log.Info($"Disposing of CommunicationHandler {this?.GetHashCode()}.");
			try {
				Reader.Dispose();
			} catch (Exception ex) {
				Log.Error($"Error disposing Reader for client {Client?.GetHashCode()}. Reason: ", ex);
			}
			
			try {
				Writer.Flush();
				Writer.Dispose();
			} catch (Exception ex) {
				Log.Error($"Error flushing writer for client {Client?.GetHashCode()}. Reason: ", ex);
			}
			
			try {
				ClientStream.Dispose();
			} catch (Exception ex) {
				Log.Error($"Error disposing ClientStream for client {Client?.GetHashCode()}. Reason: ", ex);
			}

			try {
				Client = null;
			} catch { }

			KillSwitch.Set();

			// When called from another thread, this blocks until Listen exits, checking every 100
			// ms. The handler thread skips the wait because it cannot wait for its own end.
			while (HandlerThread.IsAlive && Thread.CurrentThread != HandlerThread) {
				Thread.Sleep(100);
			}
			
			Log.Info($"CommunicationHandler {this?.GetHashCode()} disposed of.");
		}
	}
}
