using System;
using System.Net;
using System.Windows;
using System.Windows.Input;
using Dravonix.Work;
using IXMETRA;
namespace Dravonix.Model
{
    /// <summary>
    /// Edits the heading input settings. Changes stay local until apply writes them to the user
    /// config and the heading port.
    /// </summary>
    public class HeadingConfigModel : HeadingConfigBase
    {
        #region Variables
        IWorker worker;
        IOSystemParam param;
        ActionCommand applyConfig;
        ActionCommand revertConfig;
        ActionCommand enable;
        ActionCommand disable;
        bool isEnabled;

        /// <summary>
        /// Set while the model assigns its own properties, so the change handler does not treat
        /// them as user edits.
        /// </summary>
        bool isUpdating;
        #endregion

        #region Constructors
		/// <summary>
		/// Constructor which takes in IWorker and instantiates all the variables
		/// and ActionCommands using them.  It also checks UserConfig to see if
		/// we have appropriate Heading Input variables to send to Update().
		/// </summary>
		/// <param name="worker">
		/// A IWorker that we use to setup/access most other variables
		/// </param>
        public HeadingConfigModel(IWorker worker)
        {
            this.worker = worker;
            if (this.worker.LorlerixConfig.IsLD6)
            {
                this.HideExtendedControls = true;
            }
            else
            {
                this.HideExtendedControls = false;

            }

            this.applyConfig = new ActionCommand(IXMETRA.Action.Create(OnApplyConfig));
            this.revertConfig = new ActionCommand(IXMETRA.Action.Create(OnRevertConfig));
            this.enable = new ActionCommand(IXMETRA.Action.Create(OnEnable));
            this.disable = new ActionCommand(IXMETRA.Action.Create(OnDisable));

            this.Enable = enable;
            this.Disable = disable;

            this.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(HeadingConfigModel_PropertyChanged);

            // Seeds the edit state before Update so the first Update computes it from the stored
            // enabled state.
            this.IOParamEditEnabled = this.worker.UserConfig.HeadingInputEnabled;

            Update();

            // Both buttons start disabled after Update, because nothing differs from the saved
            // config yet.
            this.applyConfig.IsAllowed = false;
            this.revertConfig.IsAllowed = false;
            this.ApplyButtonDisabledVisibility = Visibility.Visible;
            this.RevertButtonDisabledVisibility = Visibility.Visible;
        }
        #endregion

        #region Actions
		/// <summary>
		/// Callback for a click on apply button in LBandOverlay.  This will
		/// take the data we have arrived at in HeadingConfigModel and places
		/// it into UserConfig and saves it to disk.
		/// </summary>
        void OnApplyConfig()
        {
			//Figure out if we're enabled or not, and set it.
            if (this.isEnabled && IsParamValid())
            {
                // Enabling stays off unless the parameters are valid.
                SetEnabled(true);
            }
            else
            {
                SetEnabled(false);
            }

			//Setup new UserConfig with the values we have from file.
            UserConfig uc = new UserConfig(worker.UserConfig);

            //We'll always set these settings, even when disabled.
            //Makes restarting with this file easier.
                uc.HeadingInputType = this.HeadingType;
                uc.HeadingSourceLD6 = this.HeadingSource;

                // Offset text that does not parse leaves the stored correction unchanged.
                double correction;
                if (double.TryParse(this.OffsetText.Text, out correction))
                {
                    Heading heading = new Heading(correction);
                    // A normalised heading above 359.99 would print as 360.00 with two decimals,
                    // so it is stored as 0.
                    if (heading.Value > 359.99)
                    {
                        uc.HeadingCorrection = 0;
                    }
                    else
                    {
                        uc.HeadingCorrection = heading.Value;
                    }
                }

            //Update the worker's config with our new UserConfig.
            worker.UpdateConfig(uc);

			//Built in support is only for ld6's as they do not support param editing.
			//The [60xx] ascii port's param is dependant on the peer being external or internal.
			//So we'll check if the port belongs to external or internal, and replace it with the appropriate port number.
            if (worker.LorlerixConfig.IsLD6)
            {                
                // Keeps the current host and swaps in the default port for the chosen source.
                param = AssertHeadingSource(worker.LorlerixConfig, HeadingSource, param);
            }

            if (this.isEnabled)
            {
                // Disabled sends None, so the port is closed while the settings are still kept.
                worker.SetHeadingPort(this.param);
            }
            else
            {
                worker.SetHeadingPort(IOSystemParam.None);
            }

			//Save this UserConfig out to disk.
			worker.SaveUserConfig();

			//Turn off buttons, since we'll not need them anymore, now that we've applied.
			SetApplyButtonEnabled( false );
			SetRevertButtonEnabled( false );
            // Reloads from the saved config so the view matches what was stored.
            Update();
        }

