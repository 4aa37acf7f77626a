/*
 * Edits the motion settings: vessel minimum and maximum speed, track plot radius, and bubble trail
 * range and interval. Each property change runs MotionConfigModel_PropertyChanged, which parses
 * and range-checks the text into the vesselMinSpeed, vesselMaxSpeed and trackPlotRadius fields. It
 * then compares them with the saved UserConfig and enables Apply and Revert. OnApply saves those
 * parsed fields rather than the text, so it relies on the handler having run on the latest input.
 * Update loads the saved values back under the isUpdating guard.
 */
using System;
using System.Linq;
using Dravonix.Work;
using System.Windows;
using IXMETRA;

namespace Dravonix.Model
{
    /// <summary>
    /// Motion page on the Configuration screen
    /// </summary>
    /// <remarks>Original method logic taken from ConfigModel</remarks>
    public class MotionConfigModel : MotionConfigBase
    {
        IWorker worker;

        /// <summary>
        /// Set while code writes properties, so the change handler ignores those writes.
        /// </summary>
        bool isUpdating;
        ActionCommand apply;
        ActionCommand revert;

        /// <summary>
        /// The last values parsed from the text fields; SetConfig saves these values.
        /// </summary>
        double vesselMinSpeed;
        double vesselMaxSpeed;
        double trackPlotRadius;
        BubblePlotRange plotRange;
        BubblePlotInterval plotInterval;


        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="worker">Worker object</param>
        public MotionConfigModel( IWorker worker )
        {
            this.worker = worker;

            apply = new ActionCommand( IXMETRA.Action.Create( OnApply ) );
            revert = new ActionCommand( IXMETRA.Action.Create( OnRevert ) );
            this.Apply = apply;
            this.Revert = revert;
            
            // The handler is attached before Update, but Update raises isUpdating, so the initial
            // fill is not treated as an edit.
            this.PropertyChanged += MotionConfigModel_PropertyChanged;

            Update();
        }

        #region // Operating methods
        
        void OnApply()
        {
            ErrorText = "";
            SetConfig();
            SetApplyAllowed( false );
            SetRevertAllowed( false );
        }

        /// <summary>
        /// Reloads the saved values into the fields. The handler is skipped during Update, so the
        /// error flags are cleared here directly.
        /// </summary>
        void OnRevert()
        {
            ErrorText = "";
            Update();
            SetApplyAllowed( false );
            SetRevertAllowed( false );

            ResetError();
        }

        void ResetError()
        {
            ErrorText = "";
            VesselMinSpeedText.HasError = false;
            VesselMaxSpeedText.HasError = false;
        }

        /// <summary>
        /// Both setters raise isUpdating because changing a button's visibility raises
        /// PropertyChanged, which would otherwise run validation again.
        /// </summary>
        void SetRevertAllowed( bool isAllowed )
        {
            isUpdating = true;
            revert.IsAllowed = isAllowed;
            RevertButtonDisabledVisibility = isAllowed ? Visibility.Hidden : Visibility.Visible;
            isUpdating = false;
        }

        void SetApplyAllowed( bool isAllowed )
        {
            isUpdating = true;
            apply.IsAllowed = isAllowed;
            ApplyButtonDisabledVisibility = isAllowed ? Visibility.Hidden : Visibility.Visible;
            isUpdating = false;
        }

        void SetConfig()
        {
            var config = new UserConfig( worker.UserConfig );
            config.BubbleTrailLength = GetBubbleTrailLength( PlotRange );
            config.BubbleTrailInterval = GetBubbleTrailInterval( PlotInterval );
            config.VesselMinSpeed = vesselMinSpeed;
            config.VesselMaxSpeed = vesselMaxSpeed;
            config.BubbleTrailScaleRadius = trackPlotRadius;

            worker.UpdateConfig( config );
            worker.SaveUserConfig();
        }

        #endregion // Operating methods
        
        #region // Private methods

