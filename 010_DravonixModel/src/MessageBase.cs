/*
 * A bindable model for a message display, holding an identifier, an error message, and an
 * unregistered-warning text with its own visibility.
 */
using System.Windows;

namespace Dravonix.Model
{
    public class MessageBase : BaseViewModel
    {
        private string ident;
        private string errorMessage;
        private string unregistered;
        private Visibility unregisteredVis;

        public MessageBase()
            : base()
        {
            // The identifier and error message start empty, so bindings never see null before the
            // first update.
            this.ident = "";
            this.errorMessage = "";
            this.unregistered = "continue in 10s";
            // The visibility is set through the property rather than the field, so it goes through
            // UpdateEnum like any later change and starts Hidden.
            this.UnregisteredVisibility = System.Windows.Visibility.Hidden;
        }

        public string Identifier
        {
            get
            {
                return ident;
            }
            set
            {
                UpdateString(ref ident, value, "Identifier");
            }
        }

        public string ErrorMessage
        {
            get
            {
                return errorMessage;
            }
            set
            {
                UpdateString(ref errorMessage, value, "ErrorMessage");
            }
        }

        public Visibility UnregisteredVisibility
        {
            get
            {
                return unregisteredVis;
            }
            set
            {
                UpdateEnum(ref unregisteredVis, value, "UnregisteredVisibility");
            }
        }

        public string UnregisteredWarningTime
        {
            get
            {
                return unregistered;
            }
            set
            {
                UpdateString(ref unregistered, value, "UnregisteredWarningTime");
            }
        }
    }
}
