/*
 * Brings the router's serial port mappings in line with the configured ones, one COM port at a
 * time. It first asks the router for its current mappings. After a reply, it walks ports from COM1
 * to COM14 (fewer in QC mode) and sends a set or clear command only where the wanted TCP port
 * differs from the one in the configuration database. Router replies go to whichever handler
 * infoHandler holds, and a port not confirmed before the timeout is stored as wanted and skipped.
 */
using System;

using IXMETRA;

using Lorlerix.API;
using Lorlerix.API.Logging;
using Lorlerix.Device.TTP;
using Lorlerix.LD6.Infrastructure;
using static Lorlerix.LD6.Infrastructure.DataSetConfiguration;

namespace Lorlerix.LD6.StateMachine.TTPState
{
    public class SerialMappingState : LD6State
    {
        private delegate void ResponseHandler(Prompt prompt);

        private const COMPorts lastCOMPort = COMPorts.COM14;
        /// <summary>
        /// Switched from ProcessQuery to ProcessUpdate once the first mapping reply arrives, so
        /// OnTTPEvent serves both phases.
        /// </summary>
        private ResponseHandler infoHandler;

        /// <summary>
        /// Configured row for the port at currentMappingIndex; ProcessUpdate and TimedOut compare
        /// against it.
        /// </summary>
        private SerialMappingRow target;
        private int currentMappingIndex;
        /// <summary>
        /// True until a command has been sent for the current port, so the 40-second timeout starts
        /// only once per port; MoveNext sets it again.
        /// </summary>
        private bool firstTime = true;

        private static SerialMappingState instance = new SerialMappingState();

        SerialMappingState()
            : base(
                name: "Serial Mappings")
        {
            thresholds = null;
        }

        public static SerialMappingState Instance
        {
            get
            {
                return instance;
            }
        }


        //***********************************************************

        protected override void OnExecute(API.Tools.StateMachine.Machine stateMachine)
        {
            infoHandler = this.ProcessQuery;
            ld6.UpdateStatus(Name + ": querying current");
            ld6.TTP.GetSerialMapping();
        }
        public override void OnTTPEvent(ITTPInfo info)
        {
            Prompt p = info as Prompt;
            if (p != null)
            {
                infoHandler(p);
            }
        }
        protected override void TimedOut(object sender, EventArgs args)
        {
            // Reached when the router has not confirmed the current port in time: the target TCP
            // port is written into the configuration database for this port, the port is skipped,
            // and the walk resumes.
            string message = "Failed to restore mapping from COM" + this.currentMappingIndex.ToString() + " to " + target.TCPPort.ToString();
            ld6.ReportDetail(message);
            ld6.Log(this, message, EventType.Warning);
            ConfigurationDB.TheConfigurationDB.setSerialMapping((COMPorts)currentMappingIndex, target.TCPPort);
            this.MoveNext();
            this.ProcessMapping();
        }


