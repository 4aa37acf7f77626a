/*
 * Holds the state behind a configuration screen with five pages (IMU, heading, motion, target,
 * vessel) and an NMEA input panel, all exposed as bindable properties. The constructor creates the
 * sub-page models and one ActionCommand per page button. Invoking a page command runs the matching
 * virtual OnXPage handler. That handler makes its page Visible, collapses the other four and
 * disables only its own button. The Reconnect, Apply and Revert commands are not created here, so
 * they stay null until a caller assigns them through their setters. The shutdown command raises
 * ShutDownClick with this instance as sender.
 */
using System;
using IXMETRA;
using Dravonix.Work;
using System.Windows.Input;
using System.Windows;

namespace Dravonix.Model
{
    /// <summary>
    /// A common base element for Config views in the Dravonix System.
    /// </summary>
    public class ConfigBase : BaseViewModel
    {
        #region Commands

        // all command variables..
        #region Command variables...

        ActionCommand imuPage;
        /// <summary>
        /// These page-switch and shutdown commands are each built once in the constructor around
        /// one handler. They have no setters, so the exposed properties return the same instances
        /// for the life of the object.
        /// </summary>
        ActionCommand headingPage;
        ActionCommand motionPage;
        ActionCommand targetPage;
        ActionCommand vesselPage;
        ActionCommand shutDown;

        /// <summary>
        /// Unlike the page commands, these three are never created in this class. They start null
        /// and are supplied by the owner of this model through the ReConnectPorts, Apply and Revert
        /// setters.
        /// </summary>
        ICommand reconnectPorts;
        ICommand applyConfig;
        ICommand revertConfig;

        #endregion

        // ..and all exposed commands

        #region Exposed commands
        /// <summary>
        /// "Valid commands" for reconnect
        /// </summary>
        public ICommand ReConnectPorts
        {
            get { return reconnectPorts; }
            // The third argument is the property's own name as text, so renaming the property also
            // means changing this string. The same holds for every setter below.
            set { UpdateNoCheck<ICommand>(ref reconnectPorts, value, "ReConnectPorts"); }
        }
        /// <summary>
        /// "Valid commands" for applying changes
        /// </summary>
        public ICommand Apply
        {
            get { return applyConfig; }
            set { UpdateNoCheck<ICommand>(ref applyConfig, value, "Apply"); }
        }
        /// <summary>
        /// "Valid commands" for revert
        /// </summary>
        public ICommand Revert
        {
            get { return revertConfig; }
            set { UpdateNoCheck<ICommand>(ref revertConfig, value, "Revert"); }
        }
        
        /// <summary>
        /// The IMU page button binds here, and invoking it runs OnIMUPage.
        /// </summary>
        public ICommand IMUPage
        {
            get { return imuPage; }
        }
        public ICommand HeadingPage
        {
            get { return headingPage; }
        }
        public ICommand MotionPage
        {
            get { return motionPage; }
        }
        public ICommand TargetPage
        {
            get { return targetPage; }
        }
        public ICommand VesselPage
        {
            get { return vesselPage; }
        }

