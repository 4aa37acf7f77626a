using System;
using System.Net.Sockets;
using System.Net;



using IXMETRA;

namespace IXMETRA.IO
{
	/// <summary>
	/// A device that sends and receives UDP datagrams.
	/// It listens on the given port and sends to the given host and port.
	/// </summary>
	public class DatagramSocketDevice:Device
	{
		string host;
		int port;

		Socket socket;
		bool isOpen;
		IPAddress address;

		public DatagramSocketDevice(string _host,int _port)
		{
			host=_host;
			port=_port;
			isOpen=false;
		}

		public override void Close()
		{
			CloseSocket();
			base.Close();
		}

		private void CloseSocket()
		{
			if(socket!=null)
			{
				try
				{
					// Shutdown can throw on an unconnected UDP socket; this is ignored so the
					// socket is still closed.
					socket.Shutdown(SocketShutdown.Both);
				}
				catch (SocketException)
				{
				}
				socket.Close();
				socket=null;
			}
			// IsOpenChanged fires only on a real open-to-closed transition.
			if(isOpen)
			{
				isOpen=false;
				OnIsOpenChanged();
			}
		}

		public override bool IsOpen
		{
			get
			{
				return isOpen;
			}
		}

		public bool IsTheSameAs(string _host,int _port)
		{
			return host==_host && port==_port;
		}

		///<summary>
		///Base class guarentees non null parameter
		///</summary>
		public override void SendBytes(Bytes bytes)
		{
			if(disposed)
			{
				throw new ObjectDisposedException(this.GetType().ToString());
			}

			// Sends are dropped silently while closed.
			if(!isOpen||bytes==null)
			{
				return;
			}

			try
			{
				// The address resolved at open is used for every send.
				IPEndPoint point = new IPEndPoint(address, port);                   
				socket.SendTo(bytes.GetData(), point);
			}
			catch (SocketException oops)
			{
				// Any socket error closes the device; the next Cycle reopens it.
				CloseSocket();
			}

		}

		/// <summary>
		/// Opens the socket if it is not open, otherwise receives any pending data.
		/// </summary>
		public override void Cycle()
		{
			// A call either opens the socket or receives data, never both.
			if(!isOpen)
			{
				Open();
				return;
			}

			try
			{
				Bytes bytes=new Bytes();
				if(Receive(bytes))
				{
					ReceiveBytes(bytes);
				}
			}
			catch (SocketException oops)
			{
				CloseSocket();
			}
		}

		public bool Receive(Bytes bytes)
		{
			if(!isOpen)
			{
				return false;
			}
			// A 1 ms timeout keeps a read from blocking the cycle.
			socket.ReceiveTimeout = 1;
			// The counter grows on every pass, so one call reads at most 26 times.
			int maxEmptyCount=25;
			int bytesRead=0;
			int emptyCount=0;
			bool first=false;
			bool mustRead=true;

			while(mustRead)
			{
				try
				{
					int bytesAvailable=socket.Available;

					if(bytesAvailable>0)
					{
						Byte[] messageReceived = new byte[bytesAvailable];                             
						bytesRead=socket.Receive(messageReceived,messageReceived.Length,SocketFlags.None);
						if(bytesRead>0)
						{
							bytes.Add(messageReceived);
							first=true;
						}
					}
					else
					{
						mustRead=false;
					}
					if(++emptyCount>maxEmptyCount)
					{
						mustRead=false;
					}
				}
				catch (SocketException fail)
				{
					bytesRead=0;
					if(++emptyCount>maxEmptyCount)
					{
						mustRead=false;
					}
				}
			}
			// True if any data was appended.
			return first;
		}

		bool Open()
		{
			if(disposed)
			{
				throw new ObjectDisposedException(this.GetType().ToString());
			}

			if(isOpen)return true;

			try
			{
				return ConfigureUDPSocket();
			}
			catch (SocketException fail)
			{
				return false;
			}
		}

		bool ConfigureUDPSocket()
		{
			if(disposed)
			{
				throw new ObjectDisposedException(this.GetType().ToString());
			}
			if(isOpen)return true;
			// IP address to host can be dotted decimal or dns name
			try
			{
				address=SocketInfo.GetAddress(host);
				// If the host cannot be resolved, the device stays closed and Cycle tries again.
				if(address==null)
				{
					return false;
				}
				socket=new Socket(AddressFamily.InterNetwork,SocketType.Dgram,ProtocolType.Udp);
				// The same port is both bound locally on all interfaces and used as the send
				// destination.
				IPEndPoint localEP = new IPEndPoint(IPAddress.Any, port);              
				socket.Bind(localEP);  

				// Open is set only after Bind succeeds.
				isOpen=true;
				OnIsOpenChanged();
			}
			catch (SocketException fail)
			{
				// this really should do nothing as all socket classes are contructed
				// to never throw exceptions if shutdown or closed when not open
			}
			return isOpen;
		}

	}
}
