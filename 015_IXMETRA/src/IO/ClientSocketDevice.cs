/*
 * A TCP client device driven by repeated Cycle calls. While closed, Cycle resolves the host
 * address and starts a connect; once open, it drains the available bytes and raises them through
 * ReceiveBytes and the IDBytes event tagged with Ident. Resolving and connecting run either on the
 * AsyncActionThread timer or through asynchronous delegates and BeginConnect. On completion they
 * set isOpen and reportOpen, so the open notification is raised from the next Cycle. Sends,
 * receives and keep-alive polls refresh lastActivity and cancel a pending ConnectionGone close. A
 * socket error during a send or receive shuts the socket down.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Collections.Generic;

namespace IXMETRA.IO
{
	public class ClientSocketDevice : Device
	{
		/// <summary>
		/// Winsock error codes, compared with SocketException.ErrorCode in Read.
		/// </summary>
		private enum SocketError : int
		{
			TimedOut = 10060, // 0x0000274C
			WouldBlock = 10035, // 0x00002733
			IOPending = 997, // 0x000003E5
			NoBufferSpaceAvailable = 10055, // 0x00002747
		}

		// Socket receive timeout in milliseconds.
		private int receiveTimeout = 10;

		public event System.EventHandler SocketBytesSent;
		private string host;
		private int port;
		private int ident;
		private IPAddress addr;
		/// <summary>
		/// Replaced with a fresh socket in Open when not connected, and set to null by Shutdown.
		/// </summary>
		public Socket socket;
		private bool isLocal;
		private bool isResolving;
		private bool isOpen;
		/// <summary>
		/// True from when a connect is queued until its completion handler runs, so Open never
		/// starts a second attempt in between.
		/// </summary>
		private bool isOpening;
		private bool isServer;
		/// <summary>
		/// Set by the connect completion and cleared by Cycle, so the open notification is raised
		/// on the cycling path.
		/// </summary>
		private bool reportOpen;
		/// <summary>
		/// Set by every Shutdown, even when no open-state change is raised, and never cleared in
		/// this class.
		/// </summary>
		private bool hasShutDown;


		private OnIDBytes idBytes;
		/// <summary>
		/// The pending timer callback that closes the device; non-null means a close is scheduled.
		/// </summary>
		private System.EventHandler connectionGone;
		/// <summary>
		/// A single receive buffer reused by every Cycle.
		/// </summary>
		private Bytes active;
		private System.DateTime lastActivity;
		public ClientSocketDevice(string _host, int _port)
		{
			hasShutDown = false;
			host = _host;
			port = _port;
			isLocal = (host.ToLower() == "localhost" || host == "127.0.0.1");
			isResolving = false;
			isServer = false;
			isOpen = false;
			reportOpen = false;
			connectionGone = null;
			ResetActivityTimer();
			active = new Bytes();
			active.Capacity =  1024;
			socket = new Socket(
				AddressFamily.InterNetwork,
				SocketType.Stream,
				ProtocolType.Tcp);
		}

		/// <summary>
		/// Wraps an accepted socket. It starts open and marked as server-side, so Cycle never tries
		/// to reconnect it. Because reportOpen stays false, no open notification is raised for it.
		/// </summary>
		public ClientSocketDevice(Socket fromServer)
		{
			hasShutDown = false;
			IPEndPoint endPoint = (IPEndPoint)fromServer.RemoteEndPoint;
			IPAddress ip = endPoint.Address;
			host = SocketInfo.GetHost(ip);
			port = endPoint.Port;
			isLocal = false;
			isServer = true;
			isOpen = true;
			reportOpen = false;
			connectionGone = null;
			ResetActivityTimer();
			active = new Bytes();
			active.Capacity =  1024;
			socket = fromServer;
		}

		public System.DateTime LastActivity
		{
			get
			{
				return lastActivity;
			}
		}

		static void BytesCleaner(Bytes bytes)
		{
			bytes.Empty();
		}

		public override void Close()
		{
			Shutdown();
			base.Close();
		}


		/// <summary>
		/// Ends both directions, ignoring a SocketException from an already dropped peer, then
		/// closes and clears the socket. The closed notification is raised only if the device had
		/// been open.
		/// </summary>
		private void Shutdown()
		{
			try
			{
				if (socket != null)
				{
					try
					{
						socket.Shutdown(SocketShutdown.Both);
					}
					catch (SocketException)
					{
					}
					socket.Close();
				}
				socket = null;
			}
			catch (ObjectDisposedException e)
			{
				System.Diagnostics.Debug.Assert(false, e.ToString());
			}
			catch (System.Exception e)
			{
				System.Diagnostics.Debug.Assert(false, e.ToString());
			}
			if (isOpen)
			{
				isOpen = false;
				OnIsOpenChanged();
			}
			hasShutDown = true;
		}

		public override bool IsOpen
		{
			get
			{
				return isOpen;
			}
		}

		public bool HasShutdown
		{
			get
			{
				return hasShutDown;
			}
		}

		public bool IsTheSameAs(string _host, int _port)
		{
			return (host == _host && port == _port);
		}

		/// <summary>
		/// Only a positive sent count counts as activity: it cancels a pending close, restarts the
		/// idle clock and raises SocketBytesSent. A SocketException shuts the device down instead
		/// of propagating.
		/// </summary>
		public override void SendBytes(Bytes bytes)
		{
			if ((!isOpen) || bytes == null)
				return;

			try
			{
				int len = socket.Send(
						bytes.GetData(),
						0,
						bytes.Length,
						SocketFlags.None);
				if (len > 0)
				{
					ClearConnectionGone();
					ResetActivityTimer();
					if (SocketBytesSent != null)
						SocketBytesSent(this, System.EventArgs.Empty);
				}
			}
			catch (SocketException e)
			{
				System.Diagnostics.Debug.Assert(false, e.ToString());
				System.Diagnostics.Debug.WriteLine(e);
				// Lets close the connection
				Shutdown();
				return;
			}
		}

		/// <summary>
		/// While closed, a client device tries Open on each call and returns without receiving; a
		/// server-accepted device just returns.
		/// </summary>
		public override void Cycle()
		{
			if (!isOpen)
			{
				if (!isServer == true)
				{
					try
					{
						Open();
					}
					catch (System.Exception e)
					{
						System.Diagnostics.Debug.Assert(false, e.ToString());
						System.Diagnostics.Debug.WriteLine(e);
						return;
					}
				}
				return;
			}

			if (reportOpen)
			{
				OnIsOpenChanged();
				reportOpen = false;
			}

			try
			{
				//Check for Received Data
				Bytes bytes = active;
				// The shared buffer is emptied every cycle, so handlers of ReceiveBytes and
				// IDBytes must copy any data they keep.
				bytes.Empty();
				if (Receive(bytes))
				{
					ReceiveBytes(bytes);
					ReceiveIDBytes(bytes);
				}
			}
			catch (SocketException e)
			{
					System.Diagnostics.Debug.Assert(false, e.ToString());
					System.Diagnostics.Debug.WriteLine(e);
				Close();
				return;
			}
		}

		/// <summary>
		/// A socket that is readable with zero bytes available means the peer closed its end. In
		/// that case a ConnectionGone close is scheduled for the next timer cycle, only if none is
		/// pending. Any other poll result cancels a pending close.
		/// </summary>
		public void CheckSocketConnection()
		{
			try
			{
				ResetActivityTimer();
				if (socket.Poll(1, SelectMode.SelectRead) && (socket.Available == 0))
				{
					if (connectionGone == null)
					{
						connectionGone = new System.EventHandler(ConnectionGone);
						System.Diagnostics.Debug.WriteLine("***** ConnectionGone Timer " + host + ":" + port.ToString());
						Timer.Current.FireNextCycle(connectionGone);
					}
				}
				else
				{
					ClearConnectionGone();
				}
			}
			catch (SocketException e)
			{
				System.Diagnostics.Debug.WriteLine("Socket Error " + host + ":" + port.ToString());
			}
			catch (System.Exception e)
			{
				System.Diagnostics.Debug.WriteLine("Exception " + e.Message);
			}
		}

		/// <summary>
		/// Appends data to bytes until Available reports zero or 26 passes have run, whichever
		/// comes first. Each pass grows the buffer by the available count and trims it if fewer
		/// bytes arrive. Example: 10 bytes held and 300 available gives length 310, and a 200-byte
		/// read trims it to 210. Returns true if any pass read data. A SocketException shuts the
		/// device down; other exceptions only end the loop.
		/// </summary>
		public bool Receive(Bytes bytes)
		{
			if (!isOpen)
				return false;
			socket.ReceiveTimeout = 1;
			const int MAXLOOPS = 25;
			int loopCount = 0;
			int len = 0;
			int loop = 0;
			bool received = false;
			bool stillHasData = true;
			while (stillHasData)
			{
				try
				{
					int available = socket.Available;
					if (available > 0)
					{
						int length = bytes.Length;
						bytes.SetLength(length + available);
						len = socket.Receive(
							bytes.Data,
							length,
							available,
							SocketFlags.None);
						if (len < available)
							bytes.SetLength(length + len);
						if (len > 0)
						{
							ResetActivityTimer();
							ClearConnectionGone();
							received = true;
						}
					}
					else
					{
						stillHasData = false;
					}
					if (++loopCount > MAXLOOPS)
						stillHasData = false;
				}
				catch (SocketException e)
				{
					System.Diagnostics.Debug.Write("Failing SocketExc 1-Cli: " + e.Message + ", " + host + ":" + port.ToString());
					len = 0;
					stillHasData = false;
					Shutdown();
				}
				catch (System.Exception e)
				{
					System.Diagnostics.Debug.Write("Failing Exc 1-Cli: ");
					System.Diagnostics.Debug.Write("Failing Exc 2-Cli: " + e.Message);
					len = 0;
					stillHasData = false;
				}
			}
			return received;
		} // Receive

		public int Ident
		{
			get
			{
				return ident;
			}
			set
			{
				ident = value;
			}
		}
		
		public string Host
		{
			get
			{
				return host;
			}
		}

		public int Port
		{
			get
			{
				return port;
			}
		}

		public bool IsOpening
		{
			get
			{
				return isOpening;
			}
		}

		public void ConnectionGone(object sender, System.EventArgs args)
		{
			Close();
			ClearConnectionGone();
		}

		public void ClearConnectionGone()
		{
			if (connectionGone != null)
			{
				Timer.Current.Remove(connectionGone);
				connectionGone = null;
			}
		}

		public event OnIDBytes IDBytes
		{
			add
			{
				idBytes += value;
			}
			remove
			{
				idBytes -= value;
			}
		}

		public virtual void ReceiveIDBytes(Bytes bytes)
		{
			if (idBytes != null)
				idBytes(ident, bytes);
		}

		/// <summary>
		/// While this runs, addr stays null, so Open keeps returning false. If it yields null, the
		/// next Open starts another resolution.
		/// </summary>
		private void ResolveIPAddress(object sender, System.EventArgs args)
		{
			isResolving = true;
			addr = SocketInfo.GetAddress(host);
			isResolving = false;
		}

		/// <summary>
		/// Each call advances one step. It starts resolution when there is no address and none is
		/// running, returns false until an address exists, then replaces an unconnected socket and
		/// queues the connect. True means a connect was started, not that the device is open.
		/// </summary>
		private bool Open()
		{
			if (isOpen)
				return true;
			if (isOpening)
				return false;

			if (addr == null && !isResolving)
			{
				// The flag is set before dispatch so the following Cycle calls do not queue a
				// second resolution.
				isResolving = true;
				if (isLocal)
				{
					ResolveIPAddress(this, System.EventArgs.Empty);
				}
				else
				{
					if (Device.AsyncActionThread != null)
						Device.AsyncActionThread.TheTimer.FireASAP(
							new System.EventHandler(ResolveIPAddress));
					else
					{
						System.EventHandler eh = new System.EventHandler(ResolveIPAddress);
						eh.BeginInvoke(this, System.EventArgs.Empty, null, null);
					}
				}
			}

			if (addr == null)
				return false;

			try
			{
				// A socket whose connect failed cannot connect again on every platform, so each
				// attempt gets a fresh one.
				if (socket != null && !socket.Connected)
				{
					socket.Close();
					socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
				}
				isOpening = true;
				if (Device.AsyncActionThread != null)
					Device.AsyncActionThread.TheTimer.FireASAP(
						new System.EventHandler(DoSynchronousConnection));
				else
				{
					IPEndPoint endPoint = new IPEndPoint(addr, port);
					System.AsyncCallback cb = new System.AsyncCallback(AcceptConnect);
					socket.BeginConnect(
						endPoint, cb, socket);
				}
				return true;
			}
			catch(System.Exception e)
			{
				System.Diagnostics.Debug.Assert(false, e.ToString());
				System.Diagnostics.Debug.WriteLine(e);
				isOpening = false;
				return false;
			}
		}

		/// <summary>
		/// A blocking connect run on the async timer thread. A failure is only logged; isOpening is
		/// then cleared so the next Cycle retries.
		/// </summary>
		private void DoSynchronousConnection(object sender, System.EventArgs args)
		{
			if (socket == null) return;
			try
			{
				IPEndPoint endPoint = new IPEndPoint(addr, port);
				socket.Connect(endPoint);
				bool wasOpen = isOpen;
				isOpen = true;
				if (!wasOpen)
				{
					reportOpen = true;
					ResetActivityTimer();
				}
			}
			catch (SocketException e)
			{
				System.Diagnostics.Debug.Assert(false, e.ToString());
				System.Diagnostics.Debug.WriteLine(e);
			}
			catch (System.Exception e)
			{
				System.Diagnostics.Debug.Assert(false, e.ToString());
				System.Diagnostics.Debug.WriteLine(e);
			}
			isOpening = false;
		}

		/// <summary>
		/// The BeginConnect callback. Like the synchronous path, it marks the device open and
		/// defers the notification to Cycle through reportOpen.
		/// </summary>
		private void AcceptConnect(System.IAsyncResult iar)
		{
			try
			{
				socket.EndConnect(iar);
				bool wasOpen = isOpen;
				isOpen = true;
				if (!wasOpen)
				{
					ResetActivityTimer();
					reportOpen = true;
				}
			}
			catch (SocketException e)
			{
				System.Diagnostics.Debug.Assert(false, e.ToString());
				System.Diagnostics.Debug.WriteLine(e);
			}
			catch(System.Exception e)
			{
				System.Diagnostics.Debug.Assert(false, e.ToString());
				System.Diagnostics.Debug.WriteLine(e);
			}
			isOpening = false;
		}

		private void ResetActivityTimer()
		{
			lastActivity = System.DateTime.Now;
		}

		//--------------------------------------------------------
		//
		public int Read(byte[] buffer, int offset, int size)
		{
			// Blocks until size bytes have been stored from offset, waiting up to receiveTimeout +
			// 1 microseconds in Select on each pass. Once receiveTimeout milliseconds (10) have
			// passed since the call began, it throws a TimedOut SocketException before the next
			// receive. IOPending, WouldBlock and no-buffer errors sleep 30 ms and retry; any other
			// error is rethrown.
			int ctimeout = System.Environment.TickCount;
			int dcount = 0;
			do
			{
            	List<Socket> socketReads = new List<Socket>(new Socket[] { socket });
				// Check to see if we are a ready to read.  The time (in 
				// microseconds) to wait for a response, which is the receive timeout
				// plus 1.
				Socket.Select(socketReads, null, null, (receiveTimeout + 1));

				if(System.Environment.TickCount > (ctimeout + receiveTimeout))
				{
					throw new SocketException((int) SocketError.TimedOut);
				}

				// We'll get some exceptions, so we need to filter out
				// the non-fatal ones.
				try
				{
					dcount += socket.Receive(buffer, offset + dcount, size - dcount, SocketFlags.None);
				}
				catch(SocketException e)
				{

					if( e.ErrorCode == (int)SocketError.IOPending ||
						e.ErrorCode == (int)SocketError.NoBufferSpaceAvailable || 
						e.ErrorCode == (int)SocketError.WouldBlock)
					{
						Thread.Sleep(30);
					}
					else
					{
						System.Diagnostics.Debug.Write("[Unexpected error in RawReceive: ");
						System.Diagnostics.Debug.WriteLine(e.ErrorCode);
						throw;
					}
				}
			}while (dcount < size);
			return dcount;
		}
		
	} // SocketDevice

}
