/*
 * Backs the configuration screen. It owns the models for the NMEA input, heading, motion, target
 * and vessel pages, tracks the edited receiver hosts, receiver type and identifier against the
 * worker's saved UserConfig, and switches which page is visible. Property edits reach
 * ConfigModel_PropertyChanged, which rebuilds the IOSystemParam values, sets the error text and
 * enables Apply and Revert. Apply writes a new UserConfig and port settings to the worker and
 * saves them; Revert reloads the saved params through Update(false). The isUpdating flag must be
 * raised around any property writes made by code, so the change handler does not treat them as
 * user edits.
 */
using System;
using System.Windows;
using Dravonix.Work;
using IXMETRA;

namespace Dravonix.Model
{
    public class ConfigModel : ConfigBase
    {
        /// <summary>
        /// True while code rather than the user is writing properties; ConfigModel_PropertyChanged
        /// returns at once while it is set.
        /// </summary>
        bool isUpdating;
        IWorker worker;
        /// <summary>
        /// Edited connection settings for the main and L-band receivers, compared by host against
        /// the worker's saved IOParam and IOParamLBand.
        /// </summary>
        IOSystemParam param;
        IOSystemParam paramLBand;
        ActionCommand reConnectPorts;
        ActionCommand applyConfig;
        ActionCommand revertConfig;
        NMEAInputModel nmeaInput;
        HeadingConfigModel headingConfig;
        MotionConfigModel motionConfig;
        TargetConfigTabModel targetConfig;
        VesselConfigTabModel vesselConfig;

        /// <summary>
        /// The page models are created first so the Update calls reached through SetParam and
        /// SetLBandParam can refresh them. The heading and motion models are given this model's
        /// ShutDown object.
        /// </summary>
        public ConfigModel( IWorker worker )
        {
            // Data settings
            nmeaInput = new NMEAInputModel(worker);
            NMEAInput = nmeaInput;
            headingConfig = new HeadingConfigModel(worker);
            headingConfig.ShutDown = ShutDown;
            HeadingConfig = headingConfig;
            motionConfig = new MotionConfigModel(worker);
            motionConfig.ShutDown = ShutDown;
            MotionConfig = motionConfig;
            targetConfig = new TargetConfigTabModel(worker);
            TargetConfig = targetConfig;
            vesselConfig = new VesselConfigTabModel(worker);
            VesselConfig = vesselConfig;

            // Initialise
            this.worker = worker;
            // With no worker both params start as IOSystemParam.None, and Update stops after
            // filling the host text, before it reads any worker state.
            if ( this.worker == null )
            {
                SetParam( IOSystemParam.None );
                SetLBandParam( IOSystemParam.None );
            }
            else
            {
                SetParam( this.worker.UserConfig.IOParam );
                SetLBandParam( this.worker.UserConfig.IOParamLBand );
            }

            reConnectPorts = new ActionCommand(IXMETRA.Action.Create(OnReconnectPorts));
            applyConfig = new ActionCommand(IXMETRA.Action.Create(OnApplyConfig));
            revertConfig = new ActionCommand(IXMETRA.Action.Create(OnRevertConfig));
            ReConnectPorts = reConnectPorts;
            Apply = applyConfig;
            Revert = revertConfig;
            // Apply starts disabled. Only ConfigModel_PropertyChanged turns it on, after an edit
            // that is valid and differs from the saved settings.
            applyConfig.IsAllowed = false;
            HideExtendedCOMParams = false;
            // Update(false) copies the param hosts into Host and HostLBand without checking them.
            // It runs before the change handlers are attached, so this first fill is not seen as
            // an edit.
            Update(false);
            PropertyChanged += ConfigModel_PropertyChanged;
            // Edits to Ident raise Ident's own event rather than this model's, so changes to its
            // Text are forwarded here to recompute the dirty state.
            Ident.PropertyChanged += Ident_PropertyChanged;

            // OIVE-1244: Addition of LD6 Receiver type. Vis/visibility reduced down to maximise space for RTK
            if (worker != null && worker.LorlerixConfig.IsLD6)
            {
                // An LD6 receiver shows the LD6 IMU page in place of the regular one. The IMU
                // button starts disabled, as OnIMUPage leaves it while that page is showing.
                IMULD6PageVisibility = Visibility.Visible;
                IMUPageVisibility = Visibility.Hidden;
            }
            else
            {
                IMULD6PageVisibility = Visibility.Hidden;
                IMUPageVisibility = Visibility.Visible;
            }
            IMUPageButtonEnabled = false;
            HeadingPageButtonEnabled = true;
        }

