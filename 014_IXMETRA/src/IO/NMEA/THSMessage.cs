/*
 * Models an NMEA THS record, a heading plus a one-letter mode, and converts it to and from a
 * Telegram. Equality through ==, != and Equals looks only at talker and heading, and GetHashCode
 * is built from the same two, so the mode never affects equality. The nested Builder keeps one
 * working THSMessage and fills it from each telegram. It hands out a clone on success and returns
 * null, after resetting the working message, on any failure.
 */
using System;
using IXMETRA;

namespace IXMETRA.IO.NMEA
{
    public class THSMessage : IMessage
    {
        public static String Name = "THS";

        private String talker;

        private Heading heading;
        private THSMode mode;

        public THSMessage()
        {
            Reset();
        }

        /// <summary>
        /// Copies through the properties instead of calling Reset first. All three settable values
        /// are assigned, so the new instance takes every value from the source.
        /// </summary>
        public THSMessage(THSMessage message)
        {
            this.Talker = message.Talker;
            
            this.Heading = message.Heading;
            this.Mode = message.Mode;
        }

        /// <summary>
        /// The same reference, including both null, is equal, and exactly one null is unequal.
        /// Otherwise Talker and Heading decide, and Mode is ignored.
        /// </summary>
        public static bool operator == (THSMessage msg1, THSMessage msg2)
        {
            if (Object.ReferenceEquals(msg1, msg2))
                return true;
            if (Object.ReferenceEquals(msg1, null) || Object.ReferenceEquals(msg2, null))
                return false;
            if (msg1.Talker != msg2.Talker)
                return false;
            if (msg1.Heading != msg2.Heading)
                return false;

            return true;
        }

        /// <summary>
        /// Mirrors == step by step, so the two operators give opposite results for every pair.
        /// </summary>
        public static bool operator != (THSMessage msg1, THSMessage msg2)
        {
            if (Object.ReferenceEquals(msg1, msg2))
                return false;
            if (Object.ReferenceEquals(msg1, null) || Object.ReferenceEquals(msg2, null))
                return true;
            if (msg1.Talker != msg2.Talker)
                return true;
            if (msg1.Heading != msg2.Heading)
                return true;

            return false;
        }

        public override bool Equals(object obj)
        {
            if (Object.ReferenceEquals(obj, this))
                return true;

            THSMessage msg = obj as THSMessage;
            if (Object.ReferenceEquals(msg, null))
                return false;
            else
                return (msg == this);
        }

        /// <summary>
        /// XORs the talker and heading hashes, the same two values == compares, so messages that
        /// are equal give equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            return talker.GetHashCode() ^ heading.GetHashCode();
        }

        public THSMessage Clone()
        {
            return new THSMessage(this);
        }

        public void Reset()
        {
            Talker = String.Empty;
            Heading = Heading.North;
            Mode = THSMode.NotValid;
        }

        public virtual String Talker
        {
            get { return talker; }
            set { talker = value; }
        }

        public Heading Heading
        {
            get { return heading; }
            set { heading = value; }
        }

        public THSMode Mode
        {
            get { return mode; }
            set { mode = value; }
        }

        public virtual String Type
        {
            get { return Name; }
        }

        public virtual Telegram CreateTelegram()
        {
            Telegram telegram = new Telegram(Type, Talker, String.Empty);

            // Writes two fields: the heading formatted with the rf1 specifier, then the mode
            // letter from GetModeIndicator.
            telegram.AddItem(String.Format("{0:rf1}", this.Heading));
            telegram.AddItem(GetModeIndicator(mode));

            return telegram;
        }


        /// <summary>
        /// Maps V, A, M, E and S to modes, matching case exactly. Any other text, including an
        /// empty string, becomes NotValid.
        /// </summary>
        public void SetMode(String modeIndicator)
        {
            switch (modeIndicator)
            {
                case "V":
                    mode = THSMode.NotValid;
                    break;
                case "A":
                    mode = THSMode.Autonomous;
                    break;
                case "M":
                    mode = THSMode.ManualInput;
                    break;
                case "E":
                    mode = THSMode.Estimated;
                    break;
                case "S":
                    mode = THSMode.Simulator;
                    break;
                default:
                    mode = THSMode.NotValid;
                    break;
            }
        }

        /// <summary>
        /// Inverse of SetMode for the five listed modes, so each one round-trips. Any other value
        /// falls through to V.
        /// </summary>
        public static String GetModeIndicator(THSMode thsMode)
        {
            switch (thsMode)
            {
                case THSMode.Autonomous:
                    return "A";
                case THSMode.Estimated:
                    return "E";
                case THSMode.ManualInput:
                    return "M";
                case THSMode.Simulator:
                    return "S";
                case THSMode.NotValid:
                    return "V";
            }

            return "V";
        }



        #region -- class Builder --

        public class Builder : IMessageBuilder
        {
            /// <summary>
            /// Working message reused by every Construct call. Callers receive a clone made by the
            /// copy constructor, not this instance.
            /// </summary>
            private THSMessage message;

            public Builder()
            {
                message = new THSMessage();
                Reset();
            }

            /// <summary>
            /// Clears the working message and returns null, which lets the failure paths in
            /// Construct reset and reject in one statement.
            /// </summary>
            public IMessage Reset()
            {
                message.Reset();
                return null;
            }

            public virtual Boolean Accepts(String type)
            {
                return (String.Compare(type, THSMessage.Name, true) == 0);
            }

            /// <summary>
            /// Item 0 must be numeric or the result is null. The mode in item 1 is optional, and a
            /// missing or non-text value gives NotValid. Any exception from the telegram calls also
            /// yields null.
            /// </summary>
            public virtual IMessage Construct(Telegram telegram)
            {
                try
                {
                    message.Talker = telegram.Talker;

                    if (telegram.OKForNumber(0))   // Heading
                        message.Heading = new Heading(telegram.GetNumber(0));
                    else
                        return Reset();

                    if (telegram.OKForText(1)) // Mode
                        message.SetMode(telegram.GetText(1));
                    else 
                        message.SetMode("");
                    
                    return message.Clone();
                }
                catch (Exception)
                {
                    return Reset();
                }
            }
        }

        #endregion
    }
}
