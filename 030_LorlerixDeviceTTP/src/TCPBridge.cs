/*
 * Holds two TCP port numbers parsed from a TCPBridge reply; the static Query encodes as
 * "getTCPBridge" plus CRLF. SetFrom requires a valid, non-query message with the TCPBridge ident
 * and at least two parameters, and it returns false before Zero when any check fails.
 */
using System;
using Lorlerix.API.Logging;

namespace Lorlerix.Device.TTP {
    public class TCPBridge : ITTPInfo {
        public static readonly MsgID ID = MsgID.TCPBridge;
        public static readonly string Type = "TCPBridge";
        public static readonly Message Query;

        static TCPBridge( ) {
            Query = new Message( "get", Type, true );
        }
        public TCPBridge( ) { Zero( ); }
        public string TheType { get { return Type; } }
        private int tcpPort1;
        public int TCPPort1 { get { return this.tcpPort1; } }
        private int tcpPort2;
        public int TCPPort2 { get { return this.tcpPort2; } }
        private string tcpState;
        public string TCPState { get { return this.tcpState; } }

        public void Zero( ) {
            this.tcpPort1 = 0;
            this.tcpPort2 = 0;
            this.tcpState = null;
        }
        public bool SetFrom( Message message ) {
            try {
                if( !message.IsValid || message.IsQuery ) {
                    return false;
                }
                if( message.Ident != ID ) {
                    return false;
                }
                // Both ports are required, so the message needs at least two parameters.
                if( message.Count < 2 ) {
                    return false;
                }
                Zero( );
                // Each port goes through GetIntParam: "8000" and "(8000)" both give 8000, and text
                // with no digits gives 0, which matches the cleared value.
                this.tcpPort1 = message.GetIntParam( 0 );
                this.tcpPort2 = message.GetIntParam( 1 );
            } catch( Exception ex ) {
                TTP.Log( "Caught exception", "Error parsing message " + message.Type + ": " + ex.Message, EventType.Error );
                Zero( );
                return false;
            }
            return true;
        }
    }
}
