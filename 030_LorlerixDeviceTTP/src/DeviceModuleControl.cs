/*
 * Exposes one module slot through IDeviceModuleControl and drives its reset as a state machine
 * polled by a timer. DeviceModuleControl takes its module from TTP.TheModules, derives a slot
 * number and an optional powered-off period, and passes reset requests to a Reset instance. Reset
 * turns off the heartbeat, shows a splash screen and advances one state per 0.5 s UI tick through
 * module reset, power off, a timed wait, power on and finish. Each command is re-sent until the
 * module's state strings confirm it. A factory reset then sends the commissioning script and
 * follows the monitor's events until it completes.
 */
using System;
using System.Collections.Generic;

using static IXMETRA.Timer;
using Lorlerix.API.Tools;
using Lorlerix.Device.AddInAPIs;
using Lorlerix.LD6.Infrastructure;
using Lorlerix.Utils;

namespace Lorlerix.Device.TTP
{
	public class DeviceModuleControl : IDeviceModuleControl
	{
		Code.Module	module;
        int slot;
        Reset resetManager;

		public DeviceModuleControl(int moduleIndex)
		{
			// moduleIndex must be a valid index into TTP.TheModules. The control keeps that module
			// object for all later queries.
			module = TTP.TheModules[moduleIndex];
            slot = 0;
            // Everything after the first four characters is parsed, so a value such as "slot2"
            // yields 2. TryParse leaves 0 on failure, and Substring throws if the text is shorter
            // than four characters.
            int.TryParse(module.Slot.Substring(4), out slot);
            TimeSpan poweredOffFor = TimeSpan.Zero;
            // The property name carries the upper-cased device type, so each type can have its own
            // setting.
            string propName = "ResetPoweredOffPeriod" + module.DeviceType.ToString().ToUpper();

            System.Reflection.PropertyInfo pi = Lorlerix.LD6.Infrastructure.Settings.App.GetType().GetProperty(propName);
            // Reflection lets a missing setting fall back to a zero period. When the setting is
            // present, it must hold an int number of seconds, or the cast throws.
            if (pi != null)
            {
                poweredOffFor = TimeSpan.FromSeconds((int)pi.GetValue(Lorlerix.LD6.Infrastructure.Settings.App, null));
            }
            resetManager = new Reset(module.DeviceType, poweredOffFor);
		}

        public string Type
        {
            get
            {
                return module.DeviceType.ToString();
            }
        }
		public string Model
		{
			get
			{
				return module.DeviceModel.ToString();
			}
		}
		public int Slot
		{
			get
			{
				return slot;
			}
		}
        public bool IsAntennaBiasSet
        {
            get
            {
                // Case-sensitive match on "on", so any other text or null reads as not set.
                return (module.AntennaState == "on");
            }
        }
        public Dictionary<string, List<System.Version>> HardwareSoftwareVersions
        {
            get
            {
                Dictionary<string, List<System.Version>> result = new Dictionary<string,List<System.Version>>();
                // A fresh map is built on every read from the version maps whose device type
                // matches this module.
                foreach (VersionMapping map in VersionMappingManager.Instance.VersionMaps)
                {
                    if (map.DeviceType != module.DeviceType)
                    {
                        continue;
                    }
                    List<System.Version> versions = new List<System.Version>();
                    foreach (string ver in map.SoftwareVersions)
                    {
                        // Each part starts at -1, and only the parts present in the string are
                        // passed to StringTo.Int.
                        string[] numbers = ver.Split('.');
                        int major = -1;
                        Lorlerix.API.Tools.StringTo.Int(numbers[0], ref major);
                        int minor = -1;
                        if (numbers.Length > 1)
                        {
                            Lorlerix.API.Tools.StringTo.Int(numbers[1], ref minor);
                        }
                        int build = -1;
                        if (numbers.Length > 2)
                        {
                            Lorlerix.API.Tools.StringTo.Int(numbers[2], ref build);
                        }
                        int rev = -1;
                        if (numbers.Length > 3)
                        {
                            Lorlerix.API.Tools.StringTo.Int(numbers[3], ref rev);
                        }
                        try
                        {
                            versions.Add(new System.Version(major, minor, build, rev));
                        }
                        catch (Exception)
                        {
                        }
                    }
                    // The indexer replaces an earlier list for a duplicate hardware version rather
                    // than throwing. The list may be empty.
                    result[map.HardwareVersion] = versions;
                }
                return result;
            }
        }

		public void SetAntennaBias(bool on)
		{
			TTP.Instance.SetAntennaBias(module.DeviceType, on);
		}

