/*
 * Parses one NMEA-style sentence into a header and a list of parameters, and offers a checksum
 * test on the raw text. The full sentence bytes stay as the message content.
 */
using System;
using System.Collections.Generic;
using IXMETRA.IO;

namespace Lorlerix.API.Device
{
    /// <summary>
    /// One NMEA-style sentence, "$HEADER,p1,p2,...*HH". Header is the address field without the
    /// '$'; Parameters are the fields after it, without the checksum.
    /// </summary>
    public class StdNMEAMessage : StdMessage
    {
        private readonly string header;
        private readonly List<string> parameters = new List<string>();

        public StdNMEAMessage(Bytes sentence)
            : base("NMEA message", sentence)
        {
            // The leading '$' or '!' is removed so that Header starts with the address itself.
            string text = sentence.DirectString().Trim();
            if (text.StartsWith("$") || text.StartsWith("!"))
            {
                text = text.Substring(1);
            }
            // Only the text after the last '*' is dropped as the checksum. For example,
            // "$GPGGA,1,2*4F" gives header "GPGGA" and parameters "1" and "2".
            int star = text.LastIndexOf('*');
            if (star >= 0)
            {
                text = text.Substring(0, star);
            }
            // Empty fields are kept, so "A,,B" has an empty string as its first parameter.
            string[] fields = text.Split(',');
            header = fields[0];
            for (int i = 1; i < fields.Length; i++)
            {
                parameters.Add(fields[i]);
            }
        }

        public string Header
        {
            get { return header; }
        }

        public List<string> Parameters
        {
            get { return parameters; }
        }

        /// <summary>
        /// True when the sentence carries no checksum or a checksum that matches its text.
        /// </summary>
        public static bool ChecksumValid(string sentence)
        {
            string text = sentence.Trim();
            int star = text.LastIndexOf('*');
            if (star < 0)
            {
                return true;
            }
            // Two characters must follow the '*'; any characters after those two are ignored.
            if (star + 3 > text.Length)
            {
                return false;
            }
            int sum = 0;
            // XOR of every character between the leading '$' and the '*'. For example, "$AB*03":
            // 'A' is 0x41 and 'B' is 0x42, and 0x41 XOR 0x42 = 0x03, so the sentence matches.
            for (int i = 1; i < star; i++)
            {
                sum ^= text[i];
            }
            int given;
            return int.TryParse(text.Substring(star + 1, 2), System.Globalization.NumberStyles.HexNumber, null, out given)
                && given == sum;
        }

        public override string ToString()
        {
            return Content.DirectString().Trim();
        }
    }
}
