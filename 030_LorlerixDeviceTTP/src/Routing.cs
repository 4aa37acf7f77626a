/*
 * Holds whether routing is on, parsed from a routing reply. The type string is lowercase
 * "routing", and GetIdent matches it case-sensitively, so a decoded "Routing" maps to no ident and
 * is rejected by SetFrom.
 */
using System;
using Lorlerix.API.Logging;

namespace Lorlerix.Device.TTP {
    public class Routing : ITTPInfo {
        public static readonly MsgID ID = MsgID.Routing;
        public static readonly string Type = "routing";
        public static readonly Message Query;

        static Routing( ) {
            // The operation is empty, so Encode yields just "routing" plus CRLF.
            Query = new Message( "", Type, true );
        }
        public Routing( ) { Zero( ); }
        public string TheType { get { return Type; } }
        private bool enabled;
        public bool RoutingEnabled { get { return this.enabled; } }

        public void Zero( ) {
            this.enabled = false;
        }
        public bool SetFrom( Message message ) {
            try {
                if( !message.IsValid || message.IsQuery ) {
                    return false;
                }
                if( message.Ident != ID ) {
                    return false;
                }
                if( message.Count < 1 ) {
                    return false;
                }
                Zero( );
                // "on" in any case, such as "ON", enables routing; any other text, such as "off"
                // or "1", leaves it false.
                this.enabled = message[0].ToLower() == "on";
            } catch( Exception ex ) {
                TTP.Log( "Caught exception", "Error parsing message " + message.Type + ": " + ex.Message, EventType.Error );
                Zero( );
                return false;
            }
            return true;
        }
    }
}
