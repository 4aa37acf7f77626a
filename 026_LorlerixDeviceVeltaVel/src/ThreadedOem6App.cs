/*
 * Runs an Oem6App on the device thread owned by the base controller and offers the same interface
 * to callers on another thread. Request methods are queued onto the device thread with
 * DeviceThread.Call, while the mask and precision setters call the app on the caller's thread.
 * Blocks emitted by the app are cloned and raised again through BlockOut on the local thread.
 */
using System;
using IXMETRA;
using IXMETRA.Coord;
using IXMETRA.GNSS;
using IXMETRA.IO;
using Lorlerix.API;
using Lorlerix.API.Device;
using Lorlerix.API.GNSSDevice;

namespace Lorlerix.Device.VeltaVel
{
	/// <summary>
	/// ThreadedOem6App - multi threaded wrapper for Oem6App
	/// </summary>
	public class ThreadedOem6App : ThreadedGNSSDeviceController, IOem6App
	{
		private Oem6App app;

		public ThreadedOem6App(IXMETRA.Timer localThread, Settings settings)
			: base("Oem6")
		{
			// Passing DeviceThread as the app's timer makes its Cycle and socket work run on the
			// device thread.
			app = new Oem6App(DeviceThread, settings);
			app.BlockOut += HandleBlock;

			//Init ...
			Init(this.app, localThread, settings.HostName, settings.HostPort);
			this.app.Oem6Device.TrackSVStreamControl = settings.SVTrackingStream;
			this.app.Oem6Device.ExtEventStreamControl = settings.ExtEventStream;
			if (settings.CommissionAtStartup)
			{
				this.app.Control.ObsControl.InitForQC();
			}

		}

		public void RequestAlmanac()
		{
			DeviceThread.Call(app.RequestAlmanac);
		}

		public void RequestEphemeris()
		{
			DeviceThread.Call(app.RequestEphemeris);
		}

		public void RequestVersion()
		{
			DeviceThread.Call(app.RequestVersion);
		}

		public event ParserBlockHandler BlockOut;

		private void HandleBlock(ParserBlock block)
		{
			// Cloning gives the local thread its own copy of the block.
			LocalThread.Call<ParserBlock>(SendBlock, block.Clone());
		}

		private void SendBlock(ParserBlock block)
		{
			var handler = BlockOut;
			if (handler != null) handler(block);
		}


		public void SetSNRMask(Double snrMask)
		{
			app.SetSNRMask(snrMask);
		}

		public void SetPrecision(int precision)
		{
			app.SetPrecision(precision);
		}

		public void SetPvtElevMask(Degree elevMask)
		{
			app.SetPvtElevMask(elevMask);
		}
		public void SetTrackingElevMask(Degree elevMask)
		{
			app.SetTrackingElevMask(elevMask);
		}
		public void SetPSRElevMask(Degree psrElevMask)
		{
			app.SetPSRElevMask(psrElevMask);
		}
		public void SetPPPElevMask(Degree pppElevMask)
		{
			app.SetPPPElevMask(pppElevMask);
		}

		public IDeviceDirect DeviceDirect
		{
			// Comes from the base controller's Control rather than from the app.
			get { return Control.Device; }
		}
		public Oem6Device Oem6Device
		{
			get { return app.Oem6Device; }
		}
	}
}
