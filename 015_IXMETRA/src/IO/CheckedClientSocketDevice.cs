using System;
using System.Net.Sockets;

namespace IXMETRA.IO
{
	public class CheckedClientSocketDevice : Device
	{
		/// <summary>
		/// Both fields hold the same inner client object, seen once through its settings interface
		/// and once as a Device.
		/// </summary>
		private ICheckedClientControl checkedControl;
		private Device checkedDevice;

		public CheckedClientSocketDevice(string host, int port)
		{
			bool isLocal = (host.ToLower() == "localhost" || host == "127.0.0.1");
			if (isLocal)
			{
				var localClient = new LocalCheckedClient(port);
				checkedControl = localClient;
				checkedDevice = localClient;
			}
			else
			{
				var remoteClient = new RemoteCheckedClient(host, port);
				checkedControl = remoteClient;
				checkedDevice = remoteClient;
			}
			// These handlers re-raise inner events as this device's own; Close removes them again
			// before closing the inner client.
			checkedDevice.IsOpenChanged += HandleIsOpenChanged;
			checkedDevice.OnBytes += HandleOnBytes;
		}

		public string Host
		{
			get { return checkedControl.Host; }
		}

		public int Port
		{
			get { return checkedControl.Port; }
		}

		public TimeSpan KeepAlivePeriod
		{
			get { return checkedControl.KeepAlivePeriod; }
			set { checkedControl.KeepAlivePeriod = value; }
		}

		public TimeSpan TestDuration
		{
			get { return checkedControl.TestDuration; }
			set { checkedControl.TestDuration = value; }
		}

		public override void Close()
		{
			// Handlers are removed first so that events raised while the inner client closes do
			// not reach this device.
			checkedDevice.IsOpenChanged -= HandleIsOpenChanged;
			checkedDevice.OnBytes -= HandleOnBytes;
			checkedDevice.Close();
			base.Close();
		}

		public override bool IsOpen
		{
			get { return checkedDevice.IsOpen; }
		}
		
		public override void Cycle()
		{
			checkedDevice.Cycle();
		}

		public override void SendBytes(Bytes bytes)
		{ 
			// A null buffer is dropped here; any other buffer goes to the inner client and is then
			// echoed through the base EchoSendBytes.
			if (bytes == null) return;
			checkedDevice.SendBytes(bytes);
			EchoSendBytes(bytes);
		}

		private void HandleOnBytes(Bytes bytes)
		{
			ReceiveBytes(bytes);
		}

		private void HandleIsOpenChanged(object sender, EventArgs e)
		{
			OnIsOpenChanged();
		}

		private class LocalCheckedClient : Device, ICheckedClientControl
		{
			ClientSocketDevice socket;

			public LocalCheckedClient(int port)
			{
				Port = port;
				CreateClient();
				// The default is 15 s. A zero or negative period turns off the idle poll in Cycle.
				KeepAlivePeriod = System.TimeSpan.FromSeconds(15);
			}
			
			public string Host
			{
				get { return "localhost"; }
			}

			public int Port { get; private set; }

			public System.TimeSpan KeepAlivePeriod { get; set; }

			public System.TimeSpan TestDuration { get; set; }

			public override void Close()
			{
				if (socket != null)
				{
					CloseClient();
				}
				base.Close();
			}

			public override bool IsOpen
			{
				get { return socket.IsOpen; }
			}
			
			/// <summary>
			/// If the socket is open and idle for longer than KeepAlivePeriod, it is polled. With
			/// the 15 s default, a last activity 20 s ago triggers a poll and 10 s ago does not.
			/// The poll resets the activity time, so the next poll comes at least one period later.
			/// </summary>
			public override void Cycle()
			{
				socket.Cycle();
				if (socket.IsOpen)
				{
					var age = System.DateTime.Now - socket.LastActivity;
					if (KeepAlivePeriod.TotalMilliseconds > 0 && age > KeepAlivePeriod)
					{
						socket.CheckSocketConnection();
					}
				}
			}

			public override void SendBytes(Bytes bytes)
			{ 
				if (socket != null)
					socket.SendBytes(bytes);
			}

			public void HandleBytesReceived(Bytes bytes)
			{
				ReceiveBytes(bytes);
			}

			private void CreateClient()
			{
				socket = new ClientSocketDevice(Host, Port);
				socket.OnBytes += HandleBytesReceived;
				socket.IsOpenChanged += HandleIsOpenChanged;
			}

