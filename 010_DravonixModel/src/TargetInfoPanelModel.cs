namespace Dravonix.Model
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Windows;
    using System.Windows.Input;
    using Dravonix.Work;
    using IXMETRA;

    /// <summary>
    /// Operates as the model for the Target Info Panel.
    /// </summary>
    public class TargetInfoPanelModel : TargetInfoPanelBase
    {
        #region Private Fields
        
        /// <summary>
        /// Event that is invoked when the user selects a target to edit/view information.
        /// </summary>
        private ActionDelegate1<int> editTarget;

        /// <summary>
        /// Number of pages that will be displayed on the Target Info Panel..
        /// </summary>
        private int nmrPage;

        /// <summary>
        /// Container of all the worker objects.
        /// </summary>
        private IWorker worker;

        /// <summary>
        /// Local model of target info of target 1.
        /// </summary>
        private TargetInfoModel target1;

        /// <summary>
        /// Local model of target info of target 2.
        /// </summary>
        private TargetInfoModel target2;

        /// <summary>
        /// Local model of target info of target 3.
        /// </summary>
        private TargetInfoModel target3;

        /// <summary>
        /// Local model of target info of target 4.
        /// </summary>
        private TargetInfoModel target4;

        /// <summary>
        /// Local model of target info of target 5.
        /// </summary>
        private TargetInfoModel target5;

        /// <summary>
        /// Local model of target info of target 6.
        /// </summary>
        private TargetInfoModel target6;

        /// <summary>
        /// ICommand that mimics the ICommands in the TargetInfoPanelBase.
        /// </summary>
        private ActionCommand editTarget1;

        /// <summary>
        /// ICommand that mimics the ICommands in the TargetInfoPanelBase.
        /// </summary>
        private ActionCommand editTarget2;

        /// <summary>
        /// ICommand that mimics the ICommands in the TargetInfoPanelBase.
        /// </summary>
        private ActionCommand editTarget3;

        /// <summary>
        /// ICommand that mimics the ICommands in the TargetInfoPanelBase.
        /// </summary>
        private ActionCommand editTarget4;

        /// <summary>
        /// ICommand that mimics the ICommands in the TargetInfoPanelBase.
        /// </summary>
        private ActionCommand editTarget5;

        /// <summary>
        /// ICommand that mimics the ICommands in the TargetInfoPanelBase.
        /// </summary>
        private ActionCommand editTarget6;

        /// <summary>
        /// ICommand that mimics the ICommands in the TargetInfoPanelBase.
        /// </summary>
        private ActionCommand toNextPage;

        /// <summary>
        /// ICommand that mimics the ICommands in the TargetInfoPanelBase.
        /// </summary>
        private ActionCommand toPrevPage;

        #endregion

        #region Public Construction

        /// <summary>
        /// Initializes a new instance of the TargetInfoPanelModel class.
        /// </summary>
        /// <param name="worker">Target information source.</param>
        public TargetInfoPanelModel(IWorker worker)
            : base()
        {
            // worker must be non-null and must expose TargetManager and Status, because Update
            // reads both before the constructor returns.
            this.worker = worker;

            // There are two pages, numbered 1 and 2. The command flags below match the starting
            // page 1: next is allowed, previous is not.
            nmrPage = 2;

            // The typed commands are kept so IsAllowed can be flipped later. The same objects are
            // handed to the base through its setters.
            toNextPage = new ActionCommand(IXMETRA.Action.Create(OnToNextPage));
            toPrevPage = new ActionCommand(IXMETRA.Action.Create(OnToPrevPage));
            toNextPage.IsAllowed = true;
            toPrevPage.IsAllowed = false;

            ToNextPage = toNextPage;
            ToPrevPage = toPrevPage;

            // Each edit command carries its 1-based slot number, which OnEditTarget passes on to
            // EditTarget subscribers.
            editTarget1 = new ActionCommand(IXMETRA.Action.Create(OnEditTarget, 1));
            editTarget2 = new ActionCommand(IXMETRA.Action.Create(OnEditTarget, 2));
            editTarget3 = new ActionCommand(IXMETRA.Action.Create(OnEditTarget, 3));
            editTarget4 = new ActionCommand(IXMETRA.Action.Create(OnEditTarget, 4));
            editTarget5 = new ActionCommand(IXMETRA.Action.Create(OnEditTarget, 5));
            editTarget6 = new ActionCommand(IXMETRA.Action.Create(OnEditTarget, 6));

            EditTarget1 = editTarget1;
            EditTarget2 = editTarget2;
            EditTarget3 = editTarget3;
            EditTarget4 = editTarget4;
            EditTarget5 = editTarget5;
            EditTarget6 = editTarget6;

            // All six slot models share the one worker.
            target1 = new TargetInfoModel(worker);
            target2 = new TargetInfoModel(worker);
            target3 = new TargetInfoModel(worker);
            target4 = new TargetInfoModel(worker);
            target5 = new TargetInfoModel(worker);
            target6 = new TargetInfoModel(worker);

            Target1 = target1;
            Target2 = target2;
            Target3 = target3;
            Target4 = target4;
            Target5 = target5;
            Target6 = target6;

            // This call must stay after the target models are created, because Update writes into
            // them.
            Update();
        }

        #endregion

        #region Event Handling And Processing

        /// <summary>
        /// Invoked when the ToNextPage ICommand is allowed to execute.
        /// </summary>
        private void OnToNextPage()
        {
            // Guards against the command running while already on the last page. The flags change
            // only on reaching an end page; with two pages every move reaches one, so going from 1
            // to 2 disables next and enables previous.
            if (Page == nmrPage)
            {
                return;
            }

            Page++;

            if (Page == nmrPage)
            {
                toNextPage.IsAllowed = false;
                toPrevPage.IsAllowed = true;
            }
        }

        /// <summary>
        /// Invoked when the ToPrevPage ICommand is allowed to execute.
        /// </summary>
        private void OnToPrevPage()
        {
            if (Page == 1)
            {
                return;
            }

            Page--;

            if (Page == 1)
            {
                toNextPage.IsAllowed = true;
                toPrevPage.IsAllowed = false;
            }
        }

        /// <summary>
        /// Invoked when the a data change event occurs on the worker and the Target
        /// Info panel needs to be updated with new information.
        /// </summary>
        public void Update()
        {
            // Slot n shows targets[n - 1]. Slots with no matching target are not cleared: with 4
            // targets, slots 5 and 6 keep whatever they showed before.
            ITargetManager targets = worker.TargetManager;
            
            if (targets.Count > 5)
            {
                target6.UpdateFromInfo(targets[5]);
            }

            if (targets.Count > 4)
            {
                target5.UpdateFromInfo(targets[4]);
            }

            if (targets.Count > 3)
            {
                target4.UpdateFromInfo(targets[3]);
            }

            if (targets.Count > 2)
            {
                target3.UpdateFromInfo(targets[2]);
            }

            if (targets.Count > 1)
            {
                target2.UpdateFromInfo(targets[1]);
            }

            if (targets.Count > 0)
            {
                target1.UpdateFromInfo(targets[0]);
            }

            // The status is OK only when the GGA state is FIX; any other state gives Alarm. The
            // return keeps OK from being overwritten.
            if (worker.Status.GGA == ArrivalState.OK)
            {
                TargetModeStatus = TrafficLightStatus.OK;
                return;
            }
            
            TargetModeStatus = TrafficLightStatus.Alarm;
        }
        #endregion

        #region Edit Target Event Handling And Processing

        /// <summary>
        /// Occurs when a given target is was selected to view/edit information.
        /// </summary>
        public event ActionDelegate1<int> EditTarget
        {
            // Lock-free add. If another thread changes editTarget between the read and the swap,
            // CompareExchange returns the newer value and the loop retries with it.
            add
            {
                ActionDelegate1<int> delHandler;
                ActionDelegate1<int> curHandler = editTarget;
                do
                {
                    delHandler = curHandler;
                    ActionDelegate1<int> newHandler =
                        (ActionDelegate1<int>)Delegate.Combine(delHandler, value);
                    curHandler = Interlocked.CompareExchange(
                        ref editTarget, newHandler, delHandler);
                }
                while (curHandler != delHandler);
            }

            // The same retry loop handles removal. Removing a handler that was never added leaves
            // the list unchanged.
            remove
            {
                ActionDelegate1<int> delHandler;
                ActionDelegate1<int> curHandler = editTarget;
                do
                {
                    delHandler = curHandler;
                    ActionDelegate1<int> newHandler =
                        (ActionDelegate1<int>)Delegate.Remove(delHandler, value);
                    curHandler = Interlocked.CompareExchange(
                        ref editTarget, newHandler, delHandler);
                }
                while (curHandler != delHandler);
            }
        }

        /// <summary>
        /// Invoked when the user is attempting to view/edit a given target information.
        /// </summary>
        /// <param name="targetNumber">The target number that the user is attempting to view/edit.</param>
        private void OnEditTarget(int targetNumber)
        {
            // The handler is copied to a local first, so a removal on another thread between the
            // null check and the call cannot leave a null to invoke.
            ActionDelegate1<int> handler = editTarget;

            if (handler != null)
            {
                handler(targetNumber);
            }
        }

        #endregion
    }
}
