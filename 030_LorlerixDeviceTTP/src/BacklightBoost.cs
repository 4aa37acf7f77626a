/*
 * Holds the single light-state string from a BacklightBoost reply and fills it from a decoded
 * Message through SetFrom; the static Query encodes as "getBacklightBoost" plus CRLF. A message
 * that is invalid, is a query, carries another ident or has no parameters is rejected before Zero
 * runs, so the old value survives.
 */
using System;
using Lorlerix.API.Logging;

namespace Lorlerix.Device.TTP {
    public class BacklightBoost : ITTPInfo {
        public static readonly MsgID ID = MsgID.BacklightBoost;
        public static readonly string Type = "BacklightBoost";
        public static readonly Message Query;

        static BacklightBoost( ) {
            Query = new Message( "get", Type, true );
        }
        public BacklightBoost( ) { Zero( ); }
        public string TheType { get { return Type; } }
        private string lightState;
        public string LightState { get { return this.lightState; } }

        public void Zero( ) {
            this.lightState = null;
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
                // Only the first parameter is read: params "on","x" give LightState "on".
                this.lightState = message[0];
            } catch( Exception ex ) {
                TTP.Log( "Caught exception", "Error parsing message " + message.Type + ": " + ex.Message, EventType.Error );
                Zero( );
                return false;
            }
            return true;
        }
    }
}
