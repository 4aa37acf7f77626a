/*
 * Represents one text command or reply line: an operation prefix, a type string, and
 * comma-separated parameters. A static table maps each type string to a MsgID, and a message
 * counts as valid only when that lookup gives a positive ident. Incoming text goes through
 * SetFromDecoder, and the info classes then read it through the indexer and GetIntParam. Outgoing
 * text comes from Encode, which caches its result in sentMessage until a parameter or type change
 * clears the cache. SetFromHeader can set that cache directly, and Encode then returns it
 * unchanged.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Lorlerix.Device.TTP {
    public class Message {
        public delegate void Handler( Message message );
        /// <summary>
        /// Pairs a MsgID with the type string that maps to it; GetIdent scans a list of these
        /// pairs.
        /// </summary>
        public class MessageIdent {
            MsgID ident;
            string type;
            public MessageIdent( MsgID _ident, string _type ) { ident = _ident; type = _type; }
            public MsgID Ident { get { return ident; } }
            public string Type { get { return type; } }
        }

        public const int MaxSendCount = 20;
        private bool isQuery;
        private MsgID ident;
        private DateTime timeOfArrival;
        private string operation;
        private string type;

        /// <summary>
        /// Cached wire text without the trailing CRLF. Null means Encode must rebuild it, and
        /// AddParam, ResetParam and Reset all set it back to null.
        /// </summary>
        private string sentMessage;
        private List<string> param;
        private static List<MessageIdent> MessageIdents = new List<MessageIdent>( );

        /// <summary>
        /// Reset sets it to 0. The copy constructor does not copy it, so a copy starts at 0.
        /// </summary>
        public int sentCount;

        /// <summary>
        /// Builds the table that GetIdent searches. If a type string were registered twice, the
        /// earlier entry would win because the scan stops at the first match.
        /// </summary>
        static Message( ) {
            Register( MsgID.SerialLine, SerialLine.Type );
            Register( MsgID.SerialExt, SerialExt.Type );
            Register( MsgID.SerialInt, SerialInt.Type );
            Register( MsgID.AntennaBias, AntennaBias.Type );
            Register( MsgID.ModuleReset, ModuleReset.Type );
            Register( MsgID.SerialMapping, SerialMapping.Type );
            Register( MsgID.ConfigAccess, ConfigAccess.Type );
            Register( MsgID.Version, Version.Type );
            Register( MsgID.Modules, Modules.Type );
            Register( MsgID.Thermal, Thermal.Type );
            Register( MsgID.BacklightBoost, BacklightBoost.Type );
            Register( MsgID.TCPBridge, TCPBridge.Type );
            Register( MsgID.ModulePower, ModulePower.Type );
            Register( MsgID.Routing, Routing.Type );
        }

        /// <summary>
        /// Starts with no type, MsgID.Unknown and a null operation, ready for SetFromDecoder or
        /// SetType.
        /// </summary>
        public Message( ) {
            this.param = new List<string>( );
            Reset( );
        }
        public Message( string operation, string type ) : this( operation, type, false ) {
        }
        /// <summary>
        /// The ident is looked up from the type string at once, so an unregistered type makes the
        /// message invalid.
        /// </summary>
        public Message( string operation, string type, bool isQuery ) {
            this.operation = operation;
            this.type = type;
            this.param = new List<string>( );
            this.isQuery = isQuery;
            this.ident = GetIdent( this.type );
        }

        /// <summary>
        /// The parameter list is copied, so adding to either message later does not affect the
        /// other.
        /// </summary>
        public Message( Message other ) {
            this.isQuery = other.isQuery;
            this.ident = other.ident;
            this.timeOfArrival = other.timeOfArrival;
            this.operation = other.operation;
            this.type = other.type;
            this.sentMessage = other.sentMessage;
            this.param = new List<string>( other.param );
        }

        public bool IsQuery { get { return isQuery; } }
        public bool IsValid { get { return ((int)ident) > 0; } }
        public DateTime TimeOfArrival { get { return timeOfArrival; } set { timeOfArrival = value; } }
        /// <summary>
        /// Indexes the parameter list and throws ArgumentOutOfRangeException past Count, which is
        /// why the SetFrom methods check Count first.
        /// </summary>
        public string this[ int i ] { get { return param[i]; } }
        public string Type { get { return type; } }
        public int Count { get { return param.Count; } }
        public MsgID Ident { get { return ident; } }
        public string SentMessage { get { return sentMessage; } }


        // Pull an int out of something like "(123)"
        private static int GetEmbeddedInt(string value) {
            // Keeps digits, plus a minus sign only as the very first character, then parses.
            // "(123)" gives 123, "-4V" gives -4, "(-4)" gives 4 because the sign is not first, and
            // "1-2" gives 12. "abc" leaves an empty string that TryParse rejects, setting ret to
            // 0; a digit run too long for int also gives 0.
            StringBuilder sb = new StringBuilder();
            for (int i = 0, iEnd = value.Length; i < iEnd; i++) {
                char c = value[i];
                if ( (c >= '0' && c <= '9') || ( i == 0 && c == '-')) {
                    sb.Append(c);
                }
            }
            int ret = -1;
            int.TryParse( sb.ToString(), out ret );
            return ret;
        }


        public int GetIntParam(int i) {
            string s = param[i];
            int ret;
            // Plain integers parse directly; only text such as "(5000)" falls through to digit
            // extraction.
            if ( int.TryParse(s, out ret) ) {
                return ret;
            }
            return GetEmbeddedInt( s );
        }
        // Translates a Type-string to the respective message ID
        private static MsgID GetIdent( string type ) {
            // Linear, case-sensitive ordinal comparison on the type string; no match yields
            // MsgID.Unknown.
            int iEnd = MessageIdents.Count;
            for( int i = 0; i < iEnd; i++ ) {
                if( MessageIdents[ i ].Type == type ) {
                    return MessageIdents[i].Ident;
                }
            }
            return MsgID.Unknown;
        }
        public static void Register( MsgID ident, string type ) {
            MessageIdents.Add( new MessageIdent( ident, type ) );
        }
        /// <summary>
        /// Clears everything except operation, so a message keeps its "get" or "lst" prefix through
        /// SetType.
        /// </summary>
        public void Reset() {
            this.type = string.Empty;
            this.isQuery = false;
            this.ident = MsgID.Unknown;
            this.sentMessage = string.Empty;
            ResetParam();
            this.sentCount = 0;
            this.sentMessage = null;
        }
        public void ResetParam() {
            this.param.Clear();
            this.sentMessage = null;
        }
        public void AddParam(string text) {
            this.param.Add(text);
            this.sentMessage = null;
        }
        public void SetType(string type) {
            SetType( type, false );
        }
        /// <summary>
        /// Reset runs first, so parameters and the cached text are dropped. A null or empty type
        /// leaves the message at MsgID.Unknown.
        /// </summary>
        public void SetType(string type, bool isQuery) {
            Reset();
            if (!string.IsNullOrEmpty(type)) {
                this.type = type;
                this.isQuery = isQuery;
                this.ident = GetIdent( type );
            }
        }
        /// <summary>
        /// Puts no separator between operation and type. Operation "get", type "SerialMapping" and
        /// params "COM1","5000" give "getSerialMapping,COM1,5000" plus CRLF. The text without CRLF
        /// is cached, so a later call returns it without rebuilding.
        /// </summary>
        public string Encode() {
            if (this.sentMessage != null) {
                return this.sentMessage + "\r\n";
            }

            StringBuilder sb = new StringBuilder();
            sb.Capacity = 300;
            sb.Append( operation );
            sb.Append( type );
            for ( int i = 0, iEnd = param.Count; i < iEnd; i++) {
                sb.Append ( "," );
                sb.Append( param[i] );
            }
            this.sentMessage = sb.ToString();
            return ( this.sentMessage + "\r\n" );
        }

        /// <summary>
        /// Splits on every comma, even inside quotes. The first piece becomes the type and the rest
        /// become parameters with spaces and double quotes trimmed. On a message from the
        /// parameterless constructor, the input SerialMapping, "COM1", 5000 yields params COM1 and
        /// 5000 and the cached text "SerialMapping,COM1,5000". An unregistered type keeps no
        /// parameters.
        /// </summary>
        public void SetFromDecoder( string msg ) {
            Reset();
            if (!string.IsNullOrEmpty(msg)) {
                string[] list = msg.Split( new char[]{ ',' } );
                int iEnd = list.Length;
                SetType( list[0].Trim());
                if (IsValid) {
                    for (int i = 1; i < iEnd; i++) {
                        param.Add( list[i].Trim().Trim('"') );
                    }
                }
                // Fills the cache from the cleaned fields, so SentMessage holds the trimmed text,
                // not the raw input.
                Encode();
            }
        }

        public void SetFromHeader( string header ) {
            // A colon at index below 3, or no colon (-1), leaves the message unchanged.
            int i = header.IndexOf(':');
            if ( i < 3 ) {
                return;
            }
            // Takes the text after the colon up to any '[': "ABC: getVersion [1]" gives
            // "getVersion". A '[' before the colon makes the length negative, and Substring
            // throws.
            int j = header.IndexOf( "[" );
            if (j < 0) {
                this.sentMessage = header.Substring(i + 1 ).Trim();
            } else {
                this.sentMessage = header.Substring(i + 1, j - i - 1 ).Trim();
            }
        }
    }
}