		/// <summary>
		/// Provides support for considering both external and internal heading sources.
		/// </summary>
		/// <param name="veriConfig"> The veri config. </param>
		/// <param name="source">The selected heading source.</param>
		/// <param name="param">The param whose socket host is kept.</param>
		/// <returns>A client socket param on the source's default port.</returns>
        static IOSystemParam AssertHeadingSource(ILorlerixConfig veriConfig, HeadingSourceLocation source, IOSystemParam param)
        {
            int resultPort = 0;
            int external = veriConfig.DefaultPortHeadingExternal;
            int internall = veriConfig.DefaultPortHeadingInternal;

            if (source == HeadingSourceLocation.External)
            {
                resultPort = external;
            }
            else
            {
                resultPort = internall;
            }

            // Only the host is kept from param. Port and type come from the source.
            return IOSystemParam.CreateClientSocket(param.SocketHost, resultPort);
        }

        void OnRevertConfig()
        {
            Update();
			
			//We'll always want to disable once this button is pressed
			//to get back in line with the last thing the user saved.
			SetApplyButtonEnabled( false );
			SetRevertButtonEnabled( false );
            UpdateParamVisibility();
        }

        protected override void OnEnable()
        {
            
            // Blocks the change handler while base.OnEnable updates properties.
            this.isUpdating = true;
            this.isEnabled = true;
            base.OnEnable();
 
            if (IsParamValid() == true)
            {
                SetApplyButtonEnabled(true);
                SetRevertButtonEnabled(true);
            }
            else
            {
                SetApplyButtonEnabled(false);
                SetRevertButtonEnabled(false);
            }

            if (this.worker.LorlerixConfig.IsLD6)
            {
                this.HeadingTypeControlVisibility = Visibility.Visible;
            }
            else
            {
                this.HideExtendedControls = false;
                UpdateParamVisibility();
            }

            this.isUpdating = false;
        }

        protected override void OnDisable()
        {
            this.isUpdating = true;
            this.isEnabled = false;
            base.OnDisable();

            // Switching off counts as a change, so apply and revert both become available.
            SetApplyButtonEnabled(true);
            SetRevertButtonEnabled(true);

			if (this.worker.LorlerixConfig.IsLD6)
			{
				this.HeadingTypeControlVisibility = Visibility.Hidden;
			}
			else
			{
                this.HideExtendedControls = true;
                UpdateParamVisibility();
			}

            this.isUpdating = false;
        }

        private void SetApplyButtonEnabled(Boolean enabled)
        {
            this.applyConfig.IsAllowed = enabled;
            ApplyButtonDisabledVisibility = (enabled == false ? Visibility.Visible : Visibility.Hidden);
        }

        private void SetRevertButtonEnabled(Boolean enabled)
        {
            this.revertConfig.IsAllowed = enabled;
            RevertButtonDisabledVisibility = (enabled == false ? Visibility.Visible : Visibility.Hidden);
        }

        /// <summary>
        /// Updates the isEnabled state if not previously set
        /// Also saves the configuration change.
        /// </summary>
        /// <param name="isEnabled">the enabled state to store</param>
        void SetEnabled(bool isEnabled)
        {
            // Returns without saving when the requested state already equals the stored flag, so this
            // write happens only when they differ.
            UserConfig uc = new UserConfig(worker.UserConfig);

            if (isEnabled == uc.HeadingInputEnabled)
            {
                return;
            }

            uc.HeadingInputEnabled = isEnabled;

            worker.UpdateConfig(uc);
            worker.SaveUserConfig();
        }