			private void CloseClient()
			{
				socket.OnBytes -= HandleBytesReceived;
				socket.IsOpenChanged -= HandleIsOpenChanged;
				socket.Close();
				socket = null;
			}

			/// <summary>
			/// A socket that reports closed is swapped for a fresh one, which its own Cycle will
			/// try to open. The change is relayed upward whether the socket opened or closed.
			/// </summary>
			private void HandleIsOpenChanged(object _object, System.EventArgs args)
			{
				if (!socket.IsOpen)
				{
					CloseClient();
					CreateClient();
				}
				OnIsOpenChanged();
			}
		}

		/// <summary>
		/// In this client, "active" carries all traffic and "tester" is a second connection to the
		/// same endpoint, opened only while probing. msLastTest is the Timer.AgeMS stamp from which
		/// both idle time and probe time are measured.
		/// </summary>
		private class RemoteCheckedClient : Device, ICheckedClientControl
		{
			ClientSocketDevice active;
			ClientSocketDevice tester;
			double msLastTest;
			/// <summary>
			/// testing is true from tester creation until transfer or abort. abortTester asks the
			/// next Cycle to drop the tester.
			/// </summary>
			bool testing;
			bool abortTester;

			public RemoteCheckedClient(string host, int port)
			{
				Host = host;
				Port = port;
				active = new ClientSocketDevice(host, port);
				active.OnBytes += ReceiveActiveBytes;
				active.SocketBytesSent += HandleBytesSent;
				active.IsOpenChanged += HandleIsOpenChanged;
				tester = null;
				msLastTest = Timer.AgeMS;
				testing = false;
				abortTester = false;
				// The shared static flag chooses 5 min instead of 15 s. Reset reads the flag
				// again, so changing it takes effect at the next reset.
				KeepAlivePeriod = CheckedClientSocketDevice.UseExtendedKeepAlive
					? extendedKeepAlive : standardKeepAlive;
				TestDuration = TimeSpan.FromSeconds(5);
			}

			public string Host { get; private set; }

			public int Port { get; private set; }

			public TimeSpan KeepAlivePeriod { get; set; }

			public TimeSpan TestDuration { get; set; }

			public override void Close()
			{
				if (active != null)
				{
					active.OnBytes -= ReceiveActiveBytes;
					active.SocketBytesSent -= HandleBytesSent;
					active.IsOpenChanged -= HandleIsOpenChanged;
					active.Close();
					active = null;
				}
				if (tester != null)
				{
					tester.Close();
					tester = null;
				}
				base.Close();
			}

			public override bool IsOpen
			{
				get { return active.IsOpen; }
			}

			static TimeSpan standardKeepAlive = System.TimeSpan.FromSeconds(15);
			static TimeSpan extendedKeepAlive = System.TimeSpan.FromMinutes(5);

			/// <summary>
			/// Both connections are cycled first, so the tester can connect in the background.
			/// Example with 15 s and 5 s: 15 s after the last traffic a tester is created. If no
			/// traffic arrives on active within the next 5 s, the tester becomes active. Any
			/// traffic in that window sets abortTester, and the next Cycle closes the tester. A
			/// zero KeepAlivePeriod stops new probes and also blocks the transfer of a probe
			/// already running.
			/// </summary>
			public override void Cycle()
			{
				active.Cycle();
				if (tester != null)
				{
					tester.Cycle();
				}
				if (active.IsOpen)
				{
					if (abortTester)
					{
						AbortTester();
					}
					var age = Timer.AgeMS - msLastTest;
					if (testing)
					{
						var keepalive = KeepAlivePeriod;
						if (keepalive.TotalMilliseconds > 0)
						{
							// The swap does not wait for the tester to be open; TransferSockets
							// reports any resulting change in IsOpen.
							if (age > TestDuration.TotalMilliseconds)
							{
								TransferSockets();
								testing = false;
								msLastTest = Timer.AgeMS;
							}
						}
					}
					else // We are not currently testing
					{
						var keepalive = KeepAlivePeriod;
						if (keepalive.TotalMilliseconds > 0)
						{
							if (age > KeepAlivePeriod.TotalMilliseconds)
							{
								tester = new ClientSocketDevice(active.Host, active.Port);
								testing = true;
								msLastTest = Timer.AgeMS;
							}
						}
					}
				}
				else
				{
					// The active connection isn't.
					// Has it shutdown because of reached end of data.
					if (active.HasShutdown)
					{
						// Start the entire client interface and begin the whole connecting procedure...
						// Note that we have to close and remove active device OnIsOpenChanged
						// Because it doesn't raise a signal that it has shutdown...
						Reset();
					}
				}
			}

