/*
 * Holds the editable state for a motion settings view: three text boxes for minimum speed, maximum
 * speed and track plot radius, a plot range and a plot interval, error text, apply, revert and
 * shutdown commands, and the overlays shown when apply or revert is unavailable. The constructor
 * subscribes to each text box's PropertyChanged event and passes the event's property name to
 * FireChange on this object. Listeners on this model therefore hear about edits made inside the
 * boxes. Derived classes replace the commands through the setters and drive the remaining values.
 */
using System;
using System.Windows;
using System.Windows.Input;
using IXMETRA;

namespace Dravonix.Model
{
    public class MotionConfigBase : BaseViewModel
    {
        #region Variables
        /// <summary>
        /// Neither overlay field is set in the constructor, so both start at default(Visibility),
        /// which is Visible.
        /// </summary>
        private Visibility revertButtonDisabledVisibility;
        private Visibility applyButtonDisabledVisibility;
        private ICommand shutDown;
        private ICommand apply;
        private ICommand revert;

        private BubblePlotRange plotRange;
        private BubblePlotInterval plotInterval;

        /// <summary>
        /// This starts as null until a setter assigns it.
        /// </summary>
        private String errorText;

        private TextBoxModel vesselMinSpeedText;
        private TextBoxModel vesselMaxSpeedText;
        private TextBoxModel trackPlotRadiusText;
        #endregion

        #region Constructors
		/// <summary>
		/// Constructor which instantiates the commands and text boxes and forwards
		/// the text boxes' property changes.
		/// </summary>
        public MotionConfigBase()
        {
            // These commands carry no action. The ShutDown, Apply and Revert setters are where
            // other commands get assigned.
            this.shutDown = new ActionCommand();
            this.apply = new ActionCommand();
            this.revert = new ActionCommand();

            // These are the starting selections before any settings are loaded.
            this.plotRange = BubblePlotRange.Zero;
            this.plotInterval = BubblePlotInterval.s5;

            this.vesselMinSpeedText = new TextBoxModel();
            this.vesselMaxSpeedText = new TextBoxModel();
            this.trackPlotRadiusText = new TextBoxModel();

            // Handlers are attached only to the three boxes created here. A box assigned later
            // through a setter gets no handler from this class.
            this.vesselMinSpeedText.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(vesselMinSpeedText_PropertyChanged);
            this.vesselMaxSpeedText.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(vesselMaxSpeedText_PropertyChanged);
            this.trackPlotRadiusText.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(trackPlotRadiusText_PropertyChanged);
        }
        #endregion

        #region Properties
        private void trackPlotRadiusText_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Forwards the box's own property name, such as "Text", not "TrackPlotRadiusText". The
            // other two handlers do the same, so the name alone does not show which box changed.
            FireChange(e.PropertyName);
        }

        private void vesselMaxSpeedText_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            FireChange(e.PropertyName);
        }

        private void vesselMinSpeedText_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            FireChange(e.PropertyName);
        }

        public TextBoxModel VesselMinSpeedText
        {
            get { return vesselMinSpeedText; }

            set
            {
                UpdateNoCheck(ref vesselMinSpeedText, value, "VesselMinSpeedText");
            }
        }

        public TextBoxModel VesselMaxSpeedText
        {
            get { return vesselMaxSpeedText; }

            set
            {
                UpdateNoCheck(ref vesselMaxSpeedText, value, "VesselMaxSpeedText");
            }
        }

        public TextBoxModel TrackPlotRadiusText
        {
            get { return trackPlotRadiusText; }

            set
            {
                UpdateNoCheck(ref trackPlotRadiusText, value, "TrackPlotRadiusText");
            }
        }

        public BubblePlotRange PlotRange
        {
            get { return plotRange; }
            set { UpdateEnum(ref plotRange, value, "PlotRange"); }
        }

        public BubblePlotInterval PlotInterval
        {
            get { return plotInterval; }
            set { UpdateEnum(ref plotInterval, value, "PlotInterval"); }
        }

        public String ErrorText
        {
            get { return errorText; }
            set { UpdateString(ref errorText, value, "ErrorText"); }
        }

        public Visibility RevertButtonDisabledVisibility
        {
            get { return revertButtonDisabledVisibility; }

            set
            {
                UpdateEnum(ref revertButtonDisabledVisibility, value, "RevertButtonDisabledVisibility");
            }
        }

        public Visibility ApplyButtonDisabledVisibility
        {
            get { return applyButtonDisabledVisibility; }

            set
            {
                UpdateEnum(ref applyButtonDisabledVisibility, value, "ApplyButtonDisabledVisibility");
            }
        }

        public ICommand ShutDown
        {
            get { return shutDown; }

            set
            {
                UpdateNoCheck(ref shutDown, value, "ShutDown");
            }
        }

        public ICommand Apply
        {
            get { return apply; }

            set
            {
                UpdateNoCheck(ref apply, value, "Apply");
            }
        }

        public ICommand Revert
        {
            get { return revert; }

            set
            {
                UpdateNoCheck(ref revert, value, "Revert");
            }
        }
        #endregion
    }
}
