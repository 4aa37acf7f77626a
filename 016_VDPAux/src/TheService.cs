/*
 * A Windows service that reads packets from a client socket and passes solution positions on to a
 * position output. Its setup is deferred to the first cycle of its timer thread, where the socket
 * device, packet parser, SPManager and OutputSelector are created and their events are wired.
 * Socket bytes go to the parser, and each parsed packet is dispatched by its MID. Solution packets
 * are decoded into a SuperPosition and passed to SPManager, which raises telegrams to the
 * selector.
 */
using System;
using System.ServiceProcess;

using IXMETRA;
using IXMETRA.IO;

namespace VDPAux
{
	/// <summary>
	/// Main service process
	/// </summary>
	public class TheService : ServiceBase
	{
		/// <summary>
		/// The service name
		/// </summary>
		public static String TheServiceName = "Lorlerix VDPAux Service";

		/// <summary>
		/// Service description
		/// </summary>
		public static String TheServiceDesc = "Manages Lorlerix VDPAux Service";

		TimerThread thread;
		CheckedClientSocketDevice device;
		DMPacketParser parser;
		SPManager spManager; 
		OutputSelector selector;
	
		/// <summary>
		/// Default constructor
		/// </summary>
		public TheService() : base()
		{
			ServiceName = TheServiceName;
			CanStop = true;
		}

		/// <summary>
		/// Start called by SCM
		/// </summary>
		/// <param name="args"></param>
		protected override void OnStart(string[] args)
		{
			// OnInit is queued for this timer's next cycle rather than run here, so device, parser
			// and selector stay null until that cycle fires.
			thread = new TimerThread("ServiceTimer",202,100.0);
			thread.TheTimer.FireNextCycle(new EventHandler(OnInit));
			thread.Start();
			Device.AsyncActionThread = new TimerThread("Comms thread",203,100.0);
			Device.AsyncActionThread.Start();
		}

		/// <summary>
		/// Stop call by SCM
		/// </summary>
		protected override void OnStop()
		{
			// Both timer threads are stopped and joined before the device is closed and the
			// selector stopped, so no cycle can touch them while they are being torn down.
			thread.Stop();
			Device.AsyncActionThread.Stop();
			thread.Join();
			Device.AsyncActionThread.Join();
			thread = null;
			Device.AsyncActionThread = null;
			device.Close();
			parser = null;
			spManager = null;
			selector.Stop();
		}

		void OnInit(Object sender,EventArgs args)
		{
			device = new CheckedClientSocketDevice(Settings.App.Host,Settings.App.InPort);
			device.OnBytes += new BytesHandler(OnAuxBytes);

			parser = new DMPacketParser();
			parser.OnPacket += new DMPacketHandler(OnPacket);

			spManager = new SPManager();
			selector = new OutputSelector();
			selector.OverrideSelection = false;
			// SPManager telegrams reach the selector, which sends them on only while
			// LorlerixOutputActive is true.
			spManager.OnPositionTelegram += new SPManager.PositionTelegram(selector.ReceiveRTMFVCPositionTelegram);

			Timer.Current.AddCycle(new EventHandler(Cycle));
		}

		/// <summary>
		/// Cycle call from timer
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		public void Cycle(Object sender, EventArgs args)
		{
			device.Cycle();
			selector.Cycle(sender,args);
		}

		void OnAuxBytes(Bytes bytes)
		{
			try
			{
				// Parse keeps unfinished bytes in its cache between calls and raises OnPacket
				// synchronously, so exceptions thrown in OnPacket are also caught here and
				// dropped.
				parser.Parse(bytes);
			}
			catch ( Exception e )
			{
				Exception inner = e.InnerException;
			}
		}

		void OnPacket(DMPacket packet)
		{
			switch ( (DMMID)packet.MID )
			{
				case DMMID.Solution :
					// Create returns null for a body that fails to decode, and that packet is then
					// skipped.
					SuperPosition solution = SuperPosition.Create(packet);
					if ( solution!=null )
					{
						string dump = String.Format("Solution {1} of {0}",solution.NmrSolution,solution.SolutionIndex);
						spManager.Update(solution);
						dump = String.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}",solution.FixMode,solution.SuperMode,solution.NmrGlonass,solution.NmrSV,solution.Fix.Position.T,solution.Fix.VelyECEF.T,solution.Fix.Ellipse.SemiMajor);
					}
					break;
				case DMMID.Almanac :
					AuxAlmanac almanac = AuxAlmanac.Create(packet);
					if ( almanac!=null )
					{
						string dump = String.Empty;
						switch ( almanac.GNSS )
						{
							case 0 :
								dump = String.Format("GPS      PRN:{1:00} Week:{3} TOA:{2}",almanac.GNSS,almanac.PRN,almanac.TOA,almanac.WNA);
								break;
							case 1 :
								dump = String.Format("Glonass Slot:{1:00} Week:{3} TOA:{2}",almanac.GNSS,almanac.PRN,almanac.TOA,almanac.WNA);
								break;
						}
					}
					break;
				default : break;
			}
		}

	}
}