        private void Ident_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Text")
                ConfigModel_PropertyChanged(sender, e);
        }

        /// <summary>
        /// Shows the IMU page that suits the receiver type together with the NMEA input, and
        /// collapses the other pages. The IMU button is disabled and every other page button is
        /// enabled.
        /// </summary>
        protected override void OnIMUPage()
        {
            // Decide if we should show the page at all.
            if (worker.LorlerixConfig.IsLD6)
            {
                IMULD6PageVisibility = Visibility.Visible;
            }
            else
            {
                IMUPageVisibility = Visibility.Visible;
            }
            
            NMEAInput.Visibility = Visibility.Visible;
            HeadingPageVisibility = Visibility.Collapsed;
            MotionPageVisibility = Visibility.Collapsed;
            TargetPageVisibility = Visibility.Collapsed;
            VesselPageVisibility = Visibility.Collapsed;

            IMUPageButtonEnabled = false;
            HeadingPageButtonEnabled = true;
            MotionPageButtonEnabled = true;
            TargetPageButtonEnabled = true;
            VesselPageButtonEnabled = true;
        }

        /// <summary>
        /// The LD6 IMU page is collapsed here before the base page switch. The motion, target and
        /// vessel overrides do the same.
        /// </summary>
        protected override void OnHeadingPage()
        {
            IMULD6PageVisibility = Visibility.Collapsed;
            base.OnHeadingPage();
        }

        protected override void OnMotionPage()
        {
            IMULD6PageVisibility = Visibility.Collapsed;
            base.OnMotionPage();
        }

        protected override void OnTargetPage()
        {
            IMULD6PageVisibility = Visibility.Collapsed;
            base.OnTargetPage();

            // When the target page opens with no active target (an ident below 1), target 1 is
            // selected.
            if ( targetConfig.ActiveIdent < 1 )
            {
                targetConfig.SetActive( 1 );
            }
        }

        protected override void OnVesselPage()
        {
            IMULD6PageVisibility = Visibility.Collapsed;
            base.OnVesselPage();
        }

        void OnReconnectPorts()
        {
            worker.ReConnectPorts();
        }

        void OnApplyConfig()
        {
            if ( this.worker == null )
                return;

            // When the receiver type has changed, the param keeps its typed host but takes the
            // default port for the new type. For example, switching to LD6 keeps the host and uses
            // DefaultPortLD6. Only LD7 also rebuilds the L-band param.
            if ( HasRxTypeChanged() )
            {
                if ( ReceiverType == Work.ReceiverType.LD5 )
                {
                    param = IOSystemParam.CreateClientSocket( param.SocketHost, worker.UserConfig.DefaultPortLD5 );
                }
                else
                    if ( ReceiverType == Work.ReceiverType.LD6 )
                    {
                        param = IOSystemParam.CreateClientSocket( param.SocketHost, worker.UserConfig.DefaultPortLD6 );
                    }
                else
                            if ( ReceiverType == Work.ReceiverType.LD7 )
                    {
                        param = IOSystemParam.CreateClientSocket( param.SocketHost, worker.UserConfig.DefaultPortLD7 );
                        paramLBand = IOSystemParam.CreateClientSocket( paramLBand.SocketHost, worker.UserConfig.DefaultPortLD7LBand);
                    }
            }

            // The static client-socket mode is set here, before SetPort below, so it is already in
            // place when the ports are applied.
            if( ReceiverType == Work.ReceiverType.LD5 )
            {
                // Use unchecked COM ports for legacy systems running the Veriport 2.x software package
                StandardIOSystem.UseUncheckedClientSockets = true;
            }
            else
            {
                StandardIOSystem.UseUncheckedClientSockets = false;
            }

            // The changes go into a copy of the current UserConfig, which is handed to the worker
            // and then saved.
            var config = new UserConfig( worker.UserConfig );
            config.ReceiverType = ReceiverType;
            config.Identifier = Ident.Text;
            worker.UpdateConfig( config );
            // LD7 is the only receiver type that is given both the main and the L-band params.
            if ( ReceiverType == Work.ReceiverType.LD7 )
            {
                worker.SetPort( param, paramLBand );
            }
            else
            {
                worker.SetPort( param );
            }
            worker.SaveUserConfig();
            // isUpdating is raised while the button visibilities change, so the change handler
            // does not recompute the state and re-enable Apply.
            isUpdating = true;
            applyConfig.IsAllowed = false;

            ApplyButtonDisabledVisibility         = Visibility.Visible;
            RevertButtonDisabledVisibility        = Visibility.Visible;
            // This reads worker.UserConfig after UpdateConfig, so it reflects the receiver type
            // just applied.
            ReConnectButtonDisabledVisibility     = worker.UserConfig.ReceiverType == Work.ReceiverType.LD5 ? Visibility.Hidden : Visibility.Visible;

            isUpdating = false;
        }

