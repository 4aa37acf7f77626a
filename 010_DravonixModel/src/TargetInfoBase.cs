/*
 * Holds the display strings and status brush for one target row; each setter passes the new value
 * and the property name to the BaseViewModel helpers. Four shared brushes supply enabled and
 * disabled colours in day and night variants, for callers to assign to StatusColour.
 */
using System;
using System.Windows.Media;

namespace Dravonix.Model
{
    public class TargetInfoBase : BaseViewModel
    {
        /// <summary>
        /// Static readonly, so every instance and every caller shares the same four brush objects.
        /// </summary>
        public static readonly Brush EnabledColour = new SolidColorBrush(Color.FromArgb((byte)255, (byte)40, (byte)142, (byte)25));
        public static readonly Brush DisabledColour = new SolidColorBrush(Color.FromArgb((byte)255, (byte)93, (byte)29, (byte)118));
        //night colours
        public static readonly Brush EnabledColourNight = new SolidColorBrush(Color.FromArgb((byte)255, (byte)51, (byte)195, (byte)53));
        public static readonly Brush DisabledColourNight = new SolidColorBrush(Color.FromArgb((byte)255, (byte)250, (byte)111, (byte)191));

        public TargetInfoBase()
        {
            // Every string except IDPlusName starts empty, so IDPlusName reads null until it is
            // first set. StatusColour starts transparent, so no status colour shows until a caller
            // assigns one.
            this.id = "";
            this.name = "";
            this.range = "";
            this.bearing = "";
            this.status = "";
            this.statusColour = System.Windows.Media.Brushes.Transparent;
        }

        public string ID
        {
            get
            {
                return this.id;
            }
            set
            {
                this.UpdateString(ref this.id, value, "ID");
            }
        }

        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                this.UpdateString(ref this.name, value, "Name");
            }
        }

        /// <summary>
        /// Stored separately from ID and Name and never derived from them here, so a caller has to
        /// set it alongside them.
        /// </summary>
        public string IDPlusName
        {
            get
            {
                return this.idPlusName;
            }
            set
            {
                this.UpdateString(ref this.idPlusName, value, "IDPlusName");
            }
        }

        public string Range
        {
            get
            {
                return this.range;
            }
            set
            {
                this.UpdateString(ref this.range, value, "Range");
            }
        }

        public string Bearing
        {
            get
            {
                return this.bearing;
            }
            set
            {
                this.UpdateString(ref this.bearing, value, "Bearing");
            }
        }

        public string Status
        {
            get
            {
                return this.status;
            }
            set
            {
                this.UpdateString(ref this.status, value, "Status");
            }
        }

        public Brush StatusColour
        {
            get
            {
                return this.statusColour;
            }
            set
            {
                // Brushes go through UpdateNoCheck, while the other setters use the string helper.
                this.UpdateNoCheck<Brush>(ref this.statusColour, value, "StatusColour");
            }
        }

        //-------------------------------------------
        // data
        //-------------------------------------------

        private string id;
        private string name;
        private string idPlusName;
        private string range;
        private string bearing;
        private string status;
        private Brush statusColour;
    }
}
