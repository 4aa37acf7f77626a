/*
 * Drives a receiver reached over a client socket. The constructor wraps the socket in a
 * TelegramDevice, registers the socket cycle and then the base cycle on the shared timer, and
 * relays parser blocks from the control's ParserOutput out through BlockOut.
 */
using System;
using System.Threading;

using IXMETRA.IO;
using IXMETRA.GNSS;

using Lorlerix;
using Lorlerix.API.GNSSDevice;
using Lorlerix.API.Device;

namespace Lorlerix.Device.VeltaVel
{
	public class RemoteOem6App : GNSSDeviceProxy, IOem6App, IGNSSDeviceController, IGNSSDevice
	{
		#region Private data

		private CheckedClientSocketDevice clientSocket;

		#endregion

        #region Constructors

		public RemoteOem6App(IXMETRA.Timer _timer, string host, int port)
		{
			clientSocket = new CheckedClientSocketDevice(host, port);

			TelegramDevice = new TelegramDevice();
			TelegramDevice.Device = clientSocket;

			// Registered before base.Cycle, so socket polling comes first in the timer's cycle
			// list.
			_timer.AddCycle(new EventHandler(CycleSocket));
			_timer.AddCycle(new EventHandler(base.Cycle));

			((IControlViewer)Control).ParserOutput += new ParserBlockHandler(HandleControlParserOutput);
		}

		private void CycleSocket(object sender, EventArgs args)
		{
			clientSocket.Cycle();
		}

		#endregion

        #region Public accessors and mutators

		public void RequestAlmanac()
		{
			Control.ObsControl.RequestAlmanac();
		}

		/// <summary>
		/// Requests GPS and GLONASS ephemeris, passing null satellite identifiers.
		/// </summary>
		public void RequestEphemeris()
		{
			Control.ObsControl.RequestGPSEphemeris(PRN.Null);
			Control.ObsControl.RequestGlonassEphemeris(Slot.Null);
		}

		public void RequestVersion()
		{
		}

		#endregion

		#region Events

		public event ParserBlockHandler BlockOut;

		/// <summary>
		/// Passes the block on; it is dropped when BlockOut has no subscribers.
		/// </summary>
		private void HandleControlParserOutput(ParserBlock block)
		{
			if (BlockOut!=null) BlockOut(block);
		}

		#endregion

		/// <summary>
		/// The explicit interface member and the private property both return Control.Device.
		/// </summary>
		Lorlerix.API.Device.IDeviceDirect IOem6App.DeviceDirect
		{
			get { return Control.Device; }
		}

		private Lorlerix.API.Device.IDeviceDirect DeviceDirect
		{
			get { return Control.Device; }
		}
	}
}