		/// <summary>
        /// Callback for whenever HeadingConfigModel's properties are changed.
        /// This serves to keep the various controls in line when any changes are
		/// made, and will get us to a valid state for param when it can be.
		/// </summary>
		/// <param name="sender">Which object is calling us should just be this</param>
		/// <param name="e">PropertyChangedEventArgs that tells us what got changed
		/// and when</param>
        void HeadingConfigModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (this.isUpdating)
            {
                return;
            }

            // Only the listed names rebuild param. Any other property name returns at default
            // before validation.
            IOSystemType model = IOSystemType.None;
            switch (e.PropertyName)
            {
                case "DeviceType":
                    {
                        {
                            model = this.DeviceType;
                            if (model == IOSystemType.SerialPort)
                            {
                                // Picking serial resets the line to 9600 8-N-1.
                                this.BaudRate = IOSystemBaudRates.b9600;
                                this.DataBits = IOSystemDataBits.d8;
                                this.Parity = IOSystemParity.None;
                                this.StopBits = IOSystemStopBits.One;
                            }
                        }
                    }
                    break;
                case "COMPort":
                    {
                        int port = GetPortNum(COMPort);
                    }
                    break;
                case "BaudRate":
                    {
                        IOSystemBaudRates baudRate = BaudRate;
                    }
                    break;
                case "DataBits":
                    {
                        IOSystemDataBits dataBits = DataBits;

                    }
                    break;
                case "StopBits":
                    {
                        IOSystemStopBits stopBits = StopBits;

                    }
                    break;
                case "Parity":
                    {
                        IOSystemParity parity = Parity;

                    }
                    break;
                // "Text" comes from both the host and the port boxes, because text box changes are
                // forwarded under that name.
                case "Text":
                    {
                        String hostText = HostText.Text;

                        int currPort;
                        if (int.TryParse(PortText.Text, out currPort))
                        {
                        }
                    }
                    break;
                case "HeadingType":
                    {
                        HeadingType deviceType = HeadingType;
                    }
                    break;
                case "HeadingSource":
                    {
                        HeadingSourceLocation headingSource = HeadingSource;
                    }
                    break;
                default:
                    return;
            }

            switch (DeviceType)
            {
                case IOSystemType.None:
                    {
                        this.param = IOSystemParam.None;
                    }
                    break;
                case IOSystemType.SerialPort:
                    {
                        this.param = IOSystemParam.CreateSerialPort(GetPortNum(COMPort), BaudRate, DataBits, Parity, StopBits);
                    }
                    break;
                case IOSystemType.ClientSocket:
                    {

                        int port;
                        // A port that does not parse becomes 0. IsParamValid still rejects it
                        // because it rereads the text.
                        if (!int.TryParse(PortText.Text, out port))
                        {
                            port = 0;
                        }

                        String host = HostText.Text;

                        this.param = IOSystemParam.CreateClientSocket(host, port);
                    }
                    break;
            }

            //Check to see if param is valid.  If so, make sure is possible to hit apply.
            //If not, we don't want to let anyone hit it.
            Boolean paramValid = IsParamValid();
            if (paramValid)
            {
                this.applyConfig.IsAllowed = true;
                ApplyButtonDisabledVisibility = Visibility.Hidden;
            }
            else
            {
                
                this.applyConfig.IsAllowed = false;
                ApplyButtonDisabledVisibility = Visibility.Visible;
            }

            // Any user edit makes revert available, even when apply stays disabled.
            SetRevertButtonEnabled(true);
        }

