/*
 * Lets the user edit four receiver settings (DOP, elevation and SNR masks, and an access code) and
 * keeps the latest edited values in private fields. Callers read those fields through read-only
 * properties. Assigning Control attaches a GNSS device control: its supported settings are loaded
 * into the editors, its unsupported ones are disabled, and its mask change events are subscribed.
 * Each editor's change handler copies the editor's value into the matching field, so loading
 * values from the device also fills the fields.
 */
using System;

using IXMETRA;

namespace Lorlerix.AsteRx
{
	using GNSSDevice=Lorlerix.API.GNSSDevice;

	public partial class ControlViewForm : System.Windows.Forms.Form
	{
        private double dopMask;
        private Degree elevMask;
        private int snrMask;
        private string accessCode;
        /// <summary>
        /// Device control that is currently attached; null means no device, and then every editor
        /// is disabled.
        /// </summary>
        private GNSSDevice.IControl control;

		#region Constructor

		public ControlViewForm()
		{
			InitializeComponent();

            // These defaults stay until an editor raises its change event. If a device value
            // equals the editor's current value, no event fires, and the default already matches.
            dopMask = 0;
            elevMask = new Degree();
            snrMask = 0;
            accessCode = string.Empty;
		}

		#endregion

        #region UI handlers

        void HandleDOPChange(object sender, EventArgs args)
        {
            // The editor keeps two decimal places, so the double receives values such as 1.25
            // unchanged.
            dopMask = (Double)numericUpDownDOP.Value;
        }

        void HandleElevChange(object sender, EventArgs args)
        {
            elevMask.Value = (Double)numericUpDownElev.Value;
        }

        void HandleSNRChange(object sender, EventArgs args)
        {
            snrMask = (int)numericUpDownSNR.Value;
        }

        void HandleAccessCodeChange(object sender, EventArgs args)
        {
            accessCode = textBoxAccessCode.Text;
        }
        #endregion

        #region Set Control

        public GNSSDevice.IControl Control
        {
            get { return control; }
            set { SetControl(value); }
        }

        private void SetControl(GNSSDevice.IControl _control)
        {
            // Assigning the same control again returns early, so the device handlers are never
            // attached twice.
            if (control == _control)
            {
                return;
            }

            // The previous device is detached first so that it stops raising events into this
            // form.
            if (control != null)
            {
                control.DOPMask.ValueChanged -= HandleDOPMaskValueChanged;
                control.PvtElevMask.ValueChanged -= HandleElevMaskValueChanged;
                control.SNRMask.ValueChanged -= HandleSNRMaskValueChanged;
            }

            control = _control;

            if (control == null)
            {
                numericUpDownDOP.Enabled = false;
                numericUpDownElev.Enabled = false;
                numericUpDownSNR.Enabled = false;
                textBoxAccessCode.Enabled = false;
            }
            else
            {
                numericUpDownDOP.Enabled = true;
                numericUpDownElev.Enabled = true;
                numericUpDownSNR.Enabled = true;
                textBoxAccessCode.Enabled = true;
                SetValues();
                control.DOPMask.ValueChanged += HandleDOPMaskValueChanged;
                control.PvtElevMask.ValueChanged += HandleElevMaskValueChanged;
                control.SNRMask.ValueChanged += HandleSNRMaskValueChanged;

            }
        }

        /// <summary>
        /// SetValues is called only from SetControl after control has been checked for null. Each
        /// supported setting is written into its editor, which raises the editor's change handler
        /// and updates the field. An unsupported setting disables the editor that SetControl has
        /// just enabled.
        /// </summary>
        private void SetValues()
        {
            if (control.DOPMask.IsSupported)
            {
                // NumericUpDown throws if the value lies outside its Minimum and Maximum, which
                // the designer leaves at their defaults of 0 and 100.
                numericUpDownDOP.Value = (decimal)control.DOPMask.CloneValue();
            }
            else
            {
                numericUpDownDOP.Enabled = false;
            }

            if (control.PvtElevMask.IsSupported)
            {
                // The device value is a Degree, and its double Value is unwrapped before the cast
                // to decimal.
                numericUpDownElev.Value = (decimal)control.PvtElevMask.CloneValue().Value;
            }
            else
            {
                numericUpDownElev.Enabled = false;
            }

            if (control.SNRMask.IsSupported)
            {
                numericUpDownSNR.Value = (decimal)control.SNRMask.CloneValue();
            }
            else
            {
                numericUpDownSNR.Enabled = false;
            }

            if (control.AccessCode.IsSupported)
            {
                // Setting Text raises TextChanged, which copies the code into accessCode.
                textBoxAccessCode.Text = control.AccessCode.CloneValue();
            }
            else
            {
                textBoxAccessCode.Enabled = false;
            }
        }

        private void HandleDOPMaskValueChanged(object sender, EventArgs args)
        {
        }

        private void HandleElevMaskValueChanged(object sender, EventArgs args)
        {
        }

        private void HandleSNRMaskValueChanged(object sender, EventArgs args)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// These properties return whatever the editors last held and do not check how the dialog
        /// was closed.
        /// </summary>
        public double DOPMask
        {
            get { return dopMask; }
        }

        public Degree ElevMask
        {
            get { return elevMask; }
        }

        public int SNRMask
        {
            get { return snrMask; }
        }

        public string AccessCode
        {
            get { return accessCode; }
        }

        #endregion
    }
}
