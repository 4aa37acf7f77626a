/*
 * Holds the values a position readout screen binds to as properties: time and date, status lights,
 * whole and split latitude and longitude with hemisphere, height, DOP figures, satellites in use
 * and two graphs. Each setter passes its backing field by reference, plus the property's name, to
 * a BaseViewModel helper picked by type: UpdateString for text, UpdateEnum for status enums and
 * UpdateNoCheck for the brush and graphs. The constructor sets the status lights to not-set or
 * unavailable and some strings to empty. The remaining strings, the brush and both graphs stay
 * null until a caller assigns them.
 */
using System.Windows;
using System.Windows.Media;

namespace Dravonix.Model
{
    public class NumericsBase : BaseViewModel
    {
        #region Fields

        private string time;
        private string date;

        private Brush dateTimeBrush;

        private TrafficLightStatus standAloneStatus;
        private OnOffLightStatus differentialOnOff;
        private OnOffLightStatus preciseOnOff;
        private string lorlerixMode;

        private string latitude;
        private string latitudeDeg;
        private string latitudeMin;
        private string latitudeSec;
        private string latitudeChar;

        private string longitude;
        private string longitudeDeg;
        private string longitudeMin;
        private string longitudeSec;
        private string longitudeChar;

        private string height;

        private string nmrGPS;
        private string nmrGlonass;

        private string hdop;
        private string pdop;

        private SVBase gpsInUse;
        private SVBase glonassInUse;

        private LineGraphBase latencyGraph;
        private LineGraphBase errorGraph;
        #endregion

        public NumericsBase()
        {
            // Until a caller supplies real data, the lights start in their "no information" states
            // rather than each enum's default value.
            standAloneStatus = TrafficLightStatus.NOTSET;
            differentialOnOff = OnOffLightStatus.Unavalible;
            preciseOnOff = OnOffLightStatus.Unavalible;
            lorlerixMode = string.Empty;
            // Only the whole Latitude and Longitude strings start empty. Their Deg, Min, Sec and
            // Char parts are not set here and read as null until first assigned.
            latitude = string.Empty;
            longitude = string.Empty;
            height = string.Empty;
            
            // These two objects are created once here and never replaced, because their properties
            // have no setter. Updates must change these instances in place.
            gpsInUse = new SVBase();
            glonassInUse = new SVBase();

            nmrGPS = string.Empty;
            nmrGlonass = string.Empty;

            hdop = string.Empty;
            pdop = string.Empty;
        }

        #region Properies

        /// <summary>
        /// The name literal passed to each helper must match the property name exactly. Renaming a
        /// property without changing its literal makes the helper report a name that no binding
        /// uses.
        /// </summary>
        public string Time
        {
            get { return time; }
            set { UpdateString(ref time, value, "Time"); }
        }
        public string Date
        {
            get { return date; }
            set { UpdateString(ref date, value, "Date"); }
        }

        public Brush DateTimeBrush
        {
            get { return dateTimeBrush; }
            // UpdateNoCheck is used here, as for the two graphs, instead of the typed helpers used
            // for the text and enum properties.
            set { UpdateNoCheck(ref dateTimeBrush, value, "DateTimeBrush"); }
        }

        public TrafficLightStatus StandAloneStatus
        {
            get { return standAloneStatus; }
            set { UpdateEnum(ref standAloneStatus, value, "StandAloneStatus"); }
        }
        public OnOffLightStatus DifferentialOnOff
        {
            get { return differentialOnOff; }
            set { UpdateEnum(ref differentialOnOff, value, "DifferentialOnOff"); }
        }
        public OnOffLightStatus PreciseOnOff
        {
            get { return preciseOnOff; }
            set { UpdateEnum(ref preciseOnOff, value, "PreciseOnOff"); }
        }

        public string LorlerixMode
        {
            get { return lorlerixMode; }
            set { UpdateString(ref lorlerixMode, value, "LorlerixMode"); }
        }

        /// <summary>
        /// Latitude is the whole coordinate as text. The split parts below are separate properties,
        /// and this class does not keep them in step with it.
        /// </summary>
        public string Latitude
        {
            get { return latitude; }
            set { UpdateString(ref latitude, value, "Latitude"); }
        }
        public string LatitudeDeg
        {
            get { return latitudeDeg; }
            set { UpdateString(ref latitudeDeg, value, "LatitudeDeg"); }
        }
        public string LatitudeMin
        {
            get { return latitudeMin; }
            set { UpdateString(ref latitudeMin, value, "LatitudeMin"); }
        }
        public string LatitudeSec
        {
            get { return latitudeSec; }
            set { UpdateString(ref latitudeSec, value, "LatitudeSec"); }
        }
        public string LatitudeChar
        {
            get { return latitudeChar; }
            set { UpdateString(ref latitudeChar, value, "LatitudeChar"); }
        }

        public string Longitude
        {
            get { return longitude; }
            set { UpdateString(ref longitude, value, "Longitude"); }
        }
        public string LongitudeDeg
        {
            get { return longitudeDeg; }
            set { UpdateString(ref longitudeDeg, value, "LongitudeDeg"); }
        }
        public string LongitudeMin
        {
            get { return longitudeMin; }
            set { UpdateString(ref longitudeMin, value, "LongitudeMin"); }
        }
        public string LongitudeSec
        {
            get { return longitudeSec; }
            set { UpdateString(ref longitudeSec, value, "LongitudeSec"); }
        }
        public string LongitudeChar
        {
            get { return longitudeChar; }
            set { UpdateString(ref longitudeChar, value, "LongitudeChar"); }
        }

        public string Height
        {
            get { return height; }
            set { UpdateString(ref height, value, "Height"); }
        }

        public string HDOP
        {
            get { return hdop; }
            set { UpdateString(ref hdop, value, "HDOP"); }
        }
        public string PDOP
        {
            get { return pdop; }
            set { UpdateString(ref pdop, value, "PDOP"); }
        }

        /// <summary>
        /// This property is read-only, so the instance created in the constructor is the one
        /// bindings see for the object's whole lifetime.
        /// </summary>
        public SVBase GPSInUse
        {
            get { return gpsInUse; }
        }
        public SVBase GlonassInUse
        {
            get { return glonassInUse; }
        }

        /// <summary>
        /// This starts null and stays null until a caller assigns a graph.
        /// </summary>
        public LineGraphBase LatencyGraph
        {
            get { return latencyGraph; }
            set { UpdateNoCheck(ref latencyGraph, value, "LatencyGraph"); }
        }
        public LineGraphBase ErrorGraph
        {
            get { return errorGraph; }
            set { UpdateNoCheck(ref errorGraph, value, "ErrorGraph"); }
        }
        #endregion
    }

}
