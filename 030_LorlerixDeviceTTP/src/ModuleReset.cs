/*
 * Holds the device type and state strings from a ModuleReset reply and fills them from a decoded
 * Message. The static Query encodes as "getModuleReset" plus CRLF. SetFrom returns false without
 * changing anything unless the message is valid, is not a query, carries the ModuleReset ident and
 * has at least two parameters.
 */
using System;
using Lorlerix.API.Logging;

namespace Lorlerix.Device.TTP {
    public class ModuleReset : ITTPInfo {
        public static readonly MsgID ID = MsgID.ModuleReset;
        public static readonly string Type = "ModuleReset";
        public static readonly Message Query;

        static ModuleReset( ) {
            Query = new Message("get", Type, true);
        }
        public ModuleReset( ) { Zero( ); }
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
                // Fields are filled by position from the first two parameters; the rest are
                // ignored.
                Zero( );
                this.deviceType = message[0];
                this.state = message[1];
            } catch( Exception ex ) {
                // A thrown exception is logged, and Zero leaves the object empty before false is
                // returned.
                TTP.Log( "Caught exception", "Error parsing message " + message.Type + ": " + ex.Message, EventType.Error );
                Zero( );
                return false;
            }
            return true;
        }
    }
}
