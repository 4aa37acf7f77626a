using System;
using IXMETRA;
using IXMETRA.IO;

namespace VDPAux
{
	/// <summary>
	/// Control the selection of the VDA or AsteRx output
	/// </summary>
	public class OutputSelector
	{
		ServerSocketDevice positionOutDevice;
		NMEARouter nmeaRouter;
		AsteRxPositionReceiver asterxReceiver;

		/// <summary>
		/// If true, the automatic output selection is suspended.
		/// </summary>
		public bool OverrideSelection { get; set; }

		/// <summary>
		/// Starts on the primary source until the first selection runs.
		/// </summary>
		bool lorlerixOutputActive = true;
		/// <summary>
		/// If true, we are outputting the VDA pos, else we're using the AsteRx.
		/// </summary>
		public bool LorlerixOutputActive 
		{
			get { return lorlerixOutputActive; }
			set 
			{ 
				lorlerixOutputActive = value;
				// The router is kept in step with the selection so its output matches the
				// forwarded telegrams.
				nmeaRouter.UseLorlerixSolution = value;
			}
		}
		/// <summary>
		/// Default constructor
		/// </summary>
		public OutputSelector()
		{
			nmeaRouter = new NMEARouter();
			nmeaRouter.OnDQIChanged += new NMEARouter.DQIChangedFromRTMFVC(nmeaRouter_OnDQIChanged);
			asterxReceiver = new AsteRxPositionReceiver();
			asterxReceiver.OnSBASSolutionChange += new AsteRxPositionReceiver.SBASSolutionChange(asterxReceiver_OnSBASSolutionChange);
			asterxReceiver.OnPositionTelegramRx += new AsteRxPositionReceiver.PositionTelegramRx(ReceiveAsteRxPositionTelegram);
			positionOutDevice = new ServerSocketDevice(Settings.App.OutPort);
		}

		private void nmeaRouter_OnDQIChanged(int newDQI)
		{
			updateOutputSelection();
		}

		private void asterxReceiver_OnSBASSolutionChange(bool sbasActive)
		{
			updateOutputSelection();
		}

		/// <summary>
		/// Performs heart beat processes of the TCP connections
		/// </summary>
		/// <param name="sender">object sending the call</param>
		/// <param name="args">any arguments passed with the call</param>
		public void Cycle(Object sender,EventArgs args)
		{
			// Selection is re-evaluated each cycle as well as on quality or SBAS change events, so
			// a stale source is dropped even without an event.
			updateOutputSelection();
			nmeaRouter.Cycle(sender, args);
			asterxReceiver.Cycle(sender, args);
			positionOutDevice.Cycle();
		}

		void updateOutputSelection()
		{
			if ( !OverrideSelection )
			{
				// && binds tighter than ||: primary is used when its quality is at least 2 and its
				// NMEA is active, or whenever the secondary lacks either an SBAS solution or
				// active NMEA.
				if ( nmeaRouter.RTMFVCQuality >=2 && nmeaRouter.rtmfvcNMEAActive() || !(asterxReceiver.SBASSolutionAvailable && nmeaRouter.asteRxNMEAActive()) ) 
				{
					// use RTMFVC if its NMEA is of good quality, or if no AsteRx SBAS output is available
					LorlerixOutputActive = true;
				}
				else
				{
					LorlerixOutputActive = false;
				}
			}
		}

		/// <summary>
		/// Stop all active devices in a controlled manor.
		/// </summary>
		public void Stop()
		{
			nmeaRouter.Stop();
			// Nulling here means any later Cycle or selection on this instance throws; Stop must
			// be the last call.
			nmeaRouter = null;
			asterxReceiver.Stop();
			asterxReceiver = null;
		}

		/// <summary>
		/// Handles position telegram receipt from RTMFVC source
		/// 
		/// </summary>
		/// <param name="telegram">position telegram</param>
		public void ReceiveRTMFVCPositionTelegram(Telegram telegram)
		{
			// Each source's telegrams pass only while it is selected, so exactly one source
			// reaches clients at a time.
			if ( LorlerixOutputActive )
			{
				sendTelegram(telegram);
			}
		}

		/// <summary>
		/// Handles receipt of a position telegram from the AsteRx device.
		/// 
		/// </summary>
		/// <param name="telegram">position telegram</param>
		public void ReceiveAsteRxPositionTelegram(Telegram telegram)
		{
			if (!LorlerixOutputActive)
			{
				sendTelegram(telegram);
			}
		}

		private void sendTelegram(Telegram telegram)
		{
			Bytes bytes = telegram.Encode();
			positionOutDevice.SendBytes(bytes);
		}
	}
}
