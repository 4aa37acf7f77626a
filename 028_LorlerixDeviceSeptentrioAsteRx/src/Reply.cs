/*
 * Holds the text of a "$R" reply frame collected by Decoder, split into lines, with its trimmed
 * first line as the response. SetFrom drops the first four bytes, splits the rest on '\n' and
 * records whether an XML declaration appears anywhere. GetXML later cuts out the XML between that
 * declaration and the trailing port prompt and caches it in xmlContent.
 */
using System;
using IXMETRA.IO;

namespace Lorlerix.Device.SeptentrioAsteRx
{
    public class Reply : Lorlerix.API.GPSInfo, ISeptentrioInfo
    {
        public static string Type = "REPLY";

        public static int Ident = 9998;

        string[] theArray;

        private string response;

        private string xmlContent;

        /// <summary>
        /// Constructor
        /// </summary>
        public Reply()
            : base(Ident, Type, Type)
        {
            Zero();
        }

        public void Zero()
        {
            response = string.Empty;
            xmlContent = null;
            IsXML = false;
        }


        public virtual bool SetFrom(Message message)
        {
            Zero();

            try
            {
                IXMETRA.IO.Bytes msg = message.Data;
                
                // The first four bytes include the "$R" synch picked up by Decoder.
                msg.RemoveFront(4);

                string msgStr = msg.DirectString();
                theArray = msgStr.Split('\n');

                IsXML = msgStr.IndexOf("<?xml") >= 0;

                int nmrLine = theArray.Length;

                if (nmrLine < 1 && !IsXML)
                    return false;

                // Trim also removes the '\r' left by splitting on '\n'.
                response = theArray[0].Trim();
            }
            catch (Exception)
            {
                Zero();
                return false;
            }
            return true;
        }

        public int NmrLine
        {
            get
            {   
                return theArray.Length;
            }
        }

        public string GetLine(int i)
        {
            return theArray[i];
        }

        public string Response
        {
            get { return response; }
        }

        public bool IsXML { get; private set; }

        /// <summary>
        /// For "&lt;?xml version=\"1.0\"?&gt;\n&lt;a/&gt;\nCOM1&gt;", the declaration end and the
        /// "COM1&gt;" prompt are cut away and "&lt;a/&gt;" is returned.
        /// </summary>
        public string GetXML()
        {
            if (!IsXML)
                throw new InvalidOperationException("Message is not XML-based");

            if (xmlContent != null)
                return xmlContent;

            var asText = string.Join("\n", theArray);
            int endOfStartTag = asText.IndexOf(@"?>");

            if (endOfStartTag < 0)
                throw new System.IO.InvalidDataException("message is not xml format");

            endOfStartTag += 2;

            var promptMatch = Decoder.FindPrompt(asText);
            // Removes everything from the first prompt match to the end, so the prompt's '>' is
            // not taken as the end of the XML.
            if (promptMatch.Success)
                asText = asText.Remove(promptMatch.Index, asText.Length - promptMatch.Index);

            int lastChar = asText.LastIndexOf('>');
            // Takes the text after "?>" up to and including the last '>', then trims it.
            xmlContent = asText.Substring(endOfStartTag, lastChar - endOfStartTag + 1).Trim();
            return xmlContent;
        }
    }
}
