/*
 * Models an NMEA GST record: a time of day, an RMS value, an error ellipse given by semi-major and
 * semi-minor axes plus an orientation, and standard deviations of latitude, longitude and height.
 * Each value setter also raises a bit in the available mask. CreateTelegram writes a value only
 * when its bit is set and leaves an empty field otherwise, so the eight positions stay fixed.
 * Builder.Construct goes the other way, parsing a Telegram into a fresh GSTMessage and storing
 * each incoming field's DP in the matching DP field, so a later CreateTelegram reproduces that
 * precision.
 */
using System;
using IXMETRA;

namespace IXMETRA.IO.NMEA
{
    public class GSTMessage : IMessage
    {
        public static string Name = "GST";        

        private string talker;       
        
        /// <summary>
        /// Bit mask of the values that have been set. Only Reset clears it, because the Available
        /// property has no setter and the value setters only OR bits in.
        /// </summary>
        private GSTAvailable available;
        
        private TimeOfDay time;

        /// <summary>
        /// Passed to TimeOfDay.Round and Utility.CreateFormatString when the time is written.
        /// Construct fills it from the DP of the incoming field, and setting it never touches the
        /// available mask.
        /// </summary>
        private int timeDP;
        
        private double rms;

        private int rmsDP;
        
        private Double semiMajor;
        private Double semiMinor;

        /// <summary>
        /// Both semi-axes share this value, so CreateTelegram always writes them with the same
        /// precision. Construct sets it to the larger of the two incoming DP values.
        /// </summary>
        private int ellipseDP;
       
        private Heading orientation;
       
        private int orientDP;
       
        private Double sdLatitude;
        private Double sdLongitude;

        /// <summary>
        /// The latitude and longitude deviations share this value, in the same way the two axes
        /// share ellipseDP.
        /// </summary>
        private int geogDP;
        
        private Double sdHeight;

        private int heightDP;

        public GSTMessage()
        {
            Reset();
        }

        public GSTMessage(GSTMessage message)
        {
            Copy(message);
        }


        public GSTMessage Clone()
        {
            return new GSTMessage(this);
        }

        /// <summary>
        /// Sets every value to zero or North and every DP to 2, and sets the available mask back to
        /// None.
        /// </summary>
        public void Reset()
        {         
            talker = String.Empty;            

            available = GSTAvailable.None;

            time = new TimeOfDay();
            timeDP = 2;
            rms = 0.0;
            rmsDP = 2;

            semiMajor = 0.0;
            semiMinor = 0.0;
            ellipseDP = 2;
            orientation = Heading.North;

            orientDP = 2;

            sdLatitude = 0.0;
            sdLongitude = 0.0;

            geogDP = 2;

            sdHeight = 0.0;

            heightDP = 2;
        }

        /// <summary>
        /// Assigns every field, including the mask and all DP values, so CreateTelegram on the copy
        /// flags and formats the same fields as on the source.
        /// </summary>
        public void Copy(GSTMessage gst)
        {            
            talker = gst.talker;

            available = gst.available;

            time = gst.time;
            timeDP = gst.timeDP;

            rms = gst.rms;
            rmsDP = gst.rmsDP;

            semiMajor = gst.semiMajor;
            semiMinor = gst.semiMinor;
            ellipseDP = gst.ellipseDP;

            orientation = gst.orientation;

            orientDP = gst.orientDP;

            sdLatitude = gst.sdLatitude;
            sdLongitude = gst.sdLongitude;

            geogDP = gst.geogDP;

            sdHeight = gst.sdHeight;

            heightDP = gst.heightDP;
        }



        /// <summary>
        /// Compares the talker, the time and the seven numeric values only. The available mask and
        /// the DP fields are not compared, so an unset RMS and an RMS explicitly set to 0.0 compare
        /// equal.
        /// </summary>
        public Boolean IsTheSameAs(GSTMessage gst)
        {
            if (Utility.Compare(talker, gst.talker) != 0)
                return false;
            
            if (time != gst.time)
                return false;

            if (rms != gst.rms)
                return false;

            if (semiMajor != gst.semiMajor)
                return false;

            if (semiMinor != gst.semiMinor)
                return false;

            if (orientation != gst.orientation)
                return false;

            if (sdLatitude != gst.sdLatitude)
                return false;

            if (sdLongitude != gst.sdLongitude)
                return false;

            if (sdHeight != gst.sdHeight)
                return false;

            return true;
        }

        #region # properties

        public virtual String Talker
        {
            get { return talker; }
            set { talker = value; }
        }

        #endregion

        public virtual String Type
        {
            get { return Name; }
        }