        //
        // Private Members
        //
        private void ProcessQuery(Prompt prompt)
        {
            // Replies with no info or without a SerialMapping are ignored, leaving ProcessQuery as
            // the handler until a usable reply arrives.
            if (prompt.LastInfo.Count == 0)
                return;

            SerialMapping mapping = prompt.LastInfo[0] as SerialMapping;
            if (mapping == null)
                return;

            currentMappingIndex = (int)COMPorts.COM1; // start at 1 (avoid COM0)
            infoHandler = this.ProcessUpdate;
            Timer.UI.FireNextCycle(IXMETRA.Action.CreateHandler(ProcessMapping));
        }
        private void ProcessUpdate(Prompt prompt)
        {
            // A reply without a SerialMapping simply reruns ProcessMapping for the same port,
            // which compares again and may resend the command.
            SerialMapping currentMapping = prompt.LastInfo.Count > 0 ? prompt.LastInfo[0] as SerialMapping:null;
            if(currentMapping == null) {
                Timer.UI.FireNextCycle(IXMETRA.Action.CreateHandler(ProcessMapping));
                return;
            }

            try
            {
                // The reply's port name is parsed case-insensitively; a name that is not a
                // COMPorts member throws, is logged, and the finally block still schedules the
                // next pass.
                COMPorts port = (COMPorts)Enum.Parse(typeof(COMPorts), currentMapping.ComPort, true);
                if (port == (COMPorts)currentMappingIndex)
                {
                    // The walk advances only when both the port and the TCP port match the target;
                    // otherwise the next pass handles the same index again.
                    if (currentMapping.TCPPort == this.target.TCPPort)
                    {
                        MoveNext();
                    }
                }
            }
            catch (Exception ex)
            {
                this.ld6.Log(this, "Caught exception: " + currentMapping.ComPort + " - " + ex.Message, API.Logging.EventType.Error);
            }
            finally
            {
                Timer.UI.FireNextCycle(IXMETRA.Action.CreateHandler(ProcessMapping));
            }
        }
        private void ProcessMapping()
        {
            bool thatsAll = false;
            SerialMappingDataTable current = ConfigurationDB.TheConfigurationDB.getSerialMapping();

            // We are going to compare the mapping we have now with the one we want it to be.
            // if they are the same then we will just move to the next COM port. This saves a long mapping phase.
            SerialMappingDataTable target_configuration = ld6.Config.getSerialMapping();

            do
            {
                // The name is built from the numeric index, so index 3 looks up "COM3" in both
                // tables.
                string portNum = "COM" + currentMappingIndex.ToString();
                target = target_configuration.FindByPortNum(portNum);
                if (target == null)
                {
                    this.ld6.Log(this, string.Format("Ignoring port {0} - null target", portNum), EventType.Standard);
                    MoveNext();
                    // With lastCOMPort at COM14, the loop ends once the index passes it, for
                    // example after moving on from COM14.
                    thatsAll = (currentMappingIndex > (int)SerialMappingState.lastCOMPort);
                    continue;
                }

                SerialMappingRow row = current.FindByPortNum(portNum);
                bool remove = false;
                if (target != null)
                {
                    if (target.TCPPort > 0)
                    {
                        // check if this TCP port is valid
                        DevicePortMapping portMapping = DevicePortMapping.GetPortMapping(target.TCPPort);
                        if (portMapping != null)
                        {
                            // The TCP port belongs to a device, so it is kept only if some loaded
                            // TTP module has that device type; index reaching Count means none
                            // matched.
                            int index = 0;
                            for (; index < TTP.TheModules.Count; index++)
                            {
                                if (TTP.TheModules[index].DeviceType == portMapping.DeviceType)
                                    break;
                            }
                            if (index >= TTP.TheModules.Count)
                                remove = true;
                        }
                        else
                        {
                            DataPortMapping dataPortMapping = DataPortMapping.GetPortMapping(target.TCPPort);
                            if (dataPortMapping == null)
                            {
                                remove = true;
                            }
                            else
                            {
                                // VerifyQC data ports are only kept outside Standard mode.
                                if (Settings.App.Mode == LD6Mode.Standard && dataPortMapping.Data.StartsWith("VerifyQC"))
                                    remove = true;
                                else if (dataPortMapping.Data.StartsWith("RTCM"))
                                {
                                    // The character right after "RTCM" is parsed as the type
                                    // number, so an entry starting RTCM3 gives type 3; a non-digit
                                    // there makes Int32.Parse throw.
                                    int type = Int32.Parse(dataPortMapping.Data.Substring(4, 1));
                                    remove = !AlgorithmsINI.GetXRTCMEnableState(type);
                                }
                            }
                        }
                    }

                    // A command is sent when a kept target differs from the current row (target
                    // 5001 with current 5000 or no row), or when a removed target still has a
                    // non-zero current row; a removed target with no row needs nothing.
                    if ((!remove && (row == null || row.TCPPort != target.TCPPort)) ||
                        (remove && row != null && row.TCPPort != 0))
                    {
                        string message;
                        if (remove || target.TCPPort == 0)
                        {
                            message = string.Format("Removing {0}: {1}", Name, (COMPorts)this.currentMappingIndex);
                            ld6.UpdateStatus(message);
                            ld6.TTP.SetSerialMapping((COMPorts)currentMappingIndex);
                        }
                        else
                        {
                            message = string.Format("Restoring {0}: {1} to {2}", Name, (COMPorts)this.currentMappingIndex, target.TCPPort);
                            ld6.UpdateStatus(message);
                            ld6.TTP.SetSerialMapping((COMPorts)this.currentMappingIndex, target.TCPPort);
                        }
                        ld6.Log(this, message);

                        if (this.firstTime)
                        {
                            this.firstTime = false;
                            this.SetTimeout(TimeSpan.FromSeconds(40));
                        }
                        // Leaving the loop with thatsAll still false makes this pass wait for the
                        // router's reply in ProcessUpdate, or for the timeout.
                        break;
                    }
                    else
                    {
                        this.ld6.Log(this, string.Format("Nothing to do for port {0} (target {1}, current {2}", portNum, target.TCPPort, row == null ? 0 : row.TCPPort));
                        MoveNext();
                        thatsAll = (currentMappingIndex > (int)SerialMappingState.lastCOMPort);
                    }
                }
            } while (!thatsAll);

            if (thatsAll)
            {
                ld6.UpdateStatus(Name + ": complete");
                ld6.ChangeState(SerialLineState.Instance);
            }
        }
        private void MoveNext()
        {
            currentMappingIndex++;

            // Skip QC modules if we are inQC mode
            if (Settings.App.Mode == LD6Mode.QC && currentMappingIndex >= (int)COMPorts.COM9)
            {
                ld6.Log(this, "SerialMappingState: Skipping QC Ports");
                currentMappingIndex = (int)COMPorts.COM15;
            }

            this.firstTime = true;
        }
    }
}
