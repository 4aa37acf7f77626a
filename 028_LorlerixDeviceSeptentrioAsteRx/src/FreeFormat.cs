using System;
using IXMETRA.IO;

namespace Lorlerix.Device.SeptentrioAsteRx
{
    /// <summary>
    /// A class for representing free-format, human-readable messages -
    /// which are typically the response from the device
    /// to a command
    /// </summary>
    public class FreeFormat : Lorlerix.API.GPSInfo, ISeptentrioInfo
    {
        /// <summary>
        /// Internal name used for the message.
        /// </summary>
        public static string Type = "FREEFORMAT";

        /// <summary>
        /// Numeric ID for the message.
        /// </summary>
        public static int Ident = 9999;

        /// <summary>
        /// Indicator of whether the received message is prompted by a query, as opposed
        /// to a spontaneous output.
        /// </summary>
        private bool isInfo;

        /// <summary>
        /// Filled only by SetFrom. NmrLine and GetLine will throw if they are called before a
        /// successful SetFrom.
        /// </summary>
        string[] theArray;

        /// <summary>
        /// Constructor.
        /// </summary>
        public FreeFormat()
            : base(Ident, Type, Type)
        {
            Zero();
        }

        public void Zero()
        {
            isInfo = false;
        }


        /// <summary>
        /// virtual function to decode a data message that corresponds to  class instance.
        /// </summary>
        public virtual bool SetFrom(Message message)
        {
            // Clears the previous state first, so a failed decode never leaves a stale isInfo
            // behind.
            Zero();

            try
            {
                // Line-splitting only on '\n' leaves any '\r' at the end of each line.
                theArray = message.Data.DirectString().Split('\n');

                int nmrLine = theArray.Length;

                // Split always returns at least one element, so this check does not catch empty
                // text.
                if (nmrLine < 1)
                    return false;

                // '&' to differentiate between command and info FreeFormat -- excluding CommandDenied, PowerDown
                isInfo = (theArray[0][6] == '&');
            }
            catch (Exception)
            {
                // A line shorter than seven characters makes the index throw, and that is reported
                // here as a failed decode.
                Zero();
                return false;
            }
            return true;
        }


        public int NmrLine()
        {
            return theArray.Length;
        }

        public string GetLine(int i)
        {
            return theArray[i];
        }

        public Boolean IsVersionFile()
        {
            // The trailing space is part of the keyword, so the first line must match it exactly.
            string versionFileKeyword = "$PolaR&: GetVersionFile ";

            if (theArray.Length < 1)
                return false;

            return theArray[0].TrimEnd('\r') == versionFileKeyword;
        }
    }
}
