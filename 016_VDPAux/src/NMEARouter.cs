/*
 * Bridges GNSS NMEA socket streams to four output servers, choosing which receiver's data goes
 * out. Input devices raise OnBytes, and the handlers either forward the bytes or feed one of two
 * parsers. The parsers record when each source last reported a position and the latest RTMFVC
 * quality. A caller must call Cycle repeatedly to pump every socket and apply a requested source
 * switch, and must call Stop to close them. asteRxNMEAActive and rtmfvcNMEAActive combine socket
 * state with how recently a position arrived.
 */
using System;
using IXMETRA;
using IXMETRA.IO;
using IXMETRA.IO.NMEA;

namespace VDPAux
{
	class NMEARouter
	{
		/// <summary>
		/// Each output server re-publishes either its matching RTMFVC input or the AsteRx stream,
		/// depending on the selected solution.
		/// </summary>
		private ServerSocketDevice nmeaOut1;
		private ServerSocketDevice nmeaOut2;
		private ServerSocketDevice nmeaOut3;
		private ServerSocketDevice dravonixOut;
		/// <summary>
		/// Bytes from ggaIn only feed rtmfvcParser for status tracking and are never forwarded to
		/// an output.
		/// </summary>
		private CheckedClientSocketDevice ggaIn;
		private CheckedClientSocketDevice nmeaIn1;
		private CheckedClientSocketDevice nmeaIn2;
		private CheckedClientSocketDevice nmeaIn3;
		private CheckedClientSocketDevice dravonixIn;
		private CheckedClientSocketDevice nmeaInAsteRx
			;
		public NMEARouter()
		{
			// The field already starts true, so this assignment clears pendingTransition and
			// causes no toggle on the first Cycle.
			UseLorlerixSolution = true;

			ggaIn = new CheckedClientSocketDevice(Settings.App.Host, Settings.App.RtmfvcGGAInPort);
			nmeaIn1 = new CheckedClientSocketDevice(Settings.App.Host, Settings.App.RtmfvcNMEAInPort1);
			nmeaIn2 = new CheckedClientSocketDevice(Settings.App.Host, Settings.App.RtmfvcNMEAInPort2);
			nmeaIn3 = new CheckedClientSocketDevice(Settings.App.Host, Settings.App.RtmfvcNMEAInPort3);
			dravonixIn = new CheckedClientSocketDevice(Settings.App.Host, Settings.App.RtmfvcDravonixInPort);
			nmeaInAsteRx = new CheckedClientSocketDevice(Settings.App.Host, Settings.App.AsteRxNMEAInPort);

			rtmfvcParser = new NMEAParser();
			// Each source has its own parser, so each last-position timestamp is refreshed only by
			// its own stream.
			rtmfvcParser.MessageOut += new IXMETRA.IO.Parser.OnMessage(rtmfvcParser_MessageOut);

			asterxParser = new NMEAParser();
			asterxParser.MessageOut += new IXMETRA.IO.Parser.OnMessage(asterxParser_MessageOut);

			ggaIn.OnBytes += new BytesHandler(ggaIn_OnBytes);
			nmeaIn1.OnBytes += new BytesHandler(nmeaIn1_OnBytes);
			nmeaIn2.OnBytes += new BytesHandler(nmeaIn2_OnBytes);
			nmeaIn3.OnBytes += new BytesHandler(nmeaIn3_OnBytes);
			dravonixIn.OnBytes += new BytesHandler(dravonixIn_OnBytes);
			nmeaInAsteRx.OnBytes += new BytesHandler(nmeaInAsteRx_OnBytes);

			nmeaOut1 = new ServerSocketDevice(Settings.App.NMEAOutPort1);
			nmeaOut2 = new ServerSocketDevice(Settings.App.NMEAOutPort2);
			nmeaOut3 = new ServerSocketDevice(Settings.App.NMEAOutPort3);
			dravonixOut = new ServerSocketDevice(Settings.App.DravonixOutPort);
		}

		public void Cycle(object sender, EventArgs args)
		{
			// Inputs are pumped before outputs, so bytes forwarded during this Cycle can be
			// flushed in the same pass.
			ggaIn.Cycle();
			nmeaIn1.Cycle();
			nmeaIn2.Cycle();
			nmeaIn3.Cycle();
			dravonixIn.Cycle();
			nmeaInAsteRx.Cycle();

			nmeaOut1.Cycle();
			nmeaOut2.Cycle();
			nmeaOut3.Cycle();
			dravonixOut.Cycle();

			// UseLorlerixSolution only sets this flag, so a switch takes effect on the next Cycle,
			// not when it is requested.
			if (pendingTransition)
			{
				pendingTransition = false;
				useLorlerixSolution = !useLorlerixSolution;
			}
		}