        void MotionConfigModel_PropertyChanged( object sender, System.ComponentModel.PropertyChangedEventArgs e )
        {
            if ( isUpdating ) return;
            if ( worker == null ) return;

            // Always enable apply if valid, but dirty it off if no change (no UI change)
            bool isChanged = false;
            bool isValid = false;

            // Motion
            // First gather info on dirty or not
            double MinSpeedMax = worker.LorlerixConfig.VesselMinSpeedMax;
            double MaxSpeedMax = worker.LorlerixConfig.VesselMaxSpeedMax;

            bool isMaxValid = false;
            bool isMinValid = false;
            // A local ErrorText collects the message and is copied to the property once, after
            // every check. A later failing check replaces an earlier message.
            string ErrorText = "";

            // When parsing fails, TryParse sets the field to 0 and the value stays invalid.
            if ( double.TryParse( this.VesselMinSpeedText.Text, out vesselMinSpeed ) )
            {
                if ( vesselMinSpeed < 0.0 || vesselMinSpeed > MinSpeedMax )
                    isMinValid = false;
                else
                    isMinValid = true;
            }
            if ( double.TryParse( this.VesselMaxSpeedText.Text, out vesselMaxSpeed ) )
            {
                if ( vesselMaxSpeed < 0.0 || vesselMaxSpeed > MaxSpeedMax )
                    isMaxValid = false;
                else
                    isMaxValid = true;
            }

            // Each speed must lie in its own range. Only when both do is maximum compared with
            // minimum, and equal values fail; for example, min 3.0 with max 3.0 fails.
            if ( !isMinValid && !isMaxValid )
            {
                ErrorText = string.Format( "Please enter a minimum speed in the range [0.0 - {0:F1}]", MinSpeedMax );
                VesselMinSpeedText.HasError = true;
                VesselMaxSpeedText.HasError = true;
            }
            else if ( !isMinValid )
            {
                ErrorText = string.Format( "Please enter a minimum speed in the range [0.0 - {0:F1}]", MinSpeedMax );
                VesselMinSpeedText.HasError = true;
                VesselMaxSpeedText.HasError = false;
            }
            else if ( !isMaxValid )
            {
                ErrorText = string.Format( "Please enter a maximum speed in the range [0.0 - {0:F1}]", MaxSpeedMax );
                VesselMinSpeedText.HasError = false;
                VesselMaxSpeedText.HasError = true;
            }
            else if ( vesselMaxSpeed <= vesselMinSpeed )
            {
                isMaxValid = false;
                isMinValid = false;
                ErrorText = "Maximum must be greater than minimum.";
                VesselMinSpeedText.HasError = true;
                VesselMaxSpeedText.HasError = true;
            }
            else
            {
                isValid = true;
                VesselMinSpeedText.HasError = false;
                VesselMaxSpeedText.HasError = false;
            }

            double trackPlotMaxRadius = worker.LorlerixConfig.TrackPlotMaxScaleRadius;
            bool isTrackPlotRadiusValid = false;
            // The radius must lie between 0.1 and TrackPlotMaxScaleRadius. A radius error replaces
            // any speed message and clears isValid.
            if ( double.TryParse(TrackPlotRadiusText.Text, out trackPlotRadius) )
            {
                if ( trackPlotRadius < 0.1 || trackPlotRadius > trackPlotMaxRadius )
                    isTrackPlotRadiusValid = false;
                else
                    isTrackPlotRadiusValid = true;
            }
            if ( isTrackPlotRadiusValid )
            {
                TrackPlotRadiusText.HasError = false;
            }
            else
            {
                TrackPlotRadiusText.HasError = true;
                ErrorText = string.Format("Please enter a Track Plot radius in the range [0.1 - {0:F1}]", trackPlotMaxRadius);
                isValid = false;
            }

            this.ErrorText = ErrorText;

            // The dirty check compares parsed numbers with the saved ones, so text of 5 against a
            // saved 5.0 counts as unchanged.
            if ( vesselMinSpeed != worker.UserConfig.VesselMinSpeed )
            {
                isChanged = true;
            }
            if ( vesselMaxSpeed != worker.UserConfig.VesselMaxSpeed )
            {
                isChanged = true;
            }
            if ( trackPlotRadius != worker.UserConfig.BubbleTrailScaleRadius )
            {
                isChanged = true;
            }

            plotRange = PlotRange;
            plotInterval = PlotInterval;

            if ( plotRange != GetPlotRange( worker.UserConfig.BubbleTrailLength ) )
                isChanged = true;

            if ( plotInterval != GetPlotInterval( worker.UserConfig.BubbleTrailInterval ) )
                isChanged = true;

            // Update
            SetRevertAllowed( isChanged );
            SetApplyAllowed( isChanged && isValid );
        }