        void OnRevertConfig()
        {
            if ( this.worker == null )
                return;

            // Restores both params from the saved config. Update(false) then overwrites the host
            // text even if the current text is invalid.
            param = worker.UserConfig.IOParam;
            paramLBand = worker.UserConfig.IOParamLBand;
            Update(false);
            isUpdating = true;
            applyConfig.IsAllowed = false;

            ApplyButtonDisabledVisibility         = Visibility.Visible;
            RevertButtonDisabledVisibility        = Visibility.Visible;

            isUpdating = false;
        }

        public void Update()
        {
            Update( true );
        }

        /// <summary>
        /// With checkValid true, Host and HostLBand are overwritten only when their current text is
        /// already a valid address, so an invalid entry the user is still typing is kept. With
        /// false they are always overwritten. The finally block clears isUpdating even if a page
        /// model's Update throws.
        /// </summary>
        void Update( bool checkValid )
        {
            isUpdating = true;
            try
            {
                nmeaInput.Update();
                headingConfig.Update();
                motionConfig.Update();
                targetConfig.Update();
                vesselConfig.Update();

                if ( !checkValid || IsParamValid( Host ) )
                    Host = param.SocketHost;
                if ( !checkValid || IsParamValid( HostLBand ) )
                    HostLBand = paramLBand.SocketHost;
                if ( worker == null )
                    return;

                // Update button states according to worker properties
                ReConnectButtonDisabledVisibility = worker.UserConfig.ReceiverType == Work.ReceiverType.LD5 ? Visibility.Hidden : Visibility.Visible;
                bool isLD6 = worker.LorlerixConfig.IsLD6;
                IOParamEditEnabled = !isLD6;
                RevertButtonVisibility = isLD6 ? Visibility.Hidden : Visibility.Visible;
                ApplyButtonVisibility = isLD6 ? Visibility.Hidden : Visibility.Visible;

                // Ident textbox can't reside in 2x tabs at once. Maintain local persistent copies and configure on User config update
                if(isLD6 && IdentLD6 == null)
                {
                    IdentLD6 = Ident;
                    IdentRegular = null;
                }
                else if (!isLD6 && IdentRegular == null)
                {
                    IdentRegular = Ident;
                    IdentLD6 = null;
                }

                Ident.Text = worker.UserConfig.Identifier;
                ReceiverType = worker.UserConfig.ReceiverType;
                

                if ( ReceiverType == Work.ReceiverType.LD5 )
                {
                    // Use unchecked COM ports for legacy systems running the Veriport 2.x software package
                    StandardIOSystem.UseUncheckedClientSockets = true;
                }
                else
                {
                    StandardIOSystem.UseUncheckedClientSockets = false;
                }
            }
            finally
            {
                isUpdating = false;
            }
        }