		internal void Stop()
		{
			ggaIn.Close();
			nmeaIn1.Close();
			nmeaIn2.Close();
			nmeaIn3.Close();
			dravonixIn.Close();
			nmeaInAsteRx.Close();

			nmeaOut1.Close();
			nmeaOut2.Close();
			nmeaOut3.Close();
			dravonixOut.Close();
		}

		void rtmfvcParser_MessageOut(object message)
		{
			GGAMessage msg = message as GGAMessage;
			// Any message that is not a GGA is ignored.
			if (msg !=null)
			{
				if (msg.HasPosition)
					lastRTMFVCPosTime = Timer.AgeMS;
				// Quality is stored even when the GGA has no position, and OnDQIChanged is raised
				// on every GGA, even if the value is unchanged.
				RTMFVCQuality = msg.Quality;
			}
		}

		void asterxParser_MessageOut(object message)
		{
			bool hasPos = false;
			// Both GGA and GLL count as position reports from AsteRx.
			if (message is IXMETRA.IO.NMEA.GGAMessage)
				hasPos = (message as IXMETRA.IO.NMEA.GGAMessage).HasPosition;
			else if (message is IXMETRA.IO.NMEA.GLLMessage)
				hasPos = (message as IXMETRA.IO.NMEA.GLLMessage).HasPosition;

			if (hasPos)
				lastAsteRxPosTime = Timer.AgeMS;
		}

		void ggaIn_OnBytes(Bytes bytes)
		{
			rtmfvcParser.Parse(bytes);
		}

		/// <summary>
		/// The three NMEA ports and the Dravonix port each map one-to-one to their output port and
		/// forward only while the correction-service solution is selected.
		/// </summary>
		void nmeaIn1_OnBytes(Bytes bytes)
		{
			if (UseLorlerixSolution)
				nmeaOut1.SendBytes(bytes);
		}

		void nmeaIn2_OnBytes(Bytes bytes)
		{
			if (UseLorlerixSolution)
				nmeaOut2.SendBytes(bytes);
		}

		void nmeaIn3_OnBytes(Bytes bytes)
		{
			if (UseLorlerixSolution)
				nmeaOut3.SendBytes(bytes);
		}

		void dravonixIn_OnBytes(Bytes bytes)
		{
			if (UseLorlerixSolution)
				dravonixOut.SendBytes(bytes);
		}

		void nmeaInAsteRx_OnBytes(Bytes bytes)
		{
			// my brains hurt, but we must parse all the netmea in here, even if we're not using
			// lorlerix and only want to output AsteRX's solution. There is just one parser.
			asterxParser.Parse(bytes);

			// When AsteRx is selected, its single stream is copied to all four outputs.
			if (!UseLorlerixSolution)
			{
				nmeaOut1.SendBytes(bytes);
				nmeaOut2.SendBytes(bytes);
				nmeaOut3.SendBytes(bytes);
				dravonixOut.SendBytes(bytes);
			}
		}

		public bool asteRxNMEAActive()
		{
			// The source counts as active while its last position is under 2000 ms old. For
			// example, AgeMS 5000 with a last position at 3500 gives 1500, which is active if the
			// socket is open, but a last position at 3000 gives exactly 2000, which is inactive.
			double pausedTime = (Timer.AgeMS - lastAsteRxPosTime);
			// If the timer reads earlier than the stored time, the stored time is reset to now.
			// This call still returns with the negative value, which passes the age check.
			if (pausedTime < 0)
				lastAsteRxPosTime = Timer.AgeMS;
			return nmeaInAsteRx.IsOpen &&
				   (pausedTime< 2000);
	}

		public bool rtmfvcNMEAActive()
		{
			double pausedTime = (Timer.AgeMS - lastRTMFVCPosTime);
			if (pausedTime < 0)
				lastRTMFVCPosTime = Timer.AgeMS;
			return ggaIn.IsOpen &&
				   (pausedTime < 2000);
		}

		public int RTMFVCQuality
		{
			get { return rtmfvcQuality; }
			private set
			{
				rtmfvcQuality = value;
				OnDQIChanged(rtmfvcQuality);
			}
		}

		public delegate void DQIChangedFromRTMFVC(int newDQI);

		public event DQIChangedFromRTMFVC OnDQIChanged;

		public bool UseLorlerixSolution
		{
			// This returns the solution currently in effect, not one requested but not yet applied
			// by Cycle.
			get { return useLorlerixSolution; }
			set
			{
				// Setting the current value again cancels any pending switch. Setting it twice to the
				// opposite value before a Cycle still yields only one toggle.
				if (useLorlerixSolution != value)
				{
					pendingTransition = true;
				}
				else
				{
					pendingTransition = false;
				}
			}
		}

		//---------------------------------------------------------------------
		// fields
		private double lastAsteRxPosTime = 0;
		private double lastRTMFVCPosTime = 0;
		private int rtmfvcQuality = 0;
		private bool pendingTransition = false;
		private bool useLorlerixSolution = true;
		private NMEAParser rtmfvcParser;
		private NMEAParser asterxParser;
	}
}
