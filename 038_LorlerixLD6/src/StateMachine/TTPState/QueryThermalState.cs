/*
 * Checks the TTP's first three thermal set points against fixed values and rewrites them if any
 * differ. infoHandler changes role: first GetCurrentThermalSettings waits for a Thermal reply to
 * the initial query, then RestoreThermalSettings handles the replies that follow SetThermal. Each
 * comparison either moves on to SerialMappingState or sends all three values again, so the state
 * loops until the TTP reports all of them as expected.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Lorlerix.API.Tools.StateMachine;
using Lorlerix.Device.TTP;
using Lorlerix.LD6.Infrastructure;

namespace Lorlerix.LD6.StateMachine.TTPState
{
    public class QueryThermalState : LD6State
    {
        const int cAbsZero = -273;

        static QueryThermalState instance = new QueryThermalState();

        delegate void ResponseHandler(Prompt prompt);

        /// <summary>
        /// Index i is compared with TTP set point number i+1, so the values map to set points 1, 2
        /// and 3.
        /// </summary>
        static int[] setPoints = new int[] { 50, 50, 35 }; // +Risk of TTP fault if setpoint exceeds operating temp conditions

        ResponseHandler infoHandler;

        public static QueryThermalState Instance
        {
            get
            {
                return instance;
            }
        }
        
        [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable", Justification = "IXMETRA.Timer.Current is Disposed by main window at termination")]
        QueryThermalState() : base("Querying Thermal Status")
        {
        }

        protected override void OnExecute(Machine stateMachine)
        {
            // The handler is set before the query is sent so that the reply reaches the reading
            // phase.
            infoHandler = new ResponseHandler(GetCurrentThermalSettings);
            ld6.TTP.GetThermal();
        }

        public override void OnTTPEvent(ITTPInfo info)
        {
            Prompt prompt = info as Prompt;

            if (null == prompt)
            {
                return;
            }

            if (0 == prompt.LastInfo.Count)
            {
                return;
            }

            infoHandler(prompt);
        }

        void GetCurrentThermalSettings(Prompt prompt)
        {
            // A reply without a Thermal item triggers the query again on the next UI
            // cycle, rather than reading stale set points.
            if (!(prompt.LastInfo[0] is Thermal))
            {
                // A reply without a Thermal item sends the query again rather than comparing.
                IXMETRA.Timer.UI.FireNextCycle(IXMETRA.Action.CreateHandler(ld6.TTP.GetThermal));
                return;
            }

            // Later replies, including the one to SetThermal, now go to RestoreThermalSettings.
            infoHandler = new ResponseHandler(RestoreThermalSettings);

            // example: thermal setpoint="{48,45,53,41,58,37,-39,39,15,-273}" tec1a="01" tec1b="00" tec2a="00" tec2b="01" tec31="01" tec32="01"

            IXMETRA.Timer.Current.FireNextCycle(ProcessNext);
        }

        void ProcessNext(object sender, EventArgs args)
        {
            int setPointNum = 0;

            for (; setPointNum < setPoints.Length; ++setPointNum)
            {
                int curSetting = setPoints[setPointNum];

                // Reads the cached TTP.TheThermalInfo, not the prompt; a missing set point counts
                // as a mismatch.
                Lorlerix.Device.TTP.Code.ThermalItem sp = TTP.TheThermalInfo.FromSetpointNumber(setPointNum + 1);

                if (null == sp)
                {
                    break; // did not find a setting from this setpoint number
                }

                if (sp.Value != curSetting)
                {
                    break; // found a mismatch with an expected setting
                }
            }

            // setPointNum equals setPoints.Length only if the loop never broke out. For example,
            // readings of 50, 45 and 35 break at index 1, so all three values are sent again.
            if (setPointNum == setPoints.Length)
            {
                ld6.UpdateStatus("{0}: complete", Name);
                ld6.ChangeStateAsync(SerialMappingState.Instance);
            }
            else
            {
                ld6.UpdateStatus("{0}: restoring set points", Name);
                // Always writes all three set points, even when only one of them differed.
                TTP.Instance.SetThermal(setPoints[0], setPoints[1], setPoints[2]);
            }
        }

        void RestoreThermalSettings(Prompt prompt)
        {
            Thermal thermalInfo = prompt.LastInfo[0] as Thermal;

            // During the restore phase, replies that aren't Thermal are ignored and no new query
            // is sent, unlike in the reading phase.
            if (null == thermalInfo)
            {
                return;
            }

            ProcessNext(this, EventArgs.Empty);
        }
    }
}
