#region Using

using System;
using System.Drawing;
using System.Windows.Forms;

#endregion

namespace IXMETRA
{
    /// <summary>
    /// A simple Button to pick a colour.
    /// </summary>
    public class ColourButton : Button
    {

        #region Events

        /// <summary>
        /// The colour has changed   before   all associated operations are complete.
        /// </summary>
        public EventHandler ColourChanged;

        /// <summary>
        /// The colour has changed   after   all associated operations are complete.
        /// </summary>
        public EventHandler PostColourChanged;
        #endregion

        #region Construction

        /// <summary>
        /// Create a new colour button.
        /// </summary>
        public ColourButton()
        {
            // ShowName is set before any colour is assigned, so that the name appears on the
            // button.
            Click += OnClicked;
            ShowName = true;
        }

        /// <summary>
        /// Construct, with colour.
        /// </summary>
        public ColourButton(IColour _colour)
        {
            Click += OnClicked;
            ShowName = true;
            Colour = _colour;
        }

        #endregion

        #region Accessing

        /// <summary>
        /// Get the selected colour.
        /// </summary>
        public IColour Colour
        {
            get {
                return colour;
            }
            set
            {
                // Going from null to null is no change and fires no event.
                if(colour == null && value == null) {
                    return;
                }
                if (colour == null || value == null) {
                    colour = value;
                }
                else {
                    // Check we are really changing.
                    if (colour.TheColour == value.TheColour) {
                        return;
                    }
                    colour = value;
                }
                if (colour != null) {
                    BackColor = colour.TheColour;
                    // StandOut supplies a text colour that contrasts with the background.
                    ForeColor = colour.StandOut.TheColour;
                    // With ShowName false, the caller's own Text is left alone.
                    if (ShowName) {
                        Text = colour.Name;
                    }
                }
                else {
                    BackColor = Control.DefaultBackColor;
                    ForeColor = Control.DefaultForeColor;
                    if (ShowName) {
                        Text = String.Empty;
                    }
                }
                // This is reached only on a real change, including to or from null.
                OnColourChanged();
            }
        }
        #endregion
        #region Operations

        
        /// <summary>
        /// The colour button was clicked
        /// </summary>
        public void OnClicked(object sender, EventArgs args)
        {
            ColorDialog dlg = new ColorDialog();
            dlg.AllowFullOpen = true;
            dlg.ShowHelp = false;
            if (colour != null) {
                // The dialog opens on the current colour. With no colour it uses the dialog's
                // default.
                dlg.Color = colour.TheColour;
            }
            if (dlg.ShowDialog() != DialogResult.OK) {
                return;
            }
            // Cancelling the dialog, or picking the same colour, fires nothing.
            if (colour != null && dlg.Color == colour.TheColour) {
                return;
            }
            Colour = IXMETRA.Colour.ObtainColour(dlg.Color);
        }

        /// <summary>
        /// The colour has changed.
        /// </summary>
        public virtual void OnColourChanged()
        {
            // ColourChanged handlers always run before PostColourChanged handlers.
            EventHandler evt = ColourChanged;
            if (evt != null) {
                evt(this, EventArgs.Empty);
            }
            evt = PostColourChanged;
            if (evt != null) {
                evt(this, EventArgs.Empty);
            }
        }

        #endregion
        #region Members

        public bool ShowName;
        IColour colour;

        #endregion

    }

}
