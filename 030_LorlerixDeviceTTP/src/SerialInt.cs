/*
 * Holds a device type, a device port and four serial settings from a SerialInt reply, all kept as
 * strings. SetFrom needs a valid, non-query message with the SerialInt ident and at least six
 * parameters. Each check runs before Zero, so a rejected message leaves the old values.
 */
using System;
using Lorlerix.API.Logging;

namespace Lorlerix.Device.TTP {
    public class SerialInt : ITTPInfo {
        public static readonly MsgID ID = MsgID.SerialInt;
        public static readonly string Type = "SerialInt";
        public static readonly Message Query;

        public SerialInt( ) { Zero( ); }
        public string TheType { get { return Type; } }
        private string deviceType;
        public string DeviceType { get { return this.deviceType; } }
        private string devicePort;
        public string DevicePort { get { return this.devicePort; } }
        private string baudRate;
        public string BaudRate { get { return this.baudRate; } }
        private string dataBits;
        public string DataBits { get { return this.dataBits; } }
        private string stopBits;
        public string StopBits { get { return this.stopBits; } }
        private string parity;
        public string Parity { get { return this.parity; } }

        public void Zero( ) {
            this.deviceType = null;
            this.devicePort = null;
            this.baudRate = null;
            this.dataBits = null;
            this.stopBits = null;
            this.parity = null;
        }
        public bool SetFrom( Message message ) {
            try {
                if( !message.IsValid || message.IsQuery ) {
                    return false;
                }
                if( message.Ident != ID ) {
                    return false;
                }
                // All six positions must be present; one missing parameter makes the whole message
                // rejected.
                if( message.Count < 6 ) {
                    return false;
                }
                // The order is fixed: device type, device port, baud rate, data bits, stop bits,
                // parity. Any parameters beyond six are ignored, and no value is range-checked.
                Zero( );
                this.deviceType = message[0];
                this.devicePort = message[1];
                this.baudRate = message[2];
                this.dataBits = message[3];
                this.stopBits = message[4];
                this.parity = message[5];
            } catch( Exception ex ) {
                // Any exception is logged, and all six fields are set back to null before false is
                // returned.
                TTP.Log( "Caught exception", "Error parsing message " + message.Type + ": " + ex.Message, EventType.Error );
                Zero( );
                return false;
            }
            return true;
        }
    }
}
