/*
 * Holds a port name and its state string from a SerialLine reply. SetFrom accepts only a valid,
 * non-query message with the SerialLine ident and at least two parameters, and it checks these
 * before clearing anything, so a rejected message keeps the previous pair.
 */
using System;
using Lorlerix.API.Logging;

namespace Lorlerix.Device.TTP {
    public class SerialLine : ITTPInfo {
        public static readonly MsgID ID = MsgID.SerialLine;
        public static readonly string Type = "SerialLine";
        public static readonly Message Query;

        public SerialLine( ) { Zero( ); }
        public string TheType { get { return Type; } }
        private string comPort;
        public string ComPort { get { return this.comPort; } }
        private string comPortState;
        public string ComPortState { get { return this.comPortState; } }

        public void Zero( ) {
            this.comPort = null;
            this.comPortState = null;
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
                // The first parameter becomes ComPort and the second ComPortState; later
                // parameters are dropped.
                Zero( );
                this.comPort = message[0];
                this.comPortState = message[1];
            } catch( Exception ex ) {
                // On failure the exception is logged and both fields return to null.
                TTP.Log( "Caught exception", "Error parsing message " + message.Type + ": " + ex.Message, EventType.Error );
                Zero( );
                return false;
            }
            return true;
        }
    }
}
