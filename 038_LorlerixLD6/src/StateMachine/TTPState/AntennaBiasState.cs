using System;
using Lorlerix.API.Logging;
using Lorlerix.API.Tools.StateMachine;
using Lorlerix.Device.TTP;
using Lorlerix.LD6.Infrastructure;
using static Lorlerix.LD6.Infrastructure.DataSetConfiguration;

namespace Lorlerix.LD6.StateMachine.TTPState
{
    /// <summary>
    /// Restores the saved antenna bias setting of each module.
    /// </summary>
    public class AntennaBiasState : LD6State
    {
        #region Embedded classes

        /// <summary>
        /// Signature for info response handler delegate.
        /// </summary>
        /// <param name="info">Info device message.</param>
        private delegate void ResponseHandler(ITTPInfo info);
        #endregion

        #region Member variables
        /// <summary>
        /// Single shared instance, so iterator, config and firstTime carry over between runs and
        /// are reset only by OnExecute and MoveNext.
        /// </summary>
        private static AntennaBiasState instance = new AntennaBiasState();

        private ResponseHandler infoHandler;

        private ModuleStateDataTable config;

        private ModuleIterator iterator;

        private bool firstTime = true;
        #endregion

        #region Constructor
        /// <summary>
        /// Creates an instance of the AntennaBiasState class.
        /// </summary>
        private AntennaBiasState()
            : base("Antenna Bias", ModuleResetState.Instance)
        {
        }
        #endregion

        #region Public interface
        /// <summary>
        /// Retrieves an instance of the AntennaBiasState class.
        /// </summary>
        public static AntennaBiasState Instance
        {
            get { return instance; }
        }
        #endregion

        protected override void OnExecute(Machine stateMachine)
        {
            // Each run starts with the query handler; ProcessQuery later switches to
            // ProcessUpdate.
            infoHandler = ProcessQuery;
            ld6.UpdateStatus("Querying " + Name);

            // Start restoring each module
            iterator = new ModuleIterator(TTP.TheModules);
            // With no modules, ProcessNext goes straight to completion.
            if (iterator.CurrentModule != null)
            {
                // Query each module
                ld6.TTP.GetAntennaBias();
            }
            else
            {
                // Here config has not been loaded yet. ProcessNext only reads it while a current
                // module exists, which cannot be the case in this branch.
                ProcessNext();
            }
        }

        /// <summary>
        /// Handles incoming DeviceTTP events.
        /// </summary>
        /// <param name="info">Detailis of DeviceTTP event.</param>
        public override void OnTTPEvent(ITTPInfo info)
        {
            // Let processor handle state
            infoHandler(info);
        }

        /// <summary>
        /// Called when timeout event has occurred.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="args">Event arguments.</param>
        protected override void TimedOut(object sender, EventArgs args)
        {
            // Gives up on the current module and moves on, so one module that does not respond
            // cannot stall the whole restore.
            string err = "Failed to restore antenna bias for module " + iterator.CurrentModule.DeviceType.ToString();

            ld6.ReportDetail(err);
            ld6.Log(this, err, EventType.Error);

            MoveNext();
            ProcessNext();
        }

        /// <summary>
        /// Event process routine for TTPPrompt messages.
        /// </summary>
        /// <param name="info">Info device message.</param>
        private void ProcessQuery(ITTPInfo info)
        {
            Prompt ttpPrompt = info as Prompt;

            // Filter out everything else
            if (ttpPrompt == null)
                return;

            // Only a prompt answering AntennaBias with info attached goes on; the null check
            // below then decides.
            if ((ttpPrompt.LastInfo.Count == 0) || (ttpPrompt.OriginalType != "AntennaBias"))
                return;

            AntennaBias abias = ttpPrompt.LastInfo[0] as AntennaBias;

            if (abias == null)
                return;

            // Process next response
            infoHandler = ProcessUpdate;
            // Saved module settings are loaded once, after the first bias reply, before any module
            // is restored.
            config = ld6.Config.getModuleState();

            // Invoke on next frame
            IXMETRA.Timer.UI.FireNextCycle(IXMETRA.Action.CreateHandler(ProcessNext));
        }

        /// <summary>
        /// Event process routine for TTPPrompt messages.
        /// </summary>
        /// <param name="info">Info device message.</param>
        private void ProcessUpdate(ITTPInfo info)
        {
            Prompt ttpPrompt = info as Prompt;

            // Filter out everything else
            if (ttpPrompt == null)
                return;

            if (ttpPrompt.LastInfo.Count == 0)
                return;

            AntennaBias abias = ttpPrompt.LastInfo[0] as AntennaBias;

            if (abias == null)
                return;

            // Replies from other modules are ignored, so only the module now being restored can
            // advance the iterator.
            DeviceType module = iterator.CurrentModule.DeviceType;

            // Filter other module types
            if (abias.DeviceType != module.ToString())
                return;

            bool bias = (abias.State == "on");
            bool saved = config.FindByModule((int)module).AntennaBias;

            // The iterator advances only when the reported bias matches the saved one. On a
            // mismatch the same module is sent the command again on the next cycle.
            if (saved == bias)
            {
                MoveNext();
            }

            // Invoke on next frame
            IXMETRA.Timer.UI.FireNextCycle(IXMETRA.Action.CreateHandler(ProcessNext));

        }

        private void ProcessNext()
        {
            if (iterator.CurrentModule != null)
            {
                do
                {
                    DeviceType module = iterator.CurrentModule.DeviceType;

                    // Get antenna bias value
                    ModuleStateRow row = config.FindByModule((int)module);

                    // Modules with no saved row are skipped without sending a command.
                    if (row == null)
                    {
                        MoveNext();
                        continue;
                    }
                    else
                    {
                        ld6.UpdateStatus("Restoring " + Name + ": " + module.ToString());

                        bool bias = row.AntennaBias; ;

                        // Send next command
                        ld6.TTP.SetAntennaBias(module, bias);

                        // Set timeout if necessary
                        if (firstTime)
                        {
                            firstTime = false;
                            SetTimeout(TimeSpan.FromSeconds(20));
                        }

                        break;
                    }
                }
                while (iterator.CurrentModule != null);
            }

            // Reached once every module has been handled or skipped.
            if (iterator.CurrentModule == null)
            {
                ld6.UpdateStatus(Name + ": complete");
                ld6.ChangeStateAsync(ModuleResetState.Instance);
            }
        }

        private void MoveNext()
        {
            iterator.Increment();
            firstTime = true;
        }
    }
}
