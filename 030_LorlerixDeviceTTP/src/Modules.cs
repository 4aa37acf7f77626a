/*
 * Parses one Modules reply, which describes a single slot, into a slot name, device type and
 * model, an identification switch and a carrier ID. The static Query uses the "lst" operation and
 * encodes as "lstModules" plus CRLF. The parameter count decides which fields carry data, and
 * fields with nothing to report keep -1 or the literal "empty".
 */
using System;
using Lorlerix.API.Logging;

namespace Lorlerix.Device.TTP {
    public class Modules : ITTPInfo {
        public static readonly MsgID ID = MsgID.Modules;
        public static readonly string Type = "Modules";
        public static readonly Message Query;
        
        static Modules( ) {
            Query = new Message("lst", Type, true);
        }
        public Modules( ) {
            Zero( );
        }
        public string TheType { get { return Type; } }
        private string slot;
        public string Slot { get { return this.slot; } }
        private string deviceType;
        public string DeviceType { get { return this.deviceType; } }
        private string deviceModel;
        public string DeviceModel { get { return this.deviceModel; } }
        private int identSwitch;
        public int IdentSwitch { get { return this.identSwitch; } }
        private int carrierID;
        public int CarrierID { get { return this.carrierID; } }

        public void Zero() {
            this.slot = null;
            this.deviceType = null;
            this.deviceModel = null;
            // -1 marks an integer field that has no value, as distinct from a parsed 0.
            this.identSwitch = -1;
            this.carrierID = -1;
        }
        public bool SetFrom( Message message ) {
            try {
                if( !message.IsValid || message.IsQuery ) {
                    return false;
                }
                if( message.Ident != ID ) {
                    return false;
                }
                // A reply needs at least a slot and one more field.
                if( message.Count < 2 ) {
                    return false;
                }
                Zero();
                this.slot = message[0];
                
                // The parameter count picks the layout. With five or more parameters only Slot is
                // set, and the rest stay at their Zero values (null and -1).
                switch( message.Count ) {
                    case 2: 
                        // With only slot and one other field, both strings are set to the literal
                        // "empty".
                        this.deviceType = "empty";
                        this.deviceModel = "empty";
                        this.identSwitch = -1;
                        this.carrierID = -1;
                        break;
                    case 3:
                        // Module: empty
                        if (string.Compare(message[1],"undefined",true) == 0) {
                            // The comparison ignores case, so "UNDEFINED" also matches. Params
                            // "2","undefined","(7)" give carrier ID 7 through GetIntParam.
                            this.deviceType = "empty";
                            this.deviceModel = "undefined";
                            this.identSwitch = -1;
                            this.carrierID = message.GetIntParam(2);
                        } else { 
                            this.deviceType = message[1];
                            this.deviceModel = message[2];
                            this.identSwitch = -1;
                            this.carrierID = -1;
                        }
                        break;
                    case 4:
                        this.deviceType = message[1];
                        this.deviceModel = message[2];
                        // Params "3","X","Y","12" give IdentSwitch 12; text with no digits gives
                        // 0.
                        this.identSwitch = message.GetIntParam(3);
                        this.carrierID = -1;
                        break;
                }
            } catch( Exception ex ) {
                TTP.Log( "Caught exception", "Error parsing message " + message.Type + ": " + ex.Message, EventType.Error );
                Zero( );
                return false;
            }
            return true;
        }
    }
}
