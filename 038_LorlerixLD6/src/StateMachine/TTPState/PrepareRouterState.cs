/*
 * Connects the TTP driver to the local router and waits for it to answer a version query before
 * moving on to disable routing. It first points TTP logging at the system event log, then takes
 * the TCP port from the LD6 port mappings. Once the driver reports it is open, router access is
 * enabled. Each prompt that does not yet carry a version schedules another version request on the
 * next UI timer cycle.
 */
using System;
using System.Collections.Generic;

using IXMETRA;

using Lorlerix.API.Logging;
using Lorlerix.Device.TTP;
using Lorlerix.LD6.Infrastructure;

namespace Lorlerix.LD6.StateMachine.TTPState
{
    public class PrepareRouterState : LD6State
    {
        private static PrepareRouterState instance = new PrepareRouterState();

        PrepareRouterState()
            : base(
                name: "Preparing router")
        {
        }

        public static PrepareRouterState Instance
        {
            get
            {
                return instance;
            }
        }


        //***********************************************************

        protected override void OnExecute(API.Tools.StateMachine.Machine stateMachine)
        {
            TTP.EventSource = "System";
            TTP.Logger = EventLogger.TheEventLog;

            int port = 0;
            // The SERVICE port wins and ends the search, and the first Router_Prog port is only a
            // fallback. If neither exists, the port stays 0.
            IEnumerable<DevicePortMapping> devices = DevicePortMapping.PortMappings[DeviceType.LD6];
            // For example, mappings listed as Router_Prog 4000 then SERVICE 4001 give 4001, while
            // two Router_Prog entries 4000 and 4002 give 4000.
            foreach (DevicePortMapping mapping in devices)
            {
                DevicePort devicePort = mapping.DevicePort;
                if (devicePort == DevicePort.SERVICE)
                {
                    port = mapping.TcpPort;
                    break;
                }
                if (devicePort == DevicePort.Router_Prog && port == 0)
                {
                    port = mapping.TcpPort;
                }
            }

            // The handler is attached before InitDriver so that an open reported while the driver
            // starts is seen.
            TTP.Instance.IsOpenChanged += new EventHandler(TTPComponentOpen);
            TTP.Instance.InitDriver("localhost", port, ConfigurationDB.TheConfigurationDB);
        }
        public override void OnTTPEvent(ITTPInfo info)
        {
            Prompt prompt = info as Prompt;
            if (prompt == null)
                return;

            if (prompt.LastInfo.Count > 0)
            {
                // Only the first item of LastInfo is checked for a version reply.
                Lorlerix.Device.TTP.Version currentVersion = prompt.LastInfo[0] as Lorlerix.Device.TTP.Version;
                if (currentVersion != null)
                {
                    ld6.ChangeStateAsync(DisableRouting.Instance);
                    return;
                }
            }

            Timer.UI.FireNextCycle(IXMETRA.Action.CreateHandler(ld6.TTP.GetVersion));
        }


        //
        // Private Members
        //
        private void TTPComponentOpen(object sender, EventArgs e)
        {
            if (TTP.Instance.IsOpen)
            {
                ld6.EnableRouterAccess(TTP.Instance);
            }
        }
    }
}
