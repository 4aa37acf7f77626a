/*
 * Restarts the algorithms service subject to a power-on safety delay. The service is first
 * stopped; then, in Standard mode, it is started only once Settings.App.AlgorithmsSafetyDelay
 * seconds have passed since ld6.PowerOnTime, which ModulePowerState sets. If the delay hasn't yet
 * passed, a one-shot timer starts it later while the machine moves on to onSuccess at once. In QC
 * mode the service is left stopped.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Lorlerix.API.Logging;
using Lorlerix.API.Tools.StateMachine;
using Lorlerix.LD6.Infrastructure;
using Lorlerix.Utils;

namespace Lorlerix.LD6.StateMachine.AlgoState
{
    public class EnsureAlgorithmsServicesState : ServiceStartingState<EnsureAlgorithmsServicesState>
    {
        public EnsureAlgorithmsServicesState()
            : base("Ensure Algorithms Services", DeviceType.Algorithms, ServiceStartingState<EnsureVDPAuxServicesState>.Instance, WaitForLBandState.Instance)
        {
            // Read once when the instance is constructed, so a later change to
            // RTMFVCServiceMachine doesn't reach this state.
            ServiceMachine = Lorlerix.LD6.Infrastructure.Settings.App.RTMFVCServiceMachine;
        }
        
        protected override void OnExecute(Machine stateMachine)
        {
            ServiceTask myService = new ServiceTask(serviceName, ServiceMachine);

            // If the service can't be stopped within 20 seconds, the state ends through
            // StateFailed and nothing is started.
            if (false == myService.EnsureStopped(TimeSpan.FromSeconds(20)))
            {
                stateMachine.StateFailed("Unable to stop " + serviceName + " service");
                return;
            }

            if (Settings.App.Mode == LD6Mode.Standard)
            {
                TimeSpan elapsedSincePowerOn = DateTime.Now - ld6.PowerOnTime;

                if (Settings.App.AlgorithmsSafetyDelay <= elapsedSincePowerOn.TotalSeconds)
                {
                    base.OnExecute(stateMachine);
                    ld6.AddinHost.RequestGNSSResetForAlgorithms();
                }
                else if (elapsedSincePowerOn.TotalSeconds < 0.0)
                {
                    stateMachine.Log(this, "Unexpected clock jump detected", EventType.Warning);
                    IXMETRA.Timer.Current.SetToFireAfter(DelayedRTMFVCStartup, TimeSpan.FromSeconds(Settings.App.AlgorithmsSafetyDelay));
                    ld6.ChangeStateAsync(onSuccess);
                }
                else
                {
                    // Waits for the remainder plus one second; for example, a delay of 30 s with
                    // 12.4 s elapsed fires after 18.6 s.
                    IXMETRA.Timer.Current.SetToFireAfter(DelayedRTMFVCStartup, TimeSpan.FromSeconds(Settings.App.AlgorithmsSafetyDelay + 1 - elapsedSincePowerOn.TotalSeconds));
                    ld6.ChangeStateAsync(onSuccess);
                }
            }
            else
            {
                ld6.ChangeStateAsync(onSuccess);
            }
        }

        void DelayedRTMFVCStartup(object sender, EventArgs args)
        {
            // Runs after the machine has already moved on, so it checks the mode again; a switch
            // to QC in the meantime cancels the start.
            if (Settings.App.Mode == LD6Mode.QC)
            {
                ld6.Log(this, "Delayed rtmfc start aborted after switch to QC mode", EventType.Warning);
                return;
            }

            ServiceTask myService = new ServiceTask(serviceName, ServiceMachine);
            
            if (false == myService.EnsureStarted(TimeSpan.FromSeconds(20)))
            {
                ld6.Log(this, "Failed delayed start to rtmfvc", EventType.Error);
            }

            // A failed start is only logged, and the GNSS reset is still requested.
            ld6.AddinHost.RequestGNSSResetForAlgorithms();
        }
    }
}