        /// <summary>
        /// Rebuilds both params from the typed hosts using the saved ports. Apply is enabled only
        /// when both hosts are valid and something differs from the saved config. Revert is offered
        /// whenever anything differs, even while the input is invalid.
        /// </summary>
        void ConfigModel_PropertyChanged( object sender, System.ComponentModel.PropertyChangedEventArgs e )
        {
            if ( isUpdating )
                return;

            if ( worker == null )
                return;

            param = IOSystemParam.CreateClientSocket( Host, worker.UserConfig.IOParam.SocketPort );
            paramLBand = IOSystemParam.CreateClientSocket( HostLBand, worker.UserConfig.IOParamLBand.SocketPort );
            
            bool isValid = IsParamValid( Host ) && IsParamValid( HostLBand );
            if ( isValid )
            {
                ErrorText = "";
            }
            else
            {
                ErrorText = "Please enter a valid IP address"; // OIVE-1001
            }

            var isDirty = HasParamChanged() || HasLBandParamChanged() || HasRxTypeChanged() || HasIdentChanged();
            var canApply = isValid && isDirty;

            applyConfig.IsAllowed = canApply;
            ApplyButtonDisabledVisibility = canApply     ? Visibility.Hidden : Visibility.Visible;
            RevertButtonDisabledVisibility = isDirty     ? Visibility.Hidden : Visibility.Visible;
        }

        bool HasIdentChanged()
        {
            return string.Compare( Ident.Text, worker.UserConfig.Identifier ) != 0;
        }

        bool HasRxTypeChanged()
        {
            return ReceiverType != worker.UserConfig.ReceiverType;
        }

        bool HasParamChanged()
        {
            return string.Compare( Host, worker.UserConfig.IOParam.SocketHost ) != 0;
        }

        bool HasLBandParamChanged()
        {
            return string.Compare( HostLBand, worker.UserConfig.IOParamLBand.SocketHost ) != 0;
        }

        static bool IsParamValid( string host )
        {
            if ( string.IsNullOrEmpty( host ) )
                return false;

            System.Net.IPAddress address = null;
            if ( System.Net.IPAddress.TryParse( host, out address ) )
            {
                if ( address.ToString() != host )
                    return false; // Need exact format match
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Does nothing when IsTheSame reports no change. Otherwise it stores the new param and
        /// runs Update(true). SetLBandParam does the same for the L-band param.
        /// </summary>
        void SetParam( IOSystemParam value )
        {
            if ( param.IsTheSame( value ) )
                return;

            param = value;
            Update();
        }

        void SetLBandParam( IOSystemParam value )
        {
            if ( paramLBand.IsTheSame( value ) )
                return;

            paramLBand = value;
            Update();
        }

#region // Allow Checkbox and Textbox to work together! Clicking in the textbox clears the via checkbox mode

        /// <summary>
        /// Passes the selection mode to the text fields of each visible page. The IMU pages use
        /// Ident, and the heading, motion and target pages use their own models.
        /// </summary>
        public void SetCurrentCharSelection( bool selectCurrentChar )
        {
            if ( IMUPageVisibility  == Visibility.Visible ||
                 IMULD6PageVisibility == Visibility.Visible)
                Ident.UpdateTextSelection(selectCurrentChar);

            if ( HeadingPageVisibility == Visibility.Visible )
                headingConfig.SetCurrentCharSelection( selectCurrentChar );

            if ( MotionPageVisibility == Visibility.Visible )
                motionConfig.SetCurrentCharSelection( selectCurrentChar );

            if ( TargetPageVisibility == Visibility.Visible )
                targetConfig.SetCurrentCharSelection( selectCurrentChar );
        }

#endregion // Allow Checkbox and Textbox to work together! Clicking in the textbox clears the via checkbox mode

        
#region // Public methods

        /// <summary>
        /// SetActive(id) runs after the page command, so it replaces any default target chosen
        /// while the page was switching.
        /// </summary>
        public void GoToTargetPage( int id )
        {
            // Set the active tab and present the feedback on the Lorlerixition page.
            TargetPage.Execute( null );
            targetConfig.SetActive( id );
        }

        #endregion // Public methods
    }
}