			/// <summary>
			/// Returns the client to its constructed state: a new active connection with handlers,
			/// the tester closed, flags cleared and the keep-alive defaults reapplied. This
			/// overwrites any KeepAlivePeriod or TestDuration set from outside.
			/// </summary>
			void Reset()
			{
				if (active != null)
				{
					active.IsOpenChanged -= HandleIsOpenChanged;
					active.SocketBytesSent -= HandleBytesSent;
					active.OnBytes -= ReceiveActiveBytes;
					active.Close();
					active = null;
				}
				active = new ClientSocketDevice(Host, Port);
				active.OnBytes += ReceiveActiveBytes;
				active.SocketBytesSent += HandleBytesSent;
				active.IsOpenChanged += HandleIsOpenChanged;
				if (tester != null)
				{
					tester.Close();
					tester = null;
				}
				msLastTest = Timer.AgeMS;
				testing = false;
				abortTester = false;
				KeepAlivePeriod = CheckedClientSocketDevice.UseExtendedKeepAlive
					? extendedKeepAlive : standardKeepAlive;
				TestDuration = TimeSpan.FromSeconds(5);
			}

			public override void SendBytes(Bytes bytes)
			{
				if (active != null)
					active.SendBytes(bytes);
			}

			/// <summary>
			/// Traffic on the active connection shows it is alive. So the idle clock restarts and
			/// any running probe is cancelled before the bytes are passed on.
			/// </summary>
			public void ReceiveActiveBytes(Bytes bytes)
			{
				ResetConnectedTimer();
				ReceiveBytes(bytes);
			}

			private void HandleBytesSent(object sender, System.EventArgs args)
			{
				ResetConnectedTimer();
			}

			/// <summary>
			/// Any open-state change restarts the idle clock. Once active is closed, the probe is
			/// dropped at once.
			/// </summary>
			private void HandleIsOpenChanged(object _object, System.EventArgs args)
			{
				msLastTest = Timer.AgeMS;
				OnIsOpenChanged();
				if (active != null)
				{
					if (!active.IsOpen)
						AbortTester();
				}
			}

			void ResetConnectedTimer()
			{
				msLastTest = Timer.AgeMS;
				if (testing)
				{
					abortTester = true;
				}
			}

			void AbortTester()
			{
				abortTester = false;
				testing = false;
				if (tester != null)
				{
					tester.Close();
					tester = null;
				}
			}

			/// <summary>
			/// Retires the active connection and promotes the tester, moving the three handlers
			/// across; the tester must be non-null. IsOpen is sampled before the swap, so replacing
			/// an open connection with one still connecting raises one change. When DebugPath is
			/// set, the port and both socket handles are written there.
			/// </summary>
			void TransferSockets()
			{
				var hasActive = active.IsOpen;
				if (tester.socket != null)
				{
					var msg = $"Transferring socket {active.Port} {tester.socket.Handle} -> {active.socket.Handle}";
					if (!string.IsNullOrEmpty(CheckedClientSocketDevice.DebugPath))
					{
						QuickFile.FlashLine(CheckedClientSocketDevice.DebugPath, $"{Timer.Now.ToUniversalTime()}, {msg}");
					}
				}

				active.OnBytes -= ReceiveActiveBytes;
				active.SocketBytesSent -= HandleBytesSent;
				active.IsOpenChanged -= HandleIsOpenChanged;
				active.Close();
				active = null;

				active = tester;
				active.OnBytes += ReceiveActiveBytes;
				active.SocketBytesSent += HandleBytesSent;
				active.IsOpenChanged += HandleIsOpenChanged;

				if (hasActive != active.IsOpen)
					OnIsOpenChanged();

				tester = null;
			}
		}

		/// <summary>
		/// When non-empty, each socket transfer is logged to this file path.
		/// </summary>
		public static string DebugPath { get; set; }
		public static bool UseExtendedKeepAlive
		{
			get { return useExtendedKeepAlive; }
			set { useExtendedKeepAlive = value; }
		}

		/// <summary>
		/// Settings shared by both inner clients, so the outer device can expose them without
		/// knowing which client it built.
		/// </summary>
		public interface ICheckedClientControl
		{
			string Host { get; }

			int Port { get; }

			System.TimeSpan KeepAlivePeriod { get; set; }

			System.TimeSpan TestDuration { get; set; }
		}
		static bool useExtendedKeepAlive;
	}
}
