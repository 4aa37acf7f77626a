/*
 * Holds the device type and access strings from a ConfigAccess reply; the static Query encodes as
 * "getConfigAccess" plus CRLF. SetFrom runs its checks (valid, not a query, matching ident, at
 * least two parameters) before Zero, so a failed check returns false with the earlier values kept.
 */
using System;
using Lorlerix.API.Logging;

namespace Lorlerix.Device.TTP {
    public class ConfigAccess : ITTPInfo {
        public static readonly MsgID ID = MsgID.ConfigAccess;
        public static readonly string Type = "ConfigAccess";
        public static readonly Message Query;

        static ConfigAccess( ) {
            Query = new Message("get", Type, true);
        }
        public ConfigAccess( ) { Zero( ); }
        public string TheType { get { return Type; } }
        private string deviceType;
        public string DeviceType { get { return this.deviceType; } }
        private string access;
        public string Access { get { return this.access; } }

        public void Zero( ) {
            this.deviceType = null;
            this.access = null;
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
                // The first parameter becomes DeviceType and the second Access; any after that are
                // ignored.
                Zero( );
                this.deviceType = message[0];
                this.access = message[1];
            } catch( Exception ex ) {
                // After a throw the fields are cleared, so callers see null rather than a partial
                // result.
                TTP.Log( "Caught exception", "Error parsing message " + message.Type + ": " + ex.Message, EventType.Error );
                Zero( );
                return false;
            }
            return true;
        }
    }
}