        /// <summary>
        /// Emits eight fields in a fixed order: time, RMS, semi-major, semi-minor, orientation,
        /// latitude SD, longitude SD and height SD. A field whose bit is missing becomes an empty
        /// item rather than being dropped. This keeps later fields at their positions and matches
        /// the item count Construct requires.
        /// </summary>
        public virtual Telegram CreateTelegram()
        {
            Telegram telegram = new Telegram(Type, Talker, String.Empty);

            if ((available & GSTAvailable.Time) == GSTAvailable.Time)
            {
                TimeOfDay t = time;
                // The time is rounded before it is split into hour, minute and second, so the
                // printed parts come from the rounded value.
                t.Round(timeDP);
                TimeOfDay.HMS hms = t.GetHMS();
                // The doubled braces survive this first Format as literal {0:00}{1:00}, which
                // gives two-digit hour and minute placeholders. The rest of the format, for the
                // seconds, comes from Utility.CreateFormatString. For example, 12 h 35 min 19.25 s
                // gives 1235 followed by the seconds text.
                String hmsFmtStr = String.Format("{{0:00}}{{1:00}}{0}", Utility.CreateFormatString(2, 2, timeDP, true));

                String timeStr = String.Format(hmsFmtStr, hms.Hour, hms.Minute, hms.Second);

                telegram.AddItem(timeStr);
            }
            else
                telegram.AddEmptyItem();

            if ((available & GSTAvailable.RMS) == GSTAvailable.RMS)
                telegram.AddItem(String.Format(Utility.CreateFormatString(0, rmsDP), rms));
            else
                telegram.AddEmptyItem();

            if ((available & GSTAvailable.SemiMajor) == GSTAvailable.SemiMajor)
                telegram.AddItem(String.Format(Utility.CreateFormatString(0, ellipseDP), semiMajor));
            else
                telegram.AddEmptyItem();

            if ((available & GSTAvailable.SemiMinor) == GSTAvailable.SemiMinor)
                telegram.AddItem(String.Format(Utility.CreateFormatString(0, ellipseDP), semiMinor));
            else
                telegram.AddEmptyItem();
            
            if ((available & GSTAvailable.Orientation) == GSTAvailable.Orientation)
                telegram.AddItem(String.Format(Utility.CreateFormatString(0, orientDP), orientation.Value));
            else
                telegram.AddEmptyItem();

            if ((available & GSTAvailable.SDLatitude) == GSTAvailable.SDLatitude)
                telegram.AddItem(String.Format(Utility.CreateFormatString(0, geogDP), sdLatitude));
            else
                telegram.AddEmptyItem();
            
            if ((available & GSTAvailable.SDLongitude) == GSTAvailable.SDLongitude)
                telegram.AddItem(String.Format(Utility.CreateFormatString(0, geogDP), sdLongitude));
            else
                telegram.AddEmptyItem();

            if ((available & GSTAvailable.SDHeight) == GSTAvailable.SDHeight)
                telegram.AddItem(String.Format(Utility.CreateFormatString(0, heightDP), sdHeight));
            else
                telegram.AddEmptyItem();
            

            return telegram;
        }

        public GSTAvailable Available
        {
            get { return available; }
        }
        

        public TimeOfDay Time
        {
            get { return time; }
            set { time = value; available |= GSTAvailable.Time; }
        }
        
        public Int32 TimeDP
        {
            get { return timeDP; }
            set { timeDP = value; }
        }


        public Double RMS
        {
            get { return rms; }
            set { rms = value; available |= GSTAvailable.RMS; }
        }
        
        public Int32 RMSDP
        {
            get { return rmsDP; }
            set { rmsDP = value; }
        }

        public Double SemiMajor
        {
            get { return semiMajor; }
            set { semiMajor = value; available |= GSTAvailable.SemiMajor; }
        }
        
        public Double SemiMinor
        {
            get { return semiMinor; }
            set { semiMinor = value; available |= GSTAvailable.SemiMinor; }
        }
        
        public Heading Orientation
        {
            get { return orientation; }
            set { orientation = value; available |= GSTAvailable.Orientation; }
        }

        public Int32 EllipseDP
        {
            get { return ellipseDP; }
            set { ellipseDP = value;}
        }
        
        public Int32 OrientDP
        {
            get { return orientDP; }
            set { orientDP = value; }
        }

        public Double LatitudeSD
        {
            get { return sdLatitude; }
            set { sdLatitude = value; available |= GSTAvailable.SDLatitude; }
        }
        
