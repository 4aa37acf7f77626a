/*
 * Sets up on the TTP each TCP bridge listed in the configuration table, one row at a time. After a
 * reset, ProcessBridge sends the current row's port pair and arms a 20-second timeout once per
 * row. Each Prompt reply reschedules ProcessBridge for the next UI cycle, so the request repeats
 * until a reply reports both matching ports or the timeout skips the row. An empty table, or
 * finishing the last row, moves the machine to ConfigAccessState.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Lorlerix.API.Logging;
using Lorlerix.API.Tools.StateMachine;
using Lorlerix.Device.TTP;
using Lorlerix.Device.TTP.Code;
using Lorlerix.LD6.Infrastructure;
using TCPBridgeCfg = Lorlerix.LD6.Infrastructure.DataSetConfiguration.TCPBridgeDataTable;

namespace Lorlerix.LD6.StateMachine.TTPState
{
    [SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes", Justification = "Yes - it does override an interface method")]
    public class TCPBridgeState : LD6State
    {
        static TCPBridgeState instance = new TCPBridgeState();
        /// <summary>
        /// Loaded in OnLD6Prepare; OnExecute and the handlers read it without checking.
        /// </summary>
        private TCPBridgeCfg config;

        int currentBridgeIndex;
        bool firstTime = true;

        public static TCPBridgeState Instance
        {
            get
            {
                return instance;
            }
        }

        TCPBridgeState() : base("Querying TCP Bridges", ConfigAccessState.Instance)
        {
        }

        protected override void OnLD6Prepare()
        {
            config = ld6.Config.getTCPBridge();
            // Thresholds scale with the number of bridges; for example, 4 rows and a Warning of 5
            // give 20.
            Thresholds.Update(config.Rows.Count * Thresholds.Warning, config.Rows.Count * Thresholds.Error, config.Rows.Count * Thresholds.Limit);
        }

        protected override void OnExecute(Machine stateMachine)
        {
            // Bridges are reset before the first row is sent, and the index restarts at 0 on each
            // execution.
            ld6.TTP.ResetTCPBridge();
            currentBridgeIndex = 0;
            IXMETRA.Timer.UI.FireNextCycle(IXMETRA.Action.CreateHandler(ProcessBridge));
        }

        public override void OnTTPEvent(ITTPInfo info)
        {
            Prompt prompt = info as Prompt;

            if (null == prompt)
            {
                return;
            }

            // A Prompt with no TCPBridge item still leads to a resend, unlike ModulePowerState,
            // which ignores such replies.
            TCPBridge bridgeInfo = (prompt.LastInfo.Count > 0) ? prompt.LastInfo[0] as TCPBridge : null;

            if (null == bridgeInfo)
            {
                IXMETRA.Timer.UI.FireNextCycle(IXMETRA.Action.CreateHandler(ProcessBridge));
                return;
            }

            try
            {
                Lorlerix.LD6.Infrastructure.DataSetConfiguration.TCPBridgeRow bridgeCfg = config[currentBridgeIndex];

                // Both ports must match the current row; a reply for any other pair only leads to
                // a resend.
                if ((bridgeCfg.PortA == bridgeInfo.TCPPort1) && (bridgeCfg.PortB == bridgeInfo.TCPPort2))
                {
                    MoveNext();
                }
            }
            catch (Exception ex)
            {
                ld6.Log(this, "Caught exception: " + ex, EventType.Critical);
            }
            finally
            {
                IXMETRA.Timer.UI.FireNextCycle(IXMETRA.Action.CreateHandler(ProcessBridge));
            }
        }
        
        protected override void TimedOut(object sender, EventArgs args)
        {
            Lorlerix.LD6.Infrastructure.DataSetConfiguration.TCPBridgeRow bridgeCfg = config[currentBridgeIndex];
            string detail = "Failed to establish TCP bridge from port " + bridgeCfg.PortA.ToString() + " to " + bridgeCfg.PortB.ToString();
            ld6.ReportDetail(detail);
            ld6.Log(this, detail, EventType.Error);
            // The failed row is reported with its ports and skipped, and the next row is sent at
            // once.
            MoveNext();
            ProcessBridge();
        }

        void ProcessBridge()
        {
            if (currentBridgeIndex < config.Rows.Count)
            {
                Lorlerix.LD6.Infrastructure.DataSetConfiguration.TCPBridgeRow bridgeCfg = config[currentBridgeIndex];
                ld6.UpdateStatus("{0}: adding bridge {1}", Name, currentBridgeIndex + 1);
                // On every send, including repeats, the pair goes out twice: first with false,
                // then with true.
                ld6.TTP.SetTCPBridge(bridgeCfg.PortA, bridgeCfg.PortB, false);
                ld6.TTP.SetTCPBridge(bridgeCfg.PortA, bridgeCfg.PortB, true);

                // The timeout is armed once per row; MoveNext sets firstTime again for the next
                // row.
                if (firstTime)
                {
                    firstTime = false;
                    SetTimeout(TimeSpan.FromSeconds(20d));
                }
            }
            else
            {
                ld6.UpdateStatus("{0}: complete", Name);
                ld6.ChangeState(ConfigAccessState.Instance);
            }
        }

        void MoveNext()
        {
            ++currentBridgeIndex;
            firstTime = true;
        }
    }
}
