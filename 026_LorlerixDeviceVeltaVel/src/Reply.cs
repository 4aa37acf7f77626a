using System;
using Lorlerix.API;
using IXMETRA.IO;
using System.IO;

namespace Lorlerix.Device.VeltaVel {
    /// <summary>
    /// Implements the REPLY response. Novatel specific message.
    /// </summary>
    public class Reply : GPSInfo, IWelterexInfo
    {
        #region Member Variables
        string[] theArray;
        string response;
        bool isXML = false;
        /// <summary>
        /// Filled on first use by GetXML and returned from then on.
        /// </summary>
        string xmlContent = null;

        #endregion
        #region Constructor
        /// <summary>
        /// The one and only empty constructor
        /// </summary>
        public Reply()
            : base(Ident, Type, Type)
        {
            Zero();
        }
        #endregion
        #region Implementation
        /// <summary>
        /// Reset to the default parameters
        /// </summary>
        public void Zero()
        {
            // Zero does not clear theArray.
            response = string.Empty;
            isXML = false;
            xmlContent = null;
        }

        /// <summary>
        /// Interprets the message to determine the relevant parameters
        /// </summary>
        /// <param name="message">The message to interpret</param>
        /// <returns>True if the message type was applicable, there were no errors interpreting the data and the message yielded usable parameters. Else false.</returns>
        public virtual bool SetFrom(Message message)
        {
            Zero();

            try {
                Bytes data = message.Data;
                // The first 4 bytes hold the message length, not reply text.
                data.RemoveFront(4); // Remove 4-byte msg length field
                var str = data.DirectString();
                // The lines keep any trailing carriage return; only the first line is trimmed,
                // into response.
                theArray = str.Split('\n');
                this.isXML = (str.IndexOf("<?xml") >= 0);

                int n = theArray.Length;
                // Split always returns at least one element, so this condition is never true.
                if (n < 1 && !this.isXML)
                    return false;
                            
                response = theArray[0].Trim();
            }
            catch(Exception)
            {
                Zero();
                return false;
            }

            return true;
        }

        #endregion

        #region Properties

        public int NmrLine {
            // theArray is null until SetFrom has run, so calling this before then throws.
            get { return theArray.Length; }
        }

        public string GetLine(int i) {
            return theArray[i];
        }

        public string Response
        {
            get { return response; }
        }

        public bool IsXML {
            get { return this.isXML;  }
            private set { isXML = value;  }
        }

        public string GetXML() {
            // Throws unless the last parsed reply contained "<?xml".
            if (!this.IsXML)
                throw new System.InvalidOperationException("Message is not XML-based");

            if (xmlContent != null)
                return xmlContent;

            var str = String.Join("\n", theArray);
            var start = str.IndexOf("?>");

            if (start < 0)
                throw new System.IO.InvalidDataException("message is not xml format");

            // Step past the two characters of "?>" so that the XML declaration is left out.
            start = start + 2;
            var m = Decoder.FindPrompt(str);
            if (m.Success) {
                // Cuts the text from the receiver prompt onward, when a prompt is found.
                str = str.Remove(m.Index, str.Length - m.Index);
            }

            // Remove any trailing spaces, linefeeds and/or * and CRC code
            var i = str.LastIndexOf('>');
            // Keeps everything through the last '>'. For example, if "?>" ends at index 20 and the
            // last '>' is at index 99, characters 21 to 99 are kept.
            xmlContent = str.Substring(start, i - start+1).Trim();
            return xmlContent;
        }


        #endregion // Properties

        #region Static

        /// <summary>
        /// The ident for the message type
        /// </summary>
        public static string Type = "REPLY";
        /// <summary>
        /// The ident for the message type
        /// </summary>
        public static int Ident = 9998;
        #endregion
    }
}