        public void PerformReset()
        {
            resetManager.PerformReset();
        }
        public void PerformFactoryReset(ICommissioningMonitor monitor)
        {
            resetManager.PerformFactoryReset(monitor);
        }
    }

    public class Reset
    {
        /// <summary>
        /// Normal order is ModuleReset, PowerOff, PoweredOff, PowerOn, ResetFinished. A plain reset
        /// starts at PowerOff.
        /// </summary>
        private enum ResetState { ModuleReset, PowerOff, PoweredOff, PowerOn, ResetFinished };
        ResetState resetState;
        DeviceType TheDevice = DeviceType.UNKNOWN;
        AssemblySettings settings = new AssemblySettings();
        TimeSpan poweredOffDuration = TimeSpan.Zero;
        /// <summary>
        /// Both the timer period and the amount added per PoweredOff tick, so the wait is counted
        /// in ticks.
        /// </summary>
        TimeSpan tickInterval = TimeSpan.FromSeconds(0.5);
        TimeSpan nowPoweredOffFor = TimeSpan.Zero;
        int DeviceIndexInModules;
        int DeviceIndexInDeviceLst;
        ICommissioningMonitor commissioner;

        public Reset(DeviceType devType, TimeSpan powerOffFor)
        {
            TheDevice = devType;
            // The index is resolved once, so the module list is expected to keep its order while
            // this object lives.
            DeviceIndexInModules = TTP.TheModules.GetIndex(TheDevice);
            poweredOffDuration = powerOffFor;
            // Case-insensitive match of the type name against DevType. The last match wins, and
            // the index stays 0 if none matches.
            for (int i = 0; i < DeviceManager.Instance.DeviceLst.Count; i++)
            {
                if (String.Compare(TheDevice.ToString(), DeviceManager.Instance.DeviceLst[i].DevType, true) == 0)
                {
                    DeviceIndexInDeviceLst = i;
                }
            }
        }

        public void PerformFactoryReset(ICommissioningMonitor monitor)
        {
            if (monitor == null)
            {
                throw new ArgumentNullException("monitor", "Must not perform factory reset without commissioning monitor");
            }
            commissioner = monitor;
            // Handlers are attached before the reset starts and detached in CommissioningComplete.
            commissioner.ScriptProgress += CommissioningProgress;
            commissioner.CommissioningComplete += CommissioningComplete;
            StartReset();
        }
        public void PerformReset()
        {
            // A null commissioner selects the plain power-cycle path in both StartReset and
            // ResetFinished.
            commissioner = null;
            StartReset();
        }
        private void StartReset()
        {
            resetState = ((commissioner == null) ? ResetState.PowerOff : ResetState.ModuleReset);
            // The heartbeat stays off for the whole cycle. It is re-enabled, and the tick timer
            // removed, only in ResetFinished.
            TTP.Instance.EnableHeartbeat(false);
            UI.FireEvery(tickInterval, OnResetTick);
            Lorlerix.Device.Generic.UI.SplashScreenForm.AsyncShowScreen();
        }