        public Double LongitudeSD
        {
            get { return sdLongitude; }
            set { sdLongitude = value; available |= GSTAvailable.SDLongitude; }
        }

        public Double HeightSD
        {
            get { return sdHeight; }
            set { sdHeight = value; available |= GSTAvailable.SDHeight; }
        }

        public Int32 GeogDP
        {
            get { return geogDP; }
            set { geogDP = value; }
        }

        public Int32 HeightDP
        {
            get { return heightDP; }
            set { heightDP = value; }
        }

        #region -- class Builder --

        /// <summary>
        /// Holds no state: Reset returns null and Construct creates a new GSTMessage for each
        /// telegram, so one Builder can be reused for any number of telegrams.
        /// </summary>
        public class Builder : IMessageBuilder
        {
            public Builder()
            {}

            public IMessage Reset()
            {
                return null;
            }

            public virtual Boolean Accepts(String type)
            {
                return (String.Compare(type, GSTMessage.Name, true) == 0);
            }

            /// <summary>
            /// Returns null unless the telegram has exactly eight items, indexed 0 to 7, and item 0
            /// is a number. Items 1 to 7 may each be a number or empty, and anything else rejects
            /// the whole telegram. Values go through the properties, so only non-empty fields end
            /// up flagged in available.
            /// </summary>
            public virtual IMessage Construct(Telegram telegram)
            {
                if (telegram.NmrItem != (1 + 7))
                    return null;

                GSTMessage gst = new GSTMessage();

                gst.Talker = telegram.Talker;

                if (!telegram.OKForNumber(0))   // UTC time
                    return null;

                gst.TimeDP = telegram[0].DP;

                Double dtime = telegram[0].Number;

                // Item 0 packs the time as hhmmss.ss. For example, 123519.25 gives hour 12, leaves
                // 3519.25, then gives minute 35 and seconds 19.25.
                Int32 hour = (Int32)(dtime / (10000));

                dtime -= hour * (10000);

                Int32 minute = (Int32)(dtime / (100));

                Double seconds = dtime - minute * (100);

                gst.Time = new TimeOfDay(hour, minute, seconds);

                Int32 itm = 1;

                if (telegram.OKForNumber(itm))
                {
                    gst.RMS = telegram[itm].Number;
                    // The DP fields are assigned directly because they have no link to the mask;
                    // each follows the DP of the field it was read from.
                    gst.rmsDP = telegram[itm].DP;
                }
                else if (!telegram.IsEmpty(itm))
                    return null;
                ++itm;

                // Starting at 0 and keeping the maximum lets one shared value fit whichever axis
                // arrived with more places. An axis with DP 1 and an axis with DP 2 give ellipseDP
                // 2 for both.
                gst.ellipseDP = 0;

                if (telegram.OKForNumber(itm))
                {
                    gst.SemiMajor = telegram[itm].Number;
                    if (telegram[itm].DP > gst.ellipseDP)
                        gst.ellipseDP = telegram[itm].DP;
                }
                else if (!telegram.IsEmpty(itm))
                    return null;
                ++itm;

                if (telegram.OKForNumber(itm))
                {
                    gst.SemiMinor = telegram[itm].Number;
                    if (telegram[itm].DP > gst.ellipseDP)
                        gst.ellipseDP = telegram[itm].DP;
                }
                else if (!telegram.IsEmpty(itm))
                    return null;
                ++itm;

                if (telegram.OKForNumber(itm))
                {
                    gst.Orientation = new Heading(telegram[itm].Number);
                    gst.orientDP = telegram[itm].DP;
                }
                else if (!telegram.IsEmpty(itm))
                    return null;
                ++itm;

                // The same maximum rule applies to the latitude and longitude deviations.
                gst.geogDP = 0;

                if (telegram.OKForNumber(itm))
                {
                    gst.LatitudeSD = telegram[itm].Number;
                    if (telegram[itm].DP > gst.geogDP)
                        gst.geogDP = telegram[itm].DP;
                }
                else if (!telegram.IsEmpty(itm))
                    return null;
                ++itm;
                
                if (telegram.OKForNumber(itm))
                {
                    gst.LongitudeSD = telegram[itm].Number;
                    if (telegram[itm].DP > gst.geogDP)
                        gst.geogDP = telegram[itm].DP;
                }
                else if (!telegram.IsEmpty(itm))
                    return null;
                ++itm;

                if (telegram.OKForNumber(itm))
                {
                    gst.HeightSD = telegram[itm].Number;
                    gst.heightDP = telegram[itm].DP;
                }
                else if (!telegram.IsEmpty(itm))
                    return null;

                return gst;
            }
        }

        #endregion
    }
}