        /// <summary>
        /// The handler is virtual so a derived model can add work on page selection. An override
        /// that skips the base call must set all five visibilities and button flags itself, or more
        /// than one page can stay visible.
        /// </summary>
        protected virtual void OnIMUPage()
        {
            // Exactly one page ends Visible and the others use Collapsed, which gives up their
            // layout space. The constructor uses Hidden instead, which keeps it.
            IMUPageVisibility = Visibility.Visible;
            HeadingPageVisibility = Visibility.Collapsed;
            MotionPageVisibility = Visibility.Collapsed;
            TargetPageVisibility = Visibility.Collapsed;
            VesselPageVisibility = Visibility.Collapsed;
            // The NMEA input panel belongs to the IMU page: only this handler shows it, and the
            // other four handlers collapse it. Every handler reads NMEAInput, so that property
            // must be non-null whenever a page command runs.
            NMEAInput.Visibility = Visibility.Visible;
            // The active page's button is disabled so it cannot be reselected, and the other four
            // are re-enabled. For example, going from Heading to IMU turns IMU off and Heading
            // back on.
            IMUPageButtonEnabled = false;
            HeadingPageButtonEnabled = true;
            MotionPageButtonEnabled = true;
            TargetPageButtonEnabled = true;
            VesselPageButtonEnabled = true;
        }
        /// <summary>
        /// Follows the same pattern as OnIMUPage, with Heading as the only visible page and the
        /// NMEA panel collapsed.
        /// </summary>
        protected virtual void OnHeadingPage()
        {
            IMUPageVisibility = Visibility.Collapsed;
            HeadingPageVisibility = Visibility.Visible;
            MotionPageVisibility = Visibility.Collapsed;
            TargetPageVisibility = Visibility.Collapsed;
            VesselPageVisibility = Visibility.Collapsed;
            NMEAInput.Visibility = Visibility.Collapsed;
            IMUPageButtonEnabled = true;
            HeadingPageButtonEnabled = false;
            MotionPageButtonEnabled = true;
            TargetPageButtonEnabled = true;
            VesselPageButtonEnabled = true;
        }
        protected virtual void OnMotionPage()
        {
            IMUPageVisibility = Visibility.Collapsed;
            HeadingPageVisibility = Visibility.Collapsed;
            MotionPageVisibility = Visibility.Visible;
            TargetPageVisibility = Visibility.Collapsed;
            VesselPageVisibility = Visibility.Collapsed;
            NMEAInput.Visibility = Visibility.Collapsed;
            IMUPageButtonEnabled = true;
            HeadingPageButtonEnabled = true;
            MotionPageButtonEnabled = false;
            TargetPageButtonEnabled = true;
            VesselPageButtonEnabled = true;
        }
        protected virtual void OnTargetPage()
        {
            IMUPageVisibility = Visibility.Collapsed;
            HeadingPageVisibility = Visibility.Collapsed;
            MotionPageVisibility = Visibility.Collapsed;
            TargetPageVisibility = Visibility.Visible;
            VesselPageVisibility = Visibility.Collapsed;
            NMEAInput.Visibility = Visibility.Collapsed;
            IMUPageButtonEnabled = true;
            HeadingPageButtonEnabled = true;
            MotionPageButtonEnabled = true;
            TargetPageButtonEnabled = false;
            VesselPageButtonEnabled = true;
        }
        /// <summary>
        /// Vessel is the last of the five handlers. Each one writes all ten page flags plus the
        /// NMEA visibility, so the result never depends on which page was shown before.
        /// </summary>
        protected virtual void OnVesselPage()
        {
            IMUPageVisibility = Visibility.Collapsed;
            HeadingPageVisibility = Visibility.Collapsed;
            MotionPageVisibility = Visibility.Collapsed;
            TargetPageVisibility = Visibility.Collapsed;
            VesselPageVisibility = Visibility.Visible;
            NMEAInput.Visibility = Visibility.Collapsed;
            IMUPageButtonEnabled = true;
            HeadingPageButtonEnabled = true;
            MotionPageButtonEnabled = true;
            TargetPageButtonEnabled = true;
            VesselPageButtonEnabled = false;
        }

        /// <summary>
        /// Fired when the shutdown-button has been clicked.
        /// </summary>
        public event EventHandler ShutDownClick;

        /// <summary>
        /// Raises ShutDownClick through Utility.FireHandler. Within this class the only caller is
        /// OnShutdown, which passes this instance as sender.
        /// </summary>
        protected void OnShutDownClick(object sender)
        {
            Utility.FireHandler(ShutDownClick, sender);
        }


