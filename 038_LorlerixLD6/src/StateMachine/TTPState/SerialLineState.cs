/*
 * Restores or queries serial ports one at a time, from COM1 up to COM14. OnExecute resets the
 * counter and schedules SendMessage on the UI timer's next cycle. SendMessage sets the port's
 * saved state if one exists, or otherwise just queries it. SerialLine replies arrive in OnTTPEvent
 * and a missing reply ends in TimedOut. Both paths call ProcessLineState, which either schedules
 * the next send or, past COM14, switches to ExternalSerialState. The fields currentPortQuery,
 * expected and firstTime carry the progress of the current port between these callbacks.
 */
namespace Lorlerix.LD6.StateMachine.TTPState
{
    using System;
    using Lorlerix.API.Tools.StateMachine;
    using Lorlerix.Device.TTP;
    using Lorlerix.LD6.Infrastructure;
    using static Lorlerix.LD6.Infrastructure.DataSetConfiguration;
    using IXMETRA;
    using Lorlerix.API.Logging;
    using Action = IXMETRA.Action;

    public class SerialLineState : LD6State
    {
        /// <summary>
        /// Infers to last allowed port so we don't go on for ever
        /// </summary>
        private const COMPorts lastCOMPort = COMPorts.COM14;

        /// <summary>
        /// The serial line configuration
        /// </summary>
        private SerialLineDataTable config;
        
        /// <summary>
        /// The serial line being queried for restore
        /// </summary>
        private int currentPortQuery;

        /// <summary>
        /// Expected state of the COM port being restored, if available
        /// </summary>
        private string expected;

        /// <summary>
        /// True until the timeout has been set for the current port
        /// </summary>
        private bool firstTime = true;

        /// <summary>
        /// Constructor is private
        /// </summary>
        private SerialLineState()
            : base("Serial Line", ExternalSerialState.Instance)
        {
            // No logging performance thresholds for this state
            thresholds = null;
        }

        /// <summary>
        /// Returns the instance of the singleton
        /// </summary>
        public static SerialLineState Instance
        {
            get
            {
                return instance;
            }
        }

        protected override void OnExecute(Machine stateMachine)
        {
            // This reads the configuration that SaveLastSettingsState stored, and each port is
            // looked up in it.
            config = ld6.Config.getSerialLine();
            currentPortQuery = (int)COMPorts.COM1;
            Timer.UI.FireNextCycle(Action.CreateHandler(new ActionDelegate(SendMessage)));
        }

        public override void OnTTPEvent(ITTPInfo info)
        {
            var serialLine = info as SerialLine;
            if (serialLine == null)
            {
                return;
            }

            try
            {
                // This is a case-insensitive match on the port name. A name that is not a COMPorts
                // member throws ArgumentException, which the catch below logs.
                var thisPort = (COMPorts)Enum.Parse(typeof(COMPorts), serialLine.ComPort, /* ignoreCase */ true);
                // A reply for any other port is ignored here, but finally still runs.
                if ((int)thisPort == currentPortQuery)
                {
                    bool match = true;

                    // For a restored port, the reply counts only if it reports the saved state.
                    // For a queried port (expected is null), any reply for that port counts.
                    if (expected != null)
                    {
                        match = serialLine.ComPortState == expected;
                    }

                    if (match)
                    {
                        MoveNext();
                    }
                }
            }
            catch (ArgumentException e)
            {
                ld6.Log(this, "Invalid TTP response: " + serialLine.ComPort + " - " + e.Message, EventType.OBS);
            }
            finally
            {
                // This runs on every parsed or rejected reply. If the port did not advance, the
                // request for the same port is sent again. Its timeout is not set again, because
                // firstTime stays false.
                ProcessLineState();
            }
        }

        protected override void TimedOut(object sender, EventArgs args)
        {
            var msg = "Failed to process port type for COM" + currentPortQuery.ToString();

            ld6.ReportDetail(msg);
            ld6.Log(this, msg, EventType.HWFault);
           
            // A port that never answers is reported and skipped, so the walk still reaches COM14.
            MoveNext();

            ProcessLineState();
        }

        private void ProcessLineState()
        {
            if (currentPortQuery <= (int)lastCOMPort)
            {
                Timer.UI.FireNextCycle(Action.CreateHandler(new ActionDelegate(SendMessage)));
            }
            else
            {
                ld6.UpdateStatus(Name + ": complete");
                ld6.ChangeStateAsync(ExternalSerialState.Instance);
            }
        }
       

        private void SendMessage()
        {
            // The lookup key is built from the counter's integer value, so it has to match the
            // port names in the serial line table.
            var portNum = "COM" + currentPortQuery.ToString();
            var serial = config.FindByPortNum(portNum);
            
            if (serial != null)
            {
                ld6.UpdateStatus("Restoring {0}: {1}", Name, (COMPorts)currentPortQuery);
                // The saved state is remembered so OnTTPEvent can check that the device reports it
                // back.
                expected = serial.State;
                var state = (COMPortState)Enum.Parse(typeof(COMPortState), expected, true);
                ld6.TTP.SetSerialLine((COMPorts)currentPortQuery, state);
            }
            else
            {
                expected = null;
                ld6.UpdateStatus("Querying {0}: {1}", Name, (COMPorts)currentPortQuery);
                ld6.TTP.GetSerialLine((COMPorts)currentPortQuery);
            }

            // The 40 second timeout is set only on the first send for each port. MoveNext clears
            // the flag, so each new port gets its own timeout.
            if (firstTime)
            {
                firstTime = false;
                SetTimeout(TimeSpan.FromSeconds(40));
            }
         }

        private void MoveNext()
        {
            currentPortQuery++;
            firstTime = true;
        }

        private static SerialLineState instance = new SerialLineState();
    }
}
