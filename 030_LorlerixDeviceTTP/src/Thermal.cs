/*
 * Holds an item name and its value from a Thermal reply, both as strings. The static Query is
 * built with the type "ThermalStatus", so it encodes as "getThermalStatus" plus CRLF, while
 * replies are matched on the Thermal ident. SetFrom checks the message and requires two parameters
 * before clearing the fields.
 */
using System;
using Lorlerix.API.Logging;

namespace Lorlerix.Device.TTP {
    public class Thermal : ITTPInfo {
        public static readonly MsgID ID = MsgID.Thermal;
        public static readonly string Type = "Thermal";
        public static readonly Message Query;

        static Thermal( ) {
            Query = new Message("get", Type + "Status", true);
        }
        public Thermal( ) { Zero( ); }
        public string TheType { get { return Type; } }
        public void Zero( ) {
            this.item = null;
            this.value = null;
        }
        private string item;
        public string Item { get { return this.item; } }
        private string value;
        public string Value { get { return this.value; } }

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
                // The first parameter is the item and the second its value; they are kept as text
                // without parsing.
                Zero( );
                this.item = message[0];
                this.value = message[1];
            } catch( Exception ex ) {
                // An exception is logged, and both fields are reset to null.
                TTP.Log( "Caught exception", "Error parsing message " + message.Type + ": " + ex.Message, EventType.Error );
                Zero( );
                return false;
            }
            return true;
        }
    }
}