        /// <summary>
        /// Runs one step per tick. An exception is logged and leaves resetState unchanged, so the
        /// same step retries on the next tick.
        /// </summary>
        protected void OnResetTick()
        {
            try
            {
                switch (resetState)
                {
                    case ResetState.ModuleReset:
                        Lorlerix.Device.Generic.UI.SplashScreenForm.AsyncUpdateLabel("Resetting...");
                        ModuleReset();
                        break;
                    case ResetState.PowerOff:
                        Lorlerix.Device.Generic.UI.SplashScreenForm.AsyncUpdateLabel("Power cycling...");
                        PowerOff();
                        break;
                    case ResetState.PoweredOff:
                        PoweredOff();
                        break;
                    case ResetState.PowerOn:
                        PowerOn();
                        break;
                    case ResetState.ResetFinished:
                        ResetFinished();
                        break;
                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                TTP.Log("Caught Exception", "Error during reset process: " + e.Message, Lorlerix.API.Logging.EventType.Exception);
            }
        }
        /// <summary>
        /// Event-handler form that forwards to the parameterless tick.
        /// </summary>
        void OnResetTick(object sender, EventArgs args)
        {
            OnResetTick();
        }

        void ModuleReset()
        {
            TTP.Instance.SetModuleReset(TheDevice, true);
            // Resends the reset command on every tick until ModuleState reads "on", ignoring case.
            // A null state keeps it waiting.
            if ((TTP.TheModules[DeviceIndexInModules].ModuleState != null) && String.Compare(TTP.TheModules[DeviceIndexInModules].ModuleState, "on", true) == 0)
            {
                resetState = ResetState.PowerOff;
            }
            else
            {
                resetState = ResetState.ModuleReset;
            }
        }
        void PowerOff()
        {
            TTP.Instance.SetModulePower(TheDevice, false);
            // The power-off command repeats until the power state reads "off". The counter is
            // zeroed so each cycle times its wait from the start.
            if (String.Compare(TTP.TheModules[DeviceIndexInModules].ModulePowerState, "off", true) == 0)
            {
                nowPoweredOffFor = TimeSpan.Zero;
                resetState = ResetState.PoweredOff;
            }
            else
            {
                resetState = ResetState.PowerOff;
            }
        }
        void PoweredOff()
        {
            nowPoweredOffFor += tickInterval;
            // The test is strictly greater. With a 3 s period the counter must reach 3.5 s, which
            // takes seven ticks; a zero period needs one tick.
            if (nowPoweredOffFor > poweredOffDuration)
            {
                resetState = ResetState.PowerOn;
            }
        }
        void PowerOn()
        {
            TTP.Instance.SetModulePower(TheDevice, true);
            TTP.Instance.SetModuleReset(TheDevice, false);
            // Power on and reset release are re-sent until both power reads "on" and ModuleState
            // reads "off".
            if ((String.Compare(TTP.TheModules[DeviceIndexInModules].ModulePowerState, "on", true) == 0) &&
                (String.Compare(TTP.TheModules[DeviceIndexInModules].ModuleState, "off", true) == 0))
            {
                resetState = ResetState.ResetFinished;
            }
            else
            {
                resetState = ResetState.PowerOn;
            }
        }
        void ResetFinished()
        {
            TTP.Instance.EnableHeartbeat(true);
            IXMETRA.Timer.UI.Remove(OnResetTick);
            // A plain reset just closes the screen. A factory reset leaves the screen up and sends
            // the commissioning script, and CommissioningComplete closes the screen later.
            if (commissioner == null)
            {
                CloseResetScreen("Reset complete.");
                return;
            }
            Lorlerix.Device.Generic.UI.SplashScreenForm.AsyncUpdateLabel("Recommissioning starting...");
            DeviceManager.Instance.DeviceLst[DeviceIndexInDeviceLst].SendCommissioningScript(false);
        }
        void CloseResetScreen(string message)
        {
            Lorlerix.Device.Generic.UI.SplashScreenForm.AsyncUpdateLabel(message);
            // Delay closing the screen for a few seconds so the message can be read, but do this async so it doesn't hold up the Thread
            IXMETRA.Timer.UI.SetToFireAfter(DoCloseScreen, TimeSpan.FromSeconds(5));

        }
        void DoCloseScreen(object sender, EventArgs args)
        {
            Lorlerix.Device.Generic.UI.SplashScreenForm.AsyncCloseScreen();
        }

        void CommissioningProgress(ICommissioningMonitor commissioner, Lorlerix.API.Device.IMessage commandMessage, bool successful)
        {
            // Removes any pending timed call to CommissioningComplete and schedules a new one a
            // minute out, so the wait restarts with each progress event.
            IXMETRA.Timer.UI.Remove(CommissioningComplete);
            IXMETRA.Timer.UI.AddWait((int)TimeSpan.FromMinutes(1).TotalMilliseconds, CommissioningComplete);
            // For example, "Recommissioning: passed 3 of 10".
            String message = String.Format("Recommissioning: {0} {1} of {2}", successful ? "passed" : "failed", commissioner.ExecutedCommandCount, commissioner.OriginalCommandCount);
            Lorlerix.Device.Generic.UI.SplashScreenForm.AsyncUpdateLabel(message);
        }
        void CommissioningTimeout(object sender, EventArgs e)
        {
            CommissioningComplete(sender, e);
        }

        /// <summary>
        /// Sent back from host when all lines in commissioning script c/n/p/b attributes 
        /// and associated responses/command reponses from modules
        /// have been processed
        /// </summary>
        void CommissioningComplete(object sender, EventArgs e)
        {
            // Cancels the timed call and detaches both handlers, so a later factory reset can
            // attach them again without duplicates.
            IXMETRA.Timer.UI.Remove(CommissioningComplete);
            commissioner.ScriptProgress -= CommissioningProgress;
            commissioner.CommissioningComplete -= CommissioningComplete;

            // For example, 8 of 10 executed gives "2 of 10 steps not processed".
            if (commissioner.ExecutedCommandCount != commissioner.OriginalCommandCount)
            {
                CloseResetScreen(String.Format("End of recommissioning. {0} of {1} steps not processed", commissioner.OriginalCommandCount - commissioner.ExecutedCommandCount, commissioner.OriginalCommandCount));
            }
            else
            {
                CloseResetScreen("End of recommissioning. All steps successful");
            }
        }
    }
}
