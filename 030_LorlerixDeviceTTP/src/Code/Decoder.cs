using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace Lorlerix.Device.TTP.Code
{
    /// <summary>
    /// Decoder for generating each message from the char stream
    /// </summary>
    public class Decoder
    {
        /// <summary>
        ///  Error information
        /// </summary>
        public class Error
        {
            /// <summary>
            /// Error code
            /// </summary>
            public ErrorCode Code { get; private set; }

            /// <summary>
            /// Detail of the error message
            /// </summary>
            public string Detail { get; private set; }

            /// <summary>
            /// Constructor of the error object
            /// </summary>
            /// <param name="code">error code</param>
            /// <param name="detail">error message</param>
            public Error(ErrorCode code, string detail)
            {
                Code = code;
                Detail = detail;
            }
        }

        /// <summary>
        /// status of the decoder
        /// </summary>
        public enum Status
        {
            /// <summary>
            /// searching a possible message header
            /// </summary>
            Searching,          
            /// <summary>
            /// the message header been found
            /// </summary>
            MessageHeader,    
            /// <summary>
            /// normal reading the message body
            /// </summary>
            Reading,            
            /// <summary>
            /// corrupt data 
            /// </summary>
            Corrupt,            
            /// <summary>
            /// a new message received, the data could be acquired through ::GetMessage
            /// </summary>
            NewMessage,         
            /// <summary>
            /// a command prompt
            /// </summary>
            Prompt,             

            /// <summary>
            /// error message from the master
            /// </summary>
            ErrorEvent          
        }


        /// <summary>
        /// terminator
        /// </summary>
        public static byte[] Terminator = { 0x54, 0x54, 0x50, 0x3e };

        /// <summary>
        /// Lines that start with this header carry a status or error code and go to ProcessHeader
        /// instead of the message parser.
        /// </summary>
        private const string ttpHeader = "$TTP";

        private int terminatorCount = 0;
        private Message message = new Message();
        private StringBuilder text = new StringBuilder();

        /// <summary>
        /// Constructor
        /// </summary>
        public Decoder()
        {
            // Only the starting capacity is set; the buffer can still grow if no newline, prompt
            // or carriage return arrives.
            text.Capacity = 300;
            Reset();

            // Error handling
            ReportedErrors = new List<Error>();
            ReportedErrors.Clear();
        }

        /// <summary>
        /// Get the formed new message
        /// </summary>
        /// <returns>message</returns>
        public Message GetMessage() { return message; }

        /// <summary>
        /// List of error messages
        /// </summary>
        public List<Error> ReportedErrors { get; private set; }

        /// <summary>
        /// Process a byte from the serial port
        /// </summary>
        /// <param name="b">the incoming data</param>
        /// <returns>status of the data stream</returns>
        public Status AddChar (byte b)
        {
            // Each byte becomes one char, so the stream is read as single-byte text.
            char c = (char)b;

            // Collect the data along
            text.Append(c);

            // Deal with the prompt processing
            if (b == Terminator[terminatorCount])
            {
                int len = Terminator.Length;
                // While the bytes match the terminator sequence they are reported as Reading and
                // are not checked for CR or LF; all four in a row give a Prompt and empty the
                // buffer.
                terminatorCount++;
                if (terminatorCount == len)
                {
                    Clear();
                    return Status.Prompt;
                }
                else
                {
                    return Status.Reading;
                }
            }
            else
            {
                // A mismatch restarts the match at zero, and the same byte is not retried as the
                // first terminator byte.
                terminatorCount = 0;
            }

            // For a new line
            if (c == '\n')
            {
                // A newline discards everything collected so far, so a reply must end in CR before
                // its LF or it is lost.
                Clear();
                return Status.Searching;
            }
            // end of the message
            if (c == '\r')
            {
                return NewMessage();
            }
            
            return Status.Reading;
        }

        /// <summary>
        /// Empty the buffer
        /// </summary>
        public void Clear()
        {
            text.Remove(0, text.Length);
            terminatorCount = 0;
        }

        ///<summary>
        /// Reset the decoder, clear the  buffer and the message
        /// </summary>
        public void Reset()
        {
            message.Reset();
            Clear();
        }

        private Status NewMessage()
        {
            Status res = Status.NewMessage;

            // Error handling
            ReportedErrors.Clear();

            // Process the header
            string str = text.ToString ();
            if ( str.StartsWith ( ttpHeader ) )
                return ProcessHeader ( str );

            // The buffer is cleared only on this path; after ProcessHeader the header text stays
            // until the next LF or prompt.
            message.SetFromDecoder(text.ToString());
            Clear();
            if (message.IsValid)
            {
                res = Status.NewMessage;
            }
            else
            {
                res = Status.Corrupt;
            }
            return res;            
        }

        private Status ProcessHeader ( string header )
        {
            int colonPos = header.IndexOf ( ':' );
            // The three characters just before the first colon are the code; for "$TTP-RC200: ..."
            // these are "200".
            if ( colonPos < 3 ) return Status.Corrupt;
            string errorCode = header.Substring ( colonPos - 3, 3 );

            // Parse the error code
            int error = -1;
            if ( !int.TryParse ( errorCode, out error ) ) return Status.Corrupt;

            // For normal header, ignore it for now
            message.SetFromHeader ( header );
            
            try
            {
                switch ( error )
                {
                    case 0:
                        return Status.MessageHeader;

                    case 200:
                        {
                            Regex thermalRegex = new Regex ( @"\[thermal error - ([0-9a-fA-F]{1})\]" );
                            // The search starts at the colon. A single hex digit is a fan bitmask,
                            // so "a" (binary 1010) means fans 2 and 4 have stopped.
                            Match thermalMatch = thermalRegex.Match ( header, colonPos );
                            if ( thermalMatch.Success )
                            {
                                uint fanError = 0;
                                if ( !uint.TryParse(thermalMatch.Groups[1].Value, out fanError))
                                    fanError = (uint)(thermalMatch.Groups[1].Value[0] - 'a' + 10);

                                for ( int fan = 0; fan < 4; fan++ ) if ( ( fanError & ( 1 << fan ) ) != 0 )
                                    ReportedErrors.Add( new Error ( ErrorCode.ThermalError, "Fan " + ( fan + 1 ) + " stopped" ) );
                            }
                            else
                                ReportedErrors.Add ( new Error ( ErrorCode.ThermalError, "Unknown fan status" ) );

                            return Status.ErrorEvent;
                        }

                    // Codes 1 and 2 carry a text detail, taken from between the colon and the
                    // first "[".
                    case 1:
                    case 2:
                    {
                        ErrorCode code = (ErrorCode)error;

                        Regex reRegex = new Regex ( @"TTP-RC\d+:\s*(.*)\s*\[" );
                        Match reMatch = reRegex.Match ( header );
                        string detail = "";
                        if ( reMatch.Success ) 
                            detail = reMatch.Groups[1].Value.Trim();
                        else 
                            detail = "";                         

                        ReportedErrors.Add ( new Error (code, detail ) );
                        return Status.ErrorEvent;
                    }

                    case 3:
                    case 4:
                    case 100:
                    case 300:
                    {
                        ReportedErrors.Add ( new Error ( (ErrorCode) error, "" ) );
                        return Status.ErrorEvent;                        
                    }
                        
                }
            }
            catch ( Exception ) { }

            // Unlisted codes, and any exception in the switch, end here with the code number as
            // the detail.
            ReportedErrors.Add ( new Error ( ErrorCode.UnknownError, "Code: " + error ) );
            return Status.ErrorEvent;
        }
    }
}
