/*
 * Loads the algorithm add-ins into the current application domain, initialises each one against
 * the add-in host, and then hands over to the state that makes sure the data logger service is
 * running. An add-in that throws during initialisation is logged and reported, and the loop
 * carries on with the rest. While this state is active, add-in found or missing notifications
 * become status lines.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

using IXMETRA;

using Lorlerix.Device.HostViews;

namespace Lorlerix.LD6.StateMachine.AlgoState
{
    public class InitialiseAddinState : LD6State
    {
        /// <summary>
        /// Single shared instance; the constructor is private, so transitions reach this state only
        /// through Instance.
        /// </summary>
        private static InitialiseAddinState instance = new InitialiseAddinState();

        InitialiseAddinState()
            : base(
                name: "Initialising Algorithms Addins")
        {
        }

        public static InitialiseAddinState Instance
        {
            get
            {
                return instance;
            }
        }


        //***********************************************************

        protected override void OnExecute(API.Tools.StateMachine.Machine stateMachine)
        {
            ld6.DeviceManager.LoadAlgorithmsAddin(AppDomain.CurrentDomain);
            InitialiseAddins(ld6.DeviceManager.AlgorithmLst);
            ld6.ChangeStateAsync(ServiceStartingState<EnsureDataLoggerServiceState>.Instance);
        }
        public override void OnAddinEvent(LD6.AddinUpdate info, string deviceType)
        {
            // Only Found and Missing are acted on; any other update value falls through the switch
            // and is ignored.
            switch (info)
            {
                case LD6.AddinUpdate.Found:
                    ld6.UpdateStatus("{0}: {1} addin for {2}", Name, "found", deviceType);
                    break;

                case LD6.AddinUpdate.Missing:
                    ld6.Log(this, "Missing addin for " + deviceType, API.Logging.EventType.Warning);
                    ld6.UpdateStatus("{0}: addin {1} for {2}", Name, "missing", deviceType);
                    break;
            }
        }


        //
        // Private Members
        //
        private void InitialiseAddins(List<AlgorithmsHostView> addins)
        {
            foreach (AlgorithmsHostView hostView in addins)
            {
                ld6.UpdateStatus(Name + ": " + hostView.DevType); 

                try
                {
                    hostView.Initialize(ld6.AddinHost);
                }
                catch (Exception ex)
                {
                    string msg = "Error initialising " + hostView.DevType + ":\r\n" + ex.Message;
                    // The log entry gets the message with its line break removed, while
                    // ReportDetail receives the two-line text.
                    ld6.Log(this, msg.Replace("\r\n", ""), API.Logging.EventType.Error);
                    ld6.ReportDetail(msg);
                }

                Thread.Sleep(200); // thread between each addin  
            }
        }
    }
}
