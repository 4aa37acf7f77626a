/*
 * Powers on each TTP module in turn and waits for the TTP to confirm before moving on.
 * ProcessDeviceType sends the power command for the iterator's current module and arms a 20-second
 * timeout once per module. Every ModulePower reply reschedules ProcessDeviceType for the next UI
 * cycle, so the command repeats until a matching "on" reply arrives or the timeout advances the
 * iterator. When no module remains, the machine goes to TCPBridgeState.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading;
using Lorlerix.API.Logging;
using Lorlerix.API.Tools.StateMachine;
using Lorlerix.Device.TTP;
using Lorlerix.Device.TTP.Code;
using Lorlerix.LD6.Infrastructure;

namespace Lorlerix.LD6.StateMachine.TTPState
{
    [SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes", Justification = "Yes - it does override an interface method")]
    public class ModulePowerState : LD6State
    {
        static ModulePowerState instance = new ModulePowerState();
        
        ModuleIterator iterator;
        /// <summary>
        /// When set, any ModulePower reply for the current module advances the iterator, whatever
        /// state it reports.
        /// </summary>
        bool developmentForcePowerOn;
        /// <summary>
        /// Keeps repeated sends for the same module from arming the timeout again; MoveNext sets it
        /// back to true for the next module.
        /// </summary>
        bool firstTime = true;

        public static ModulePowerState Instance
        {
            get
            {
                return instance;
            }
        }

        ModulePowerState() : base("Resetting Module Power", TCPBridgeState.Instance)
        {
            // On development machine only - force power on regardless of receipt of TTP confirmation
            developmentForcePowerOn = File.Exists("c:\\Lorlerix.dev");
        }

        protected override void OnExecute(Machine stateMachine)
        {
            if (developmentForcePowerOn)
            {
                stateMachine.Log(this, "On development machine - forcing power ON", EventType.Warning);
            }

            // A new iterator on each execution restarts from the first module.
            iterator = new ModuleIterator(TTP.TheModules);
            IXMETRA.Timer.UI.FireNextCycle(IXMETRA.Action.CreateHandler(ProcessDeviceType));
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

            // Only the first info item of the reply is examined.
            ModulePower powerInfo = prompt.LastInfo[0] as ModulePower;

            if (null == powerInfo)
            {
                return;
            }

            try
            {
                // Device names are parsed case-insensitively; a name that isn't a DeviceType
                // throws, which is logged below and still leads to a resend.
                DeviceType device = (DeviceType)Enum.Parse(typeof(DeviceType), powerInfo.DeviceType, true);

                if (device == iterator.CurrentModule.DeviceType)
                {
                    if (("on" == powerInfo.State) || developmentForcePowerOn)
                    {
                        MoveNext();
                    }
                }
            }
            catch (Exception ex)
            {
                ld6.Log(this, "Caught exception: " + ex, EventType.Critical);
            }
            finally
            {
                // Runs for matched and unmatched replies alike, so the current module's command is
                // sent again. Replies rejected before the try block cause no resend.
                IXMETRA.Timer.UI.FireNextCycle(IXMETRA.Action.CreateHandler(ProcessDeviceType));
            }
        }
        
        protected override void TimedOut(object sender, EventArgs args)
        {
            string detail = "Failed to enable power for module " + iterator.CurrentModule.DeviceType.ToString();
            ld6.ReportDetail(detail);
            ld6.Log(this, detail, EventType.Error);
            // A timed-out module is reported and skipped, and the next one is processed at once
            // rather than on the next cycle.
            MoveNext();
            ProcessDeviceType();
        }

        void ProcessDeviceType()
        {
            if (null != iterator.CurrentModule)
            {
                DeviceType device = iterator.CurrentModule.DeviceType;
                ld6.UpdateStatus("{0}: {1}", Name, device);
                ld6.TTP.SetModulePower(device, true);
                // Overwritten on each send, so after the loop it holds the time of the last power
                // command, from which EnsureAlgorithmsServicesState measures its safety delay.
                ld6.PowerOnTime = DateTime.Now;

                if (firstTime)
                {
                    firstTime = false;
                    SetTimeout(TimeSpan.FromSeconds(20d));
                }
            }
            else
            {
                ld6.UpdateStatus("{0}: complete", Name);
                ld6.ChangeState(TCPBridgeState.Instance);
            }
        }

        void MoveNext()
        {
            iterator.Increment();
            firstTime = true;
        }
    }
}