        /// <summary>
        /// The constructor sets IMU as the starting page and gives the text and selection fields
        /// non-null defaults. It leaves IdentLD6, IdentRegular and the reconnect, apply and revert
        /// commands null.
        /// </summary>
        public ConfigBase()
        {
            // The sub-page models are created first so that NMEAInput already holds an instance
            // when any page handler touches it.
            nmeaInput = new NMEAInputBase();
            headingConfig = new HeadingConfigBase();
            motionConfig = new MotionConfigBase();
            targetConfig = new TargetConfigTabBase();
            vesselConfig = new VesselConfigTabBase();

            // A subclass override of a page handler is what its command runs, because the
            // delegates are built from virtual methods.
            shutDown = new ActionCommand(IXMETRA.Action.Create(OnShutdown));
            imuPage = new ActionCommand(IXMETRA.Action.Create(OnIMUPage));
            headingPage = new ActionCommand(IXMETRA.Action.Create(OnHeadingPage));
            motionPage = new ActionCommand(IXMETRA.Action.Create(OnMotionPage));
            targetPage = new ActionCommand(IXMETRA.Action.Create(OnTargetPage));
            vesselPage = new ActionCommand(IXMETRA.Action.Create(OnVesselPage));
            // Ident gets an empty model, and the host strings and error text start as empty
            // strings rather than null. The receiver type starts as LD5.
            ident = new TextBoxModel();
            imuHost = "";
            imuLBandHost = "";
            receiverType = ReceiverType.LD5;
            errorText = "";
            // This field backs IOParamEditEnabled, so I/O parameter editing starts allowed.
            enabled = true;

            // Apply and Revert start in their normal form, and all three Disabled variants,
            // including the reconnect one, start Hidden.
            revertButtonVisibility = Visibility.Visible;
            applyButtonVisibility = Visibility.Visible;
            applyButtonDisabledVisibility = Visibility.Hidden;
            revertButtonDisabledVisibility = Visibility.Hidden;
            reConnectButtonDisabledVisibility = Visibility.Hidden;

            // IMU starts Visible and the rest start Hidden. The first page command switches the
            // others to Collapsed, so layout can change as well as which page shows. The LD6 IMU
            // page starts Hidden, and no page handler in this class changes it.
            imuLD6PageVisibility = Visibility.Hidden;
            imuPageVisibility = Visibility.Visible;
            headingPageVisibility = Visibility.Hidden;
            motionPageVisibility = Visibility.Hidden;
            targetPageVisibility = Visibility.Hidden;
            vesselPageVisibility = Visibility.Hidden;


            // All five page buttons start enabled, including IMU although its page already shows.
            // The one-disabled-button state begins only after the first page command runs.
            headingPageButtonEnabled = true;
            imuPageButtonEnabled = true;
            motionPageButtonEnabled = true;
            targetPageButtonEnabled = true;
            vesselPageButtonEnabled = true;

            // This flag starts false and has no setter visible outside derived classes.
            HideExtendedCOMParams = false;
        }
        
        #endregion

        #endregion

        #region View mode/page
        
        /// <summary>
        /// Revert and Apply each have a normal and a Disabled visibility, while reconnect has only
        /// the Disabled one.
        /// </summary>
        Visibility revertButtonVisibility;
        Visibility applyButtonVisibility;
        Visibility applyButtonDisabledVisibility;
        Visibility revertButtonDisabledVisibility;
        Visibility reConnectButtonDisabledVisibility;

        /// <summary>
        /// The LD6 IMU visibility sits apart from the five page switches and keeps whatever value
        /// was last assigned to it.
        /// </summary>
        Visibility imuLD6PageVisibility;
        Visibility imuPageVisibility;
        Visibility headingPageVisibility;
        Visibility motionPageVisibility;
        Visibility targetPageVisibility;
        Visibility vesselPageVisibility;

        /// <summary>
        /// Page handlers write these five flags so that, after any page command, exactly one of
        /// them is false.
        /// </summary>
        bool headingPageButtonEnabled;
        bool imuPageButtonEnabled;
        bool motionPageButtonEnabled;
        bool targetPageButtonEnabled;
        bool vesselPageButtonEnabled;

        /// <summary>
        /// The sub-page models are created in the constructor and can later be replaced only
        /// through their property setters.
        /// </summary>
        NMEAInputBase nmeaInput;

        HeadingConfigBase headingConfig;

        MotionConfigBase motionConfig;

        TargetConfigTabBase targetConfig;

        VesselConfigTabBase vesselConfig;

        /// <summary>
        /// This is the private target of the ShutDown command. It forwards to OnShutDownClick with
        /// this instance as the sender.
        /// </summary>
        private void OnShutdown()
        {
            OnShutDownClick(this);
        }

        public ICommand ShutDown
        {
            get { return shutDown; }
        }

        #region View config item