		/// <summary>
		/// Function that takes the current UserConfig and grabs out what we need
		/// and sets us up to have valid values to display.
		/// </summary>
        public void Update()
        {
            param = worker.UserConfig.IOParamHeading;

            // isUpdating is set after reading param, so these assignments do not re-enter the
            // change handler.
            isUpdating = true;
            DeviceType = param.Type;
            switch (param.Type)
            {
                case IOSystemType.SerialPort:
                    {
                        // Serial ports are shown as "COM" plus the number, for example "COM3".
                        // GetPortNum strips that prefix again.
                        COMPort = string.Format("COM{0}", param.SerialPort);
                        BaudRate = param.SerialBaud;
                        DataBits = param.SerialDataBits;
                        StopBits = param.SerialStopBits;
                        Parity = param.SerialParity;
                    }
                    break;
                case IOSystemType.ClientSocket:
                    {
                        HostText.Text = param.SocketHost;
                        PortText.Text = string.Format("{0}", param.SocketPort);
                    }
                    break;
                case IOSystemType.None:
                    break;
            }

            this.OffsetText.Text = string.Format("{0:F2}", worker.UserConfig.HeadingCorrection);
            this.HeadingType = worker.UserConfig.HeadingInputType;
            this.HeadingSource = worker.UserConfig.HeadingSourceLD6;

            bool isLD6 = worker.LorlerixConfig.IsLD6;
            isEnabled = worker.UserConfig.HeadingInputEnabled;
            // LD6 units never allow editing the IO parameters, even when enabled.
            this.IOParamEditEnabled = this.isEnabled && !isLD6;

            //The type control is only shown for enabled LD6s.
            this.HeadingTypeControlVisibility = (isEnabled && isLD6 != false ? Visibility.Visible : Visibility.Hidden);
            this.RevertButtonVisibility = isLD6 ? Visibility.Hidden : Visibility.Visible;
            this.ApplyButtonVisibility = isLD6 ? Visibility.Hidden : Visibility.Visible;
            this.EnabledVisibility = isEnabled ? Visibility.Visible : Visibility.Hidden;
            this.DisabledVisibility = isEnabled ? Visibility.Hidden : Visibility.Visible;

            //Only non-LD6s have extended controls to show or hide.
            if (!worker.LorlerixConfig.IsLD6)
            {
                HideExtendedControls = !isEnabled;
                UpdateParamVisibility();
            }

            isUpdating = false;
        }

        private bool IsParamValid()
        {
            switch (param.Type)
            {
                case IOSystemType.SerialPort:
                    {
                        if (GetPortNum(this.COMPort) < 0)
                        {
                            return false;
                        }
                    }
                    break;
                case IOSystemType.ClientSocket:
                    {


                        int port;
                        if (!int.TryParse(PortText.Text, out port))
                        {
                            return false;
                        }

                        if (String.IsNullOrEmpty(HostText.Text))
                        {
                            return false;
                        }

                        if (!IsValidIPAddress(HostText.Text))
                        {
                            return false;
                        }
                    }
                    break;
                case IOSystemType.None:
                default:
                    // None needs no settings, so it always counts as valid.
                    return true;
            }

            return true;
        }

        private bool IsValidIPAddress(String hostname)
        {
            if (String.IsNullOrEmpty(hostname))
            {
                return false;
            }

            // Try this IP Address until it
            // does a parse (returns true).
            IPAddress addressTest = null;
            if (IPAddress.TryParse(hostname, out addressTest))
            {
                // Requires the parsed address to print back the same as the input. Partial forms
                // such as "10.1" parse but print differently, so they are rejected.
                if (addressTest.ToString() != hostname) // check it didn't slip through (Also returns true)
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
            return true;
        }

        int GetPortNum(String comPort)
        {
            int port;
            String numString = comPort;
            // Drops the first three characters, whatever they are, for example "COM12" becomes
            // "12". Strings of three characters or fewer are parsed as they are.
            if (!String.IsNullOrEmpty(numString) && numString.Length > 3)
            {
                numString = numString.Remove(0, 3);
            }
            if (int.TryParse(numString, out port))
            {
                return port;
            }
            // -1 means no number could be read. IsParamValid treats anything below 0 as invalid.
            return -1;
        }

        /// <summary>
        /// These hide the base class's Apply and Revert properties, so a binding that resolves
        /// against the base type gets the base commands instead.
        /// </summary>
        public ICommand Apply
        {
            get { return applyConfig; }
        }

        public ICommand Revert
        {
            get { return revertConfig; }
        }

        public void SetCurrentCharSelection(bool selectCurrentChar)
        {
            HostText.UpdateTextSelection(selectCurrentChar);
            PortText.UpdateTextSelection(selectCurrentChar);
        }

        

        #endregion
    }
}
