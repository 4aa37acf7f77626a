/*
 * Rewires the TTP's serial-to-TCP mappings for QC mode. Activation first unmaps ports from COM1 up
 * to but not including COM9 when they point at the algorithms device or at any data port other
 * than "Head.", then maps COM9 through COM14 to consecutive TCP ports from 11009, and finally
 * polls until each mapping reads back. Deactivation unmaps COM9 through COM14 and polls for zero.
 * Each mapping change is followed by a Cycle call.
 */
using Lorlerix.LD6.Infrastructure;
using Lorlerix.API.Logging;
using Lorlerix.Device.TTP;

namespace Lorlerix.LD6.StateMachine.QCMode
{
	class QCSerialMapping
	{
		const int BaseTcpPort = 11009;

		public void ActivateQCPorts()
		{
			System.Diagnostics.Trace.WriteLine("Activating QC Ports");
			clearSolutionsPorts();
			addQCPorts();
			checkPorts(false);
		}

		public void DeactivateQCPorts()
		{
			System.Diagnostics.Trace.WriteLine("Deactivating QC Ports");
			removeQCPorts();
			checkPorts(true);
		}

		private void clearSolutionsPorts()
		{
			for (COMPorts port = COMPorts.COM1; port < COMPorts.COM9; ++port)
			{
				bool clearPort = false;

				int commsTcpPort = TTP.GetTCPPortForComPort(port);
				DevicePortMapping devicePortMapping = DevicePortMapping.GetPortMapping(commsTcpPort);
				if (devicePortMapping != null && devicePortMapping.DeviceType == DeviceType.Algorithms)
				{
					Log(string.Format("Clearing device port {0} ({1})", devicePortMapping.DeviceType, commsTcpPort));
					clearPort = true;
				}
				else
				{
					DataPortMapping dataPortMapping = DataPortMapping.GetPortMapping(commsTcpPort);
					if (dataPortMapping != null && dataPortMapping.Data != "Head.")
					{
						Log(string.Format("Clearing data port {0} ({1})", dataPortMapping.Data, commsTcpPort));
						clearPort = true;
					}
				}

				if (clearPort)
				{
					// Setting a mapping with no TCP port is the unmapping form used by both
					// removal paths; checkPorts expects such a port to read back as 0.
					TTP.Instance.SetSerialMapping(port);
					TTP.Instance.Cycle();
				}
			}
		}

		private void removeQCPorts()
		{
			for (COMPorts port = COMPorts.COM9; port <= COMPorts.COM14; ++port)
			{
				Log("Clearing COM port " + port);
				TTP.Instance.SetSerialMapping(port);
				TTP.Instance.Cycle();
			}
		}

		private void addQCPorts()
		{
			for (COMPorts port = COMPorts.COM9; port <= COMPorts.COM14; ++port)
			{
				// Worked example: COM9 maps to 11009, COM12 to 11012 and COM14 to 11014.
				Log(string.Format("Setting COM port {0} to: {1}", port, BaseTcpPort + (port - COMPorts.COM9)));
				TTP.Instance.SetSerialMapping(port, BaseTcpPort + (port - COMPorts.COM9));
				TTP.Instance.Cycle();
			}
		}

		private void checkPorts(bool cleared)
		{
			TTP.Instance.GetSerialMapping();

			for (COMPorts port = COMPorts.COM9; port <= COMPorts.COM14; ++port)
			{
				int portOffset = port - COMPorts.COM9;
				int expected = cleared ? 0 : BaseTcpPort + portOffset;

				Log(string.Format("Checking for {0} == {1}", port, expected));
				bool success = false;
				// Up to 20 tries with a 500 ms sleep after each miss gives about 10 seconds per
				// port; a port that never matches is only logged, not treated as an error.
				for (int trys = 0; trys < 20; ++trys)
				{
					TTP.Instance.Cycle();
					if (TTP.GetTCPPortForComPort(port) == expected)
					{
						Log(string.Format("Checked ok: {0} == {1}", port, expected));
						success = true;
						break;
					}
					System.Threading.Thread.Sleep(500);
				}

				if (!success)
					Log(string.Format("COM port {0} not updated to TCP port {1}", port, expected));
			}
		}

		/// <summary>
		/// Writes each message both to trace output and as a debug event in the shared event log.
		/// </summary>
		void Log(string message)
		{
			System.Diagnostics.Trace.WriteLine(message);
			EventReport report = new EventReport(message, Lorlerix.API.Logging.EventType.Debug, "QCSerialMapping");
			EventLogger.TheEventLog.Add(report);
		}
	}
}
