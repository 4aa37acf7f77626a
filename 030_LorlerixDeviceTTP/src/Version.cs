/*
 * Holds one piece of version data per reply: the first parameter names the part, and the second
 * carries its value. The static Query uses "lst", encoding as "lstVersion" plus CRLF. SetFrom
 * checks validity, the query flag, the ident and a two-parameter minimum before changing anything.
 * The public setters let callers gather the parts from several replies into one object.
 */
using System;
using Lorlerix.API.Logging;

namespace Lorlerix.Device.TTP {
    public class Version : ITTPInfo {
        public static readonly MsgID ID = MsgID.Version;
        public static readonly string Type = "Version";
        public static readonly Message Query;

        static Version( ) {
            Query = new Message("lst", Type, true);
        }
        public Version( ) { Zero( ); }
        public string TheType { get { return Type; } }
        private int softwareversion;
        public int SoftwareVersion { get { return this.softwareversion; } set { this.softwareversion = value; } }
        private int subversion;
        public int Subversion { get { return this.subversion; } set { this.subversion = value; } }
        private string patch;
        public string Patch { get { return this.patch; } set { this.patch = value; } }
        private int build;
        public int Build { get { return this.build; } set { this.build = value; } }

        public void Zero( ) {
            this.softwareversion = 0;
            this.subversion = 0;
            // Patch is cleared to an empty string, not null, unlike the other string fields in
            // these info classes.
            this.patch = "";
            this.build = 0;
        }
        public bool SetFrom( Message message ) {
            try {
                if( !message.IsValid || message.IsQuery ) {
                    return false;
                }
                if( message.Ident != ID ) {
                    return false;
                }
                if( message.Count < 2 ) {
                    return false;
                }
                // Zero runs first, so after a successful call only the part named by the first
                // parameter holds a parsed value, and the others are back at 0 or "".
                Zero( );
                // The key comparison is case-sensitive, so "Major" matches nothing. An unknown key
                // leaves every field zeroed, yet SetFrom still returns true.
                if( string.Compare( message[0], "major" ) == 0 ) {
                    // Params "major","(3)" give SoftwareVersion 3; non-numeric text gives 0.
                    this.SoftwareVersion = message.GetIntParam(1);
                } else if( string.Compare( message[0], "minor" ) == 0 ) {
                    this.Subversion = message.GetIntParam( 1 );
                } else if( string.Compare( message[0], "patch" ) == 0 ) {
                    // Patch is kept as raw text, so a value such as "3a" is stored unchanged.
                    this.Patch = message[1];
                } else if( string.Compare( message[0], "build" ) == 0 ) {
                    this.Build = message.GetIntParam( 1 );
                }
            } catch( Exception ex ) {
                TTP.Log( "Caught exception", "Error parsing message " + message.Type + ": " + ex.Message, EventType.Error );
                Zero( );
                return false;
            }
            return true;
        }
    }
}
