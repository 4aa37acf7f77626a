/*
 * Base view model for a paged set of six target configuration slots with previous and next page
 * commands. Page starts at 1, and the command handlers are empty virtual methods. Paging
 * behaviour, and when each command is allowed, therefore come from a derived class through the two
 * overrides and SetToNextAllowed and SetToPrevAllowed. Every Config slot holds a TargetConfigBase
 * object from construction onward, and each setter replaces its slot through the base model's
 * helpers.
 */
using System;
using System.Windows.Input;
using IXMETRA;

namespace Dravonix.Model
{
    public class TargetConfigTabBase : BaseViewModel
    {

        public TargetConfigTabBase()
        {
            this.page = 1;

            // The delegates target virtual methods, so invoking a command runs the most derived
            // override. This holds even though the delegate is built in the base constructor,
            // before any derived constructor body has run.
            this.toNextPage = new ActionCommand(IXMETRA.Action.Create(new ActionDelegate(this.OnToNextPage)));
            this.toPrevPage = new ActionCommand(IXMETRA.Action.Create(new ActionDelegate(this.OnToPrevPage)));

            //don't expose non existant 0 entries, instead use Current to determine which is selected
            this.config1 = new TargetConfigBase();
            this.config2 = new TargetConfigBase();
            this.config3 = new TargetConfigBase();
            this.config4 = new TargetConfigBase();
            this.config5 = new TargetConfigBase();
            this.config6 = new TargetConfigBase();
        }

        /// <summary>
        /// Sets IsAllowed on the command object that ToNextPage returns. Nothing in this class
        /// calls it, so the command keeps the ActionCommand's initial state until a derived class
        /// does.
        /// </summary>
        protected void SetToNextAllowed(bool allowed)
        {
            this.toNextPage.IsAllowed = allowed;
        }

        protected void SetToPrevAllowed(bool allowed)
        {
            this.toPrevPage.IsAllowed = allowed;
        }

        /// <summary>
        /// Empty by default, so an instance with no overrides accepts the commands and does
        /// nothing.
        /// </summary>
        protected virtual void OnToNextPage() { }
        protected virtual void OnToPrevPage() { }

        public TargetConfigBase Config1
        {
            get
            {
                return this.config1;
            }
            set
            {
                this.UpdateNoCheck<TargetConfigBase>(ref this.config1, value, "Config1");
            }
        }

        public TargetConfigBase Config2
        {
            get
            {
                return this.config2;
            }
            set
            {
                this.UpdateNoCheck<TargetConfigBase>(ref this.config2, value, "Config2");
            }
        }

        public TargetConfigBase Config3
        {
            get
            {
                return this.config3;
            }
            set
            {
                this.UpdateNoCheck<TargetConfigBase>(ref this.config3, value, "Config3");
            }
        }

        public TargetConfigBase Config4
        {
            get
            {
                return this.config4;
            }
            set
            {
                this.UpdateNoCheck<TargetConfigBase>(ref this.config4, value, "Config4");
            }
        }

        public TargetConfigBase Config5
        {
            get
            {
                return this.config5;
            }
            set
            {
                this.UpdateNoCheck<TargetConfigBase>(ref this.config5, value, "Config5");
            }
        }

        public TargetConfigBase Config6
        {
            get
            {
                return this.config6;
            }
            set
            {
                this.UpdateNoCheck<TargetConfigBase>(ref this.config6, value, "Config6");
            }
        }

        /// <summary>
        /// Initialised to 1. This class sets no upper bound and no link between Page and the Config
        /// slots; both are left to derived classes.
        /// </summary>
        public int Page
        {
            get
            {
                return this.page;
            }
            set
            {
                this.UpdateStruct<int>(ref this.page, value, "Page");
            }
        }

        /// <summary>
        /// Exposed only as ICommand, so bindings can execute the commands, but changes to whether
        /// they are allowed go through the two protected setters.
        /// </summary>
        public ICommand ToPrevPage
        {
            get
            {
                return this.toPrevPage;
            }
        }

        public ICommand ToNextPage
        {
            get
            {
                return this.toNextPage;
            }
        }

        //-------------------------------------------
        // data
        //-------------------------------------------

        private TargetConfigBase config1;
        private TargetConfigBase config2;
        private TargetConfigBase config3;
        private TargetConfigBase config4;
        private TargetConfigBase config5;
        private TargetConfigBase config6;
        private int page;
        private ActionCommand toNextPage;
        private ActionCommand toPrevPage;
    }
}