        /// <summary>
        /// Writes the saved values as text with one decimal place and maps the stored trail length
        /// and interval to the enum choices.
        /// </summary>
        public void Update()
        {
            if ( worker == null )
                return;

            isUpdating = true;

            // Motion Configuration
            VesselMinSpeedText.Text = string.Format("{0:F1}", worker.UserConfig.VesselMinSpeed);
            VesselMaxSpeedText.Text = string.Format("{0:F1}", worker.UserConfig.VesselMaxSpeed);
            TrackPlotRadiusText.Text = string.Format("{0:F1}", worker.UserConfig.BubbleTrailScaleRadius);
            PlotRange = GetPlotRange(worker.UserConfig.BubbleTrailLength);
            PlotInterval = GetPlotInterval(worker.UserConfig.BubbleTrailInterval);

            isUpdating = false;

        }

        /// <summary>
        /// Returns the seconds for each interval choice. An unlisted choice gives 5.0, which
        /// matches the s5 fallback in GetPlotInterval.
        /// </summary>
        static double GetBubbleTrailInterval( BubblePlotInterval plotInterval )
        {
            switch ( plotInterval )
            {
            case BubblePlotInterval.s1: return 1.0;
            case BubblePlotInterval.s5: return 5.0;
            case BubblePlotInterval.s10: return 10.0;
            case BubblePlotInterval.s15: return 15.0;
            case BubblePlotInterval.s20: return 20.0;
            case BubblePlotInterval.s25: return 25.0;
            case BubblePlotInterval.s30: return 30.0;
            }
            return 5.0;
        }


        /// <summary>
        /// Returns the bubble count for each range choice. An unlisted choice gives 0, which means
        /// no trail.
        /// </summary>
        static int GetBubbleTrailLength( BubblePlotRange plotRange )
        {
            switch ( plotRange )
            {
            case BubblePlotRange.Zero: return 0;
            case BubblePlotRange.n5: return 5;
            case BubblePlotRange.n10: return 10;
            case BubblePlotRange.n15: return 15;
            }
            return 0;
        }

        /// <summary>
        /// The reverse of GetBubbleTrailInterval, using a tolerance of 0.1 passed to
        /// Number.Compare. A saved interval that matches no choice, such as 12, shows as s5 and
        /// would be saved as 5.0 on the next Apply.
        /// </summary>
        static BubblePlotInterval GetPlotInterval( double value )
        {
            if ( Number.Compare( 1.0, value, 0.1 ) == 0 )
                return BubblePlotInterval.s1;

            if ( Number.Compare( 5.0, value, 0.1 ) == 0 )
                return BubblePlotInterval.s5;

            if ( Number.Compare( 10.0, value, 0.1 ) == 0 )
                return BubblePlotInterval.s10;

            if ( Number.Compare( 15.0, value, 0.1 ) == 0 )
                return BubblePlotInterval.s15;

            if ( Number.Compare( 20.0, value, 0.1 ) == 0 )
                return BubblePlotInterval.s20;

            if ( Number.Compare( 25.0, value, 0.1 ) == 0 )
                return BubblePlotInterval.s25;

            if ( Number.Compare( 30.0, value, 0.1 ) == 0 )
                return BubblePlotInterval.s30;

            return BubblePlotInterval.s5;
        }


        /// <summary>
        /// Saved lengths other than 0, 5, 10 or 15 show as Zero. The handler maps the saved value
        /// the same way, so such a value does not mark the page as changed by itself.
        /// </summary>
        static BubblePlotRange GetPlotRange( int value )
        {
            switch ( value )
            {
            case 0: return BubblePlotRange.Zero;
            case 5: return BubblePlotRange.n5;
            case 10: return BubblePlotRange.n10;
            case 15: return BubblePlotRange.n15;
            }
            return BubblePlotRange.Zero;
        }

#region // Allow Checkbox and Textbox to work together! Clicking in the textbox clears the via checkbox mode

        /// <summary>
        /// Passes the selection mode to every text field on this page.
        /// </summary>
        public void SetCurrentCharSelection( bool selectCurrentChar )
        {
            VesselMinSpeedText.UpdateTextSelection( selectCurrentChar );
            VesselMaxSpeedText.UpdateTextSelection( selectCurrentChar );
            TrackPlotRadiusText.UpdateTextSelection( selectCurrentChar );
        }

#endregion // Allow Checkbox and Textbox to work together! Clicking in the textbox clears the via checkbox mode
       
        #endregion // Private methods
    }
}