        /// <summary>
        /// ident starts as an empty TextBoxModel, while identLD6 and identRegular stay null until
        /// they are set.
        /// </summary>
        TextBoxModel ident;
        TextBoxModel identLD6;
        TextBoxModel identRegular;
        /// <summary>
        /// Some backing fields differ in name from their properties: imuHost backs Host,
        /// imuLBandHost backs HostLBand, and enabled backs IOParamEditEnabled.
        /// </summary>
        string imuHost;
        string imuLBandHost;
        ReceiverType receiverType;
        string errorText;
        bool enabled;

        public TextBoxModel Ident
        {
            get
            {
                return ident;
            }
            set
            {
                // The three TextBoxModel properties go through UpdateNoCheck. The string, enum and
                // bool properties use UpdateString, UpdateEnum and UpdateStruct, chosen by field
                // type.
                this.UpdateNoCheck<TextBoxModel>(ref ident, value, "Ident");
            }
        }

        public TextBoxModel IdentRegular
        {
            get
            {
                return identRegular;
            }
            set
            {
                this.UpdateNoCheck<TextBoxModel>(ref identRegular, value, "IdentRegular");
            }
        }

        public TextBoxModel IdentLD6
        {
            get
            {
                return identLD6;
            }
            set
            {
                this.UpdateNoCheck<TextBoxModel>(ref identLD6, value, "IdentLD6");
            }
        }

        public string Host
        {
            get
            {
                return imuHost;
            }
            set
            {
                UpdateString(ref imuHost, value, "Host");
            }
        }

        public string HostLBand
        {
            get
            {
                return imuLBandHost;
            }
            set
            {
                UpdateString(ref imuLBandHost, value, "HostLBand");
            }
        }

        public ReceiverType ReceiverType
        {
            get
            {
                return receiverType;
            }
            set
            {
                // ReceiverType uses UpdateEnum, like the Visibility properties, because the field
                // is an enum.
                UpdateEnum(ref receiverType, value, "ReceiverType");
            }
        }

        public string ErrorText
        {
            get
            {
                return errorText;
            }
            set
            {
                UpdateString(ref errorText, value, "ErrorText");
            }
        }

        public bool IOParamEditEnabled
        {
            get
            {
                // The value is stored in the field named enabled and is independent of the five
                // page button flags.
                return enabled;
            }
            set
            {
                UpdateStruct(ref enabled, value, "IOParamEditEnabled");
            }
        }

        #endregion

        #region ConfigTemplate view 

        /// <summary>
        /// Button collections
        /// </summary>
        public Visibility RevertButtonVisibility
        {
            get
            {
                return revertButtonVisibility;
            }
            set
            {
                // Each button visibility can be set on its own; nothing here keeps a normal
                // visibility and its Disabled counterpart opposite to each other.
                UpdateEnum(ref revertButtonVisibility, value, "RevertButtonVisibility");
            }
        }

        public Visibility ApplyButtonVisibility
        {
            get
            {
                return applyButtonVisibility;
            }
            set
            {
                UpdateEnum(ref applyButtonVisibility, value, "ApplyButtonVisibility");
            }
        }

        public Visibility ReConnectButtonDisabledVisibility
        {
            get
            {
                return reConnectButtonDisabledVisibility;
            }
            set
            {
                UpdateEnum(ref reConnectButtonDisabledVisibility, value, "ReConnectButtonDisabledVisibility");
            }
        }

        public Visibility ApplyButtonDisabledVisibility
        {
            get
            {
                return applyButtonDisabledVisibility;
            }
            set
            {
                UpdateEnum(ref applyButtonDisabledVisibility, value, "ApplyButtonDisabledVisibility");
            }
        }

        public Visibility RevertButtonDisabledVisibility
        {
            get
            {
                return revertButtonDisabledVisibility;
            }
            set
            {
                UpdateEnum(ref revertButtonDisabledVisibility, value, "RevertButtonDisabledVisibility");
            }
        }

        /// <summary>
        /// This page is not part of the five-page switch, and no handler in this class touches it.
        /// </summary>
        public Visibility IMULD6PageVisibility
        {
            get
            {
                return imuLD6PageVisibility;
            }
            set
            {
                UpdateEnum(ref imuLD6PageVisibility, value, "IMULD6PageVisibility");
            }
        }

