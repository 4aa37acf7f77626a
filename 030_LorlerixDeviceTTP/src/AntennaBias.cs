/*
 * Holds the device type and state strings from an AntennaBias reply and fills them from a decoded
 * Message. The static Query is a "get" query whose Encode output is "getAntennaBias" plus CRLF.
 * SetFrom checks validity, the query flag, the ident and the parameter count before touching any
 * field, so a rejected message leaves the previous values in place.
 */
using System;
using Lorlerix.API.Logging;

namespace Lorlerix.Device.TTP {
    public class AntennaBias : ITTPInfo {
        public static readonly MsgID ID = MsgID.AntennaBias;
        public static readonly string Type = "AntennaBias";
        public static readonly Message Query;

        static AntennaBias( ) {
            Query = new Message( "get", Type, true );
        }
        public AntennaBias( ) { Zero( ); }
        public string TheType { get { return Type; } }
        private string deviceType;
        public string DeviceType { get { return this.deviceType; } }
        private string state;
        public string State { get { return this.state; } }

        public void Zero( ) {
            this.deviceType = null;
            this.state = null;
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
                // Parameters are positional, and any past the second are ignored.
                Zero( );
                this.deviceType = message[0];
                this.state = message[1];
            } catch( Exception ex ) {
                // Any exception is logged and both fields are cleared, so a false return after a
                // throw leaves them null.
                TTP.Log( "Caught exception", "Error parsing message " + message.Type + ": " + ex.Message, EventType.Error );
                Zero( );
                return false;
            }
            return true;
        }
    }
}
