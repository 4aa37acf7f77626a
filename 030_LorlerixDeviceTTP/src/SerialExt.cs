/*
 * Holds the five serial-line settings from a SerialExt reply as unparsed strings. SetFrom requires
 * a valid, non-query message with the SerialExt ident and at least five parameters. It checks all
 * of this before Zero runs, so a short or mismatched message returns false and keeps the previous
 * settings.
 */
using System;
using Lorlerix.API.Logging;

namespace Lorlerix.Device.TTP {
    public class SerialExt : ITTPInfo {
        public static readonly MsgID ID = MsgID.SerialExt;
        public static readonly string Type = "SerialExt";
        public static readonly Message Query;

        public SerialExt( ) { Zero( ); }
        public string TheType { get { return Type; } }
        private string comPort;
        public string ComPort { get { return this.comPort; } }
        private string baudRate;
        public string BaudRate { get { return this.baudRate; } }
        private string dataBits;
        public string DataBits { get { return this.dataBits; } }
        private string stopBits;
        public string StopBits { get { return this.stopBits; } }
        private string parity;
        public string Parity { get { return this.parity; } }

        public void Zero( ) {
            this.comPort = null;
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
                // All five settings are required. Fewer parameters reject the message without
                // touching the current values.
                if( message.Count < 5 ) {
                    return false;
                }
                // The order is fixed: port, baud rate, data bits, stop bits, parity. Values stay
                // as strings and are not range-checked.
                Zero( );
                this.comPort = message[0];
                this.baudRate = message[1];
                this.dataBits = message[2];
                this.stopBits = message[3];
                this.parity = message[4];
            } catch( Exception ex ) {
                // On an exception the failure is logged and every field is reset to null.
                TTP.Log( "Caught exception", "Error parsing message " + message.Type + ": " + ex.Message, EventType.Error );
                Zero( );
                return false;
            }
            return true;
        }
    }
}
