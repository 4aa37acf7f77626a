/*
 * Holds a port name and the TCP port mapped to it, parsed from a SerialMapping reply. The static
 * Query encodes as "getSerialMapping" plus CRLF. SetFrom validates the message and requires two
 * parameters before it resets anything.
 */
using System;
using Lorlerix.API.Logging;

namespace Lorlerix.Device.TTP {
    public class SerialMapping : ITTPInfo {
        public static readonly MsgID ID = MsgID.SerialMapping;
        public static readonly string Type = "SerialMapping";
        public static readonly Message Query;

        static SerialMapping( ) {
            Query = new Message( "get", Type, true );
        }
        public SerialMapping( ) { Zero( ); }
        public string TheType { get { return Type; } }
        private string comPort;
        public string ComPort { get { return this.comPort; } }
        private int tcpPort;
        public int TCPPort { get { return this.tcpPort; } }

        public void Zero( ) {
            this.comPort = null;
            // 0 is the cleared value, and it also results from an unparseable port parameter.
            this.tcpPort = 0;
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
                Zero( );
                this.comPort = message[0];
                // GetIntParam turns "5000" or "(5000)" into 5000, and text with no digits into 0,
                // the same value Zero sets.
                this.tcpPort = message.GetIntParam( 1 );
            } catch( Exception ex ) {
                TTP.Log( "Caught exception", "Error parsing message " + message.Type + ": " + ex.Message, EventType.Error );
                Zero( );
                return false;
            }
            return true;
        }
    }
}
