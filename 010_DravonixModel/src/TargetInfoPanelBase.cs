namespace Dravonix.Model
{
    using System.Windows;
    using System.Windows.Input;
    using IXMETRA;

    /// <summary>
    /// Operates as the base for the Target Info Panel.
    /// </summary>
    public class TargetInfoPanelBase : BaseViewModel
    {
        #region Private Fields

        /// <summary>
        /// Page of target information that is ative at this moment.
        /// </summary>
        private int page;

        /// <summary>
        /// Current traffic light status of the target information.
        /// </summary>
        private TrafficLightStatus targetModeStatus;

        /// <summary>
        /// Container of target info of target 1.
        /// </summary>
        private TargetInfoBase target1;

        /// <summary>
        /// Container of target info of target 2.
        /// </summary>
        private TargetInfoBase target2;

        /// <summary>
        /// Container of target info of target 3.
        /// </summary>
        private TargetInfoBase target3;

        /// <summary>
        /// Container of target info of target 4.
        /// </summary>
        private TargetInfoBase target4;

        /// <summary>
        /// Container of target info of target 5.
        /// </summary>
        private TargetInfoBase target5;

        /// <summary>
        /// Container of target info of target 6.
        /// </summary>
        private TargetInfoBase target6;

        /// <summary>
        /// Command representing when the user selects target 1 to view/edit information.
        /// </summary>
        private ICommand editTarget1;

        /// <summary>
        /// Command representing when the user selects target 2 to view/edit information.
        /// </summary>
        private ICommand editTarget2;

        /// <summary>
        /// Command representing when the user selects target 3 to view/edit information.
        /// </summary>
        private ICommand editTarget3;

        /// <summary>
        /// Command representing when the user selects target 4 to view/edit information.
        /// </summary>
        private ICommand editTarget4;

        /// <summary>
        /// Command representing when the user selects target 5 to view/edit information.
        /// </summary>
        private ICommand editTarget5;

        /// <summary>
        /// Command representing when the user selects target 6 to view/edit information.
        /// </summary>
        private ICommand editTarget6;

        /// <summary>
        /// Command representing when the user selects to move to the next page.
        /// </summary>
        private ICommand toNextPage;

        /// <summary>
        /// Command representing when the user selects to move to the previous page.
        /// </summary>
        private ICommand toPrevPage;

        #endregion

        #region Public Construction

        /// <summary>
        /// Initializes a new instance of the TargetInfoPanelBase class.
        /// </summary>
        public TargetInfoPanelBase()
        {
            // Pages are counted from 1.
            page = 1;
            // Starts OK. TargetInfoPanelModel.Update recomputes it from the worker status.
            targetModeStatus = TrafficLightStatus.OK;
            // All six target slots exist from the start, so the panel always has six containers to
            // bind, however many targets are known.
            target1 = new TargetInfoBase();
            target2 = new TargetInfoBase();
            target3 = new TargetInfoBase();
            target4 = new TargetInfoBase();
            target5 = new TargetInfoBase();
            target6 = new TargetInfoBase();
            // These commands have no action of their own. TargetInfoPanelModel replaces them
            // through the setters with commands that carry a target number or the page logic.
            editTarget1 = new ActionCommand();
            editTarget2 = new ActionCommand();
            editTarget3 = new ActionCommand();
            editTarget4 = new ActionCommand();
            editTarget5 = new ActionCommand();
            editTarget6 = new ActionCommand();
            toNextPage = new ActionCommand();
            toPrevPage = new ActionCommand();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets page of target information that is ative at this moment.
        /// </summary>
        public int Page
        {
            get { return page; }
            // Any int is accepted. Keeping the page between 1 and the page count is left to the
            // page commands in TargetInfoPanelModel.
            set { UpdateStruct(ref page, value); }
        }

        /// <summary>
        /// Gets or sets current traffic light status of the target information.
        /// </summary>
        public TrafficLightStatus TargetModeStatus
        {
            get { return targetModeStatus; }
            set { UpdateEnum(ref targetModeStatus, value); }
        }

        /// <summary>
        /// Gets or sets container of target info of target 1.
        /// </summary>
        public TargetInfoBase Target1
        {
            get { return target1; }
            // Once TargetInfoPanelModel is built, it keeps its own reference to each target.
            // Replacing a target through this setter leaves that reference on the old object, so
            // later updates would not reach the bound one.
            set { UpdateNoCheck(ref target1, value); }
        }

        /// <summary>
        /// Gets or sets container of target info of target 2.
        /// </summary>
        public TargetInfoBase Target2
        {
            get { return target2; }
            set { UpdateNoCheck(ref target2, value); }
        }

        /// <summary>
        /// Gets or sets container of target info of target 3.
        /// </summary>
        public TargetInfoBase Target3
        {
            get { return target3; }
            set { UpdateNoCheck(ref target3, value); }
        }

        /// <summary>
        /// Gets or sets container of target info of target 4.
        /// </summary>
        public TargetInfoBase Target4
        {
            get { return target4; }
            set { UpdateNoCheck(ref target4, value); }
        }

        /// <summary>
        /// Gets or sets container of target info of target 5.
        /// </summary>
        public TargetInfoBase Target5
        {
            get { return target5; }
            set { UpdateNoCheck(ref target5, value); }
        }

        /// <summary>
        /// Gets or sets container of target info of target 6.
        /// </summary>
        public TargetInfoBase Target6
        {
            get { return target6; }
            set { UpdateNoCheck(ref target6, value); }
        }

        /// <summary>
        /// Gets or sets command representing when the user selects target 1 to view/edit information.
        /// </summary>
        public ICommand EditTarget1
        { 
            get { return editTarget1; }
            // The same holds for the commands. TargetInfoPanelModel flips IsAllowed on its own
            // references, not on whatever these properties hold later.
            set { UpdateNoCheck(ref editTarget1, value); }
        }

        /// <summary>
        /// Gets or sets command representing when the user selects target 2 to view/edit information.
        /// </summary>
        public ICommand EditTarget2
        {
            get { return editTarget2; }
            set { UpdateNoCheck(ref editTarget2, value); }
        }

        /// <summary>
        /// Gets or sets command representing when the user selects target 3 to view/edit information.
        /// </summary>
        public ICommand EditTarget3
        {
            get { return editTarget3; }
            set { UpdateNoCheck(ref editTarget3, value); }
        }

        /// <summary>
        /// Gets or sets command representing when the user selects target 4 to view/edit information.
        /// </summary>
        public ICommand EditTarget4
        {
            get { return editTarget4; }
            set { UpdateNoCheck(ref editTarget4, value); }
        }

        /// <summary>
        /// Gets or sets command representing when the user selects target 5 to view/edit information.
        /// </summary>
        public ICommand EditTarget5
        {
            get { return editTarget5; }
            set { UpdateNoCheck(ref editTarget5, value); }
        }

        /// <summary>
        /// Gets or sets command representing when the user selects target 6 to view/edit information.
        /// </summary>
        public ICommand EditTarget6
        {
            get { return editTarget6; }
            set { UpdateNoCheck(ref editTarget6, value); }
        }

        /// <summary>
        /// Gets or sets command representing when the user selects to move to the next page.
        /// </summary>
        public ICommand ToNextPage
        {
            get { return toNextPage; }
            set { UpdateNoCheck(ref toNextPage, value); }
        }

        /// <summary>
        /// Gets or sets command representing when the user selects to move to the previous page.
        /// </summary>
        public ICommand ToPrevPage
        {
            get { return toPrevPage; }
            set { UpdateNoCheck(ref toPrevPage, value); }
        }

        #endregion
    }
}
