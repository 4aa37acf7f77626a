/*
 * Turns an ISystemStatus into display strings and indicator states for a numeric readout. Update
 * reads the status in two independent halves: position, time and correction mode depend on GGA
 * being OK, and satellite counts and dilution depend on GSA being OK. Each half falls back to dash
 * placeholders otherwise. The constructor stores the status and runs Update once, and later
 * refreshes need further Update calls.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Dravonix.Work;
using IXMETRA.Coord;

namespace Dravonix.Model
{
    public class NumericsModel : NumericsBase
    {
        ISystemStatus status;

        public NumericsModel(ISystemStatus status)
        {
            this.status = status;
            // Update runs immediately, so status must be non-null when the model is constructed.
            Update();
        }


        public void Update()
        {
            if (status.GGA == ArrivalState.OK)
            {
                UpdatePositionMode(status.PositionMode);
                UpdateLorlerixMode(status.LorlerixMode);

                // Time and date come from TimeManager.UTCNow in both branches, not from the
                // status. Only the brush shows whether a fix exists: white when GGA is OK and red
                // when it is not.
                DateTime curTime = TimeManager.UTCNow;
                Time = String.Format("{0:00}:{1:00}:{2:00}", curTime.Hour, curTime.Minute, curTime.Second);
                Date = curTime.ToShortDateString();
                // The brush is assigned only when it differs, which avoids a redundant set on
                // every refresh.
                if (DateTimeBrush != Brushes.White)
                {
                    DateTimeBrush = Brushes.White;
                }

                // latitude
                {
                    // The printed latitude must split on spaces into at least four parts: degrees,
                    // minutes, seconds and hemisphere letter. Fewer parts make the index access
                    // throw.
                    string latitude = status.Latitude.Print(3, SLatitude.PrintMode.V137_StyleNumbers);
                    Latitude = latitude;
                    string[] latSplit = latitude.Split(' ');
                    LatitudeDeg = latSplit[0];
                    LatitudeMin = latSplit[1];
                    LatitudeSec = latSplit[2];
                    LatitudeChar = latSplit[3];
                }

                // longitude
                {
                    // The longitude follows the same four-part rule as the latitude.
                    string longitude = status.Longitude.Print(3, SLongitude.PrintMode.V137_StyleNumbers);
                    Longitude = longitude;
                    string[] lonSplit = longitude.Split(' ');
                    LongitudeDeg = lonSplit[0];
                    LongitudeMin = lonSplit[1];
                    LongitudeSec = lonSplit[2];
                    LongitudeChar = lonSplit[3];
                }
                // Height is shown with three decimals and an m suffix, so 12.3456 becomes 12.346m,
                // using the current culture's decimal separator.
                Height = String.Format("{0:F3}m", status.EllipsoidalHeight);

            }
            else
            {
                // Without an OK GGA, the modes are forced to NoSolution and NOTSET. The helpers
                // turn these into all position lights off or unavailable and a dash for the mode
                // text.
                UpdatePositionMode(PositionMode.NoSolution);
                UpdateLorlerixMode(Dravonix.Work.LorlerixMode.NOTSET);

                DateTime curTime = TimeManager.UTCNow;
                Time = String.Format("{0:00}:{1:00}:{2:00}", curTime.Hour, curTime.Minute, curTime.Second);
                Date = curTime.ToShortDateString();
                if (DateTimeBrush != Brushes.Red)
                {
                    DateTimeBrush = Brushes.Red;
                }

                // latitude
                Latitude = "-";
                LatitudeDeg = "-";
                LatitudeMin = "-";
                LatitudeSec = "-";
                LatitudeChar = "-";
                // longitude
                Longitude = "-";
                LongitudeDeg = "-";
                LongitudeMin = "-";
                LongitudeSec = "-";
                LongitudeChar = "-";
                Height = "-";
            }

            // GSA is checked separately from GGA, so satellite counts can show while the position
            // is blank, and the reverse.
            if (status.GSA == ArrivalState.OK)
            {
                int nmrOfGPS = status.Constellation.NmrGPSUsed;
                int nmrOfGlonass = status.Constellation.NmrGlonassUsed;
                // A count above zero shows the used indicator with the number, and zero or less
                // shows the not-used indicator with a dash. For example, 7 GPS gives the label 7,
                // and 0 Glonass gives -.
                if (nmrOfGPS > 0)
                {
                    GPSInUse.VisUsed = Visibility.Visible;
                    GPSInUse.VisNotUsed = Visibility.Collapsed;
                    GPSInUse.Label = String.Format("{0}", nmrOfGPS);
                }
                else
                {
                    GPSInUse.VisUsed = Visibility.Collapsed;
                    GPSInUse.VisNotUsed = Visibility.Visible;
                    GPSInUse.Label = "-";
                }

                if (nmrOfGlonass > 0)
                {
                    GlonassInUse.VisUsed = Visibility.Visible;
                    GlonassInUse.VisNotUsed = Visibility.Collapsed;
                    GlonassInUse.Label = String.Format("{0}", nmrOfGlonass);
                }
                else
                {
                    GlonassInUse.VisUsed = Visibility.Collapsed;
                    GlonassInUse.VisNotUsed = Visibility.Visible;
                    GlonassInUse.Label = "-";
                }

                // Dilution values get one decimal plus a letter, so an HDOP of 0.84 becomes 0.8 H.
                HDOP = String.Format("{0:F1} H", status.HDOP);
                PDOP = String.Format("{0:F1} P", status.PDOP);
            }
            else
            {
                GPSInUse.VisUsed = Visibility.Collapsed;
                GPSInUse.VisNotUsed = Visibility.Visible;
                GPSInUse.Label = "-";
                GlonassInUse.VisUsed = Visibility.Collapsed;
                GlonassInUse.VisNotUsed = Visibility.Visible;
                GlonassInUse.Label = "-";
                // The placeholders keep the same H and P suffixes as the formatted values.
                HDOP = "-.- H";
                PDOP = "-.- P";
            }
        }

        /// <summary>
        /// Maps the correction mode to its display text, adding a superscript two for the G2
        /// variants. Standard gets the same mark when Glonass satellites are in use, so Standard
        /// with 3 Glonass shows Standard². A value with no case leaves the previous text unchanged.
        /// </summary>
        void UpdateLorlerixMode(LorlerixMode lorlerixMode)
        {
            switch (lorlerixMode)
            {
                case Dravonix.Work.LorlerixMode.Apex:
                    LorlerixMode = "Apex";
                    break;
                case Dravonix.Work.LorlerixMode.ApexG2:
                    LorlerixMode = "Apex²";
                    break;
                case Dravonix.Work.LorlerixMode.Standard:
                    // A null Constellation counts as no Glonass and gives plain Standard.
                    if (status.Constellation != null
                        && status.Constellation.NmrGlonassUsed > 0)
                    {
                        LorlerixMode = "Standard²";
                    }
                    else
                    {
                        LorlerixMode = "Standard";
                    }
                    break;
                case Dravonix.Work.LorlerixMode.Ultra:
                    LorlerixMode = "Ultra";
                    break;
                case Dravonix.Work.LorlerixMode.UltraG2:
                    LorlerixMode = "Ultra²";
                    break;
                case Dravonix.Work.LorlerixMode.Uncorrected:
                    LorlerixMode = "Uncorrected";
                    break;
                case Dravonix.Work.LorlerixMode.Unknown:
                    LorlerixMode = "Unknown";
                    break;
                case Dravonix.Work.LorlerixMode.NOTSET:
                    LorlerixMode = "-";
                    break;
            }
        }

        /// <summary>
        /// Sets three indicators from the position mode. Precise marks precise in use and
        /// differential available, Differential marks only differential in use, and StandAlone puts
        /// a warning on the stand-alone light. Any other mode, including NoSolution, makes the
        /// stand-alone light NOTSET and both the others unavailable.
        /// </summary>
        private void UpdatePositionMode(PositionMode mode)
        {
            switch (mode)
            {
                case PositionMode.Precise:
                    StandAloneStatus = TrafficLightStatus.NOTSET;
                    DifferentialOnOff = OnOffLightStatus.Avalible;
                    PreciseOnOff = OnOffLightStatus.InUse;
                    break;

                case PositionMode.Differential:
                    StandAloneStatus = TrafficLightStatus.NOTSET;
                    DifferentialOnOff = OnOffLightStatus.InUse;
                    PreciseOnOff = OnOffLightStatus.Unavalible;
                    break;
                case PositionMode.StandAlone:
                    StandAloneStatus = TrafficLightStatus.Warning;
                    DifferentialOnOff = OnOffLightStatus.Unavalible;
                    PreciseOnOff = OnOffLightStatus.Unavalible;
                    break;
                default:
                    StandAloneStatus = TrafficLightStatus.NOTSET;
                    DifferentialOnOff = OnOffLightStatus.Unavalible;
                    PreciseOnOff = OnOffLightStatus.Unavalible;
                    break;

            }
        }
    }
}
