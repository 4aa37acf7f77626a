/*
 * Models an NMEA ZDA record, a time of day and a calendar date, and converts it to and from a
 * Telegram. CreateTelegram writes six items: the time, day, month and year, then two empty items.
 * Builder.Construct accepts only telegrams with that same count, reads the first four items and
 * ignores the last two. The DateTime property joins the two parts into one DateTime or splits one
 * into them.
 */
using System;
using IXMETRA;

namespace IXMETRA.IO.NMEA
{
    public class ZDAMessage : IMessage
    {
        public static string Name = "ZDA";        

        private string talker;       

        private TimeOfDay time;

        private Date date;

        /// <summary>
        /// Passed to Round and to the seconds format when the time is written, and taken from the
        /// incoming field's DP in Construct. Reset sets it to 0.
        /// </summary>
        private int timeDP;

        public ZDAMessage()
        {
            Reset();
        }

        public ZDAMessage(ZDAMessage message)
        {
            Copy(message);
        }


        public ZDAMessage Clone()
        {
            return new ZDAMessage(this);
        }

        public void Reset()
        {  
            talker = String.Empty;           
            time = new TimeOfDay();
            date = Date.Acclaimed;
            timeDP = 0;
        }

        /// <summary>
        /// Time and timeDP are assigned directly, while the date goes through Date.Clone.
        /// </summary>
        public void Copy(ZDAMessage zda)
        {
            this.talker = zda.talker;            
            this.time = zda.time;
            this.date = zda.date.Clone();
            this.timeDP = zda.timeDP;
        }



        /// <summary>
        /// timeDP is not compared, so the same time read at two different precisions counts as the
        /// same.
        /// </summary>
        public Boolean IsTheSameAs(ZDAMessage zda)
        {
            if (Utility.Compare(this.talker, zda.talker) != 0)
                return false;
            
            if (this.time != zda.time)
                return false;
            
            if (this.date != zda.date)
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

        public virtual Telegram CreateTelegram()
        {
            Telegram telegram = new Telegram(Type, Talker, String.Empty);

            TimeOfDay t = time;
            t.Round(timeDP);
            TimeOfDay.HMS hms = t.GetHMS();
            String hmsFmtStr = String.Format("{{0:00}}{{1:00}}{0}", Utility.CreateFormatString(2, 2, timeDP, true));

            String timeStr = String.Format(hmsFmtStr, hms.Hour, hms.Minute, hms.Second);

            telegram.AddItem(timeStr);

            // Day and month are zero-padded to two digits and the year to four; a day of 5 is
            // written as 05.
            telegram.AddItem(String.Format("{0:00}", date.Day));
            telegram.AddItem(String.Format("{0:00}", (int)date.Month));
            telegram.AddItem(String.Format("{0:0000}", date.Year));

            // Two trailing empty items bring the count to the six items Construct checks for.
            telegram.AddEmptyItem();
            telegram.AddEmptyItem();

            return telegram;
        }

        public Int32 TimeDP
        {
            get { return timeDP; }
            set { timeDP = value; }
        }
        
        public TimeOfDay Time
        {
            get { return time; }
            set { time = value; }
        }        
        
        public Date Date
        {
            get { return date; }
            set { date = value; }
        }

        public DateTime DateTime
        {
            // Adds the time of day, as time.Seconds seconds, to the date's DateTime. The setter
            // replaces both date and time but leaves talker and timeDP unchanged.
            get { return Date.AsDateTime + TimeSpan.FromSeconds(time.Seconds); }
            set { date = new Date(value); time = new TimeOfDay(value); }
        }
        #region -- class Builder --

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
                return (String.Compare(type, ZDAMessage.Name, true) == 0);
            }

            public virtual IMessage Construct(Telegram telegram)
            {
                // Exactly six items are required, and items 4 and 5 are never read.
                if (telegram.NmrItem != (1 + 5))
                    return null;

                ZDAMessage zda = new ZDAMessage();

                zda.Talker = telegram.Talker;

                if (!telegram.OKForNumber(0))
                    return null;

                zda.TimeDP = telegram[0].DP;

                Double dtime = telegram[0].Number;

                // Splits the hhmmss.ss number: 83000.5 gives hour 8, leaves 3000.5, then gives
                // minute 30 and seconds 0.5.
                Int32 hour = (Int32)(dtime / (10000));

                dtime -= hour * (10000);

                Int32 minute = (Int32)(dtime / (100));

                Double seconds = dtime - minute * (100);

                zda.Time = new TimeOfDay(hour, minute, seconds);

                if (!telegram.OKForInteger(1))
                    return null;

                if (!telegram.OKForInteger(2))
                    return null;

                if (!telegram.OKForInteger(3))
                    return null;

                // Items 1, 2 and 3 are the day, the month and the year, and all three must be
                // integers before the Date is built.
                zda.Date = new Date(telegram[1].Integer, (Month)telegram[2].Integer, telegram[3].Integer);

                return zda;
            }
        }

        #endregion
    }
}