        public Visibility IMUPageVisibility
        {
            get
            {
                return imuPageVisibility;
            }
            set
            {
                // Every page handler writes this value. Setting it directly skips the
                // button-enabled and NMEA panel updates that the handlers make in the same step.
                UpdateEnum(ref imuPageVisibility, value, "IMUPageVisibility");
            }
        }

        public Visibility HeadingPageVisibility
        {
            get
            {
                return headingPageVisibility;
            }
            set
            {
                UpdateEnum(ref headingPageVisibility, value, "HeadingPageVisibility");
            }
        }

        public Visibility MotionPageVisibility
        {
            get
            {
                return motionPageVisibility;
            }
            set
            {
                UpdateEnum(ref motionPageVisibility, value, "MotionPageVisibility");
            }
        }
        public Visibility TargetPageVisibility
        {
            get
            {
                return targetPageVisibility;
            }
            set
            {
                UpdateEnum(ref targetPageVisibility, value, "TargetPageVisibility");
            }
        }
        public Visibility VesselPageVisibility
        {
            get
            {
                return vesselPageVisibility;
            }
            set
            {
                UpdateEnum(ref vesselPageVisibility, value, "VesselPageVisibility");
            }
        }

        public bool HeadingPageButtonEnabled
        {
            get
            {
                return headingPageButtonEnabled;
            }
            set
            {
                UpdateStruct(ref headingPageButtonEnabled, value, "HeadingPageButtonEnabled");
            }
        }

        public bool IMUPageButtonEnabled
        {
            get
            {
                return imuPageButtonEnabled;
            }
            set
            {
                UpdateStruct(ref imuPageButtonEnabled, value, "IMUPageButtonEnabled");
            }
        }

        public bool MotionPageButtonEnabled
        {
            get
            {
                return motionPageButtonEnabled;
            }
            set
            {
                UpdateStruct(ref motionPageButtonEnabled, value, "MotionPageButtonEnabled");
            }
        }
        public bool TargetPageButtonEnabled
        {
            get
            {
                return targetPageButtonEnabled;
            }
            set
            {
                UpdateStruct(ref targetPageButtonEnabled, value, "TargetPageButtonEnabled");
            }
        }

        public bool VesselPageButtonEnabled
        {
            get
            {
                return vesselPageButtonEnabled;
            }
            set
            {
                UpdateStruct(ref vesselPageButtonEnabled, value, "VesselPageButtonEnabled");
            }
        }


        /// <summary>
        /// Configuration pages
        /// </summary>
        public NMEAInputBase NMEAInput
        {
            get
            {
                return nmeaInput;
            }
            set
            {
                // The page handlers set Visibility on whatever model is assigned here, so a
                // replacement takes over the IMU-only showing and hiding and must not be null.
                this.UpdateNoCheck<NMEAInputBase>(ref nmeaInput, value, "NMEAInput");
            }
        }

        public HeadingConfigBase HeadingConfig
        {
            get
            {
                return headingConfig;
            }
            set
            {
                // Each sub-page setter replaces the whole model, so state held in the previous
                // instance is not carried over.
                this.UpdateNoCheck<HeadingConfigBase>(ref headingConfig, value, "HeadingConfig");
            }
        }

        public MotionConfigBase MotionConfig
        {
            get
            {
                return motionConfig;
            }
            set
            {
                this.UpdateNoCheck<MotionConfigBase>(ref motionConfig, value, "MotionConfig");
            }
        }

        public TargetConfigTabBase TargetConfig
        {
            get
            {
                return targetConfig;
            }
            set
            {
                this.UpdateNoCheck<TargetConfigTabBase>(ref targetConfig, value, "TargetConfig");
            }
        }

        public VesselConfigTabBase VesselConfig
        {
            get
            {
                return vesselConfig;
            }
            set
            {
                this.UpdateNoCheck<VesselConfigTabBase>(ref vesselConfig, value, "VesselConfig");
            }
        }

        #endregion ConfigTemplate view

        #endregion View logic

        // last to allow closer inspection..
        #region Hide component params

        protected bool HideExtendedCOMParams { get; set; }

        #endregion


    }
}
