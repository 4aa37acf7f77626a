/*
 * Treats each decoded RTCM message as status input, skipping any types passed to IgnoreMatch, and
 * ignores raw byte arrival. Start hands the device to the base, then builds an RTCMComponent
 * reading through an IOComponent bound to that same device. Cycle must be called to pump that
 * component, and Dispose tears it down.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using IXMETRA.AppDefn.IO;
using IXMETRA.IO;

namespace Lorlerix.API.Tools.StatusMonitor
{
    public class RTCMMonitor : CommsMonitor
    {
        private IOComponent rtcmIO;
        private RTCMComponent rtcmComp;
        /// <summary>
        /// Types to ignore, not to match; an empty list ignores none.
        /// </summary>
        private List<int> specificTypes = new List<int>();

        public RTCMMonitor()
        {
            StatusName = "RTCM comms monitor";
        }

        public override void Start( string host, int port )
        {
            // Host and port are wrapped in a CheckedClientSocketDevice and sent through the device
            // overload.
            Start( new CheckedClientSocketDevice( host, port ));
        }

        public override void Start( IXMETRA.IO.Device rtcmDevice )
        {
            base.Start( rtcmDevice );
            // Runs after base.Start because ConfigureRTCM binds to the Device property.
            ConfigureRTCM();
        }

        /// <summary>
        /// Specify what RTCM messages to ignore.
        /// </summary>
        /// <param name="newTypes">Array of different message types to ignore.</param>
        public void IgnoreMatch( params int[] newTypes )
        {
            // Replaces the earlier list; for example, IgnoreMatch(3) stops type 3 messages
            // counting while all others still count.
            specificTypes = new List<int>( newTypes );
        }

        public override void Cycle()
        {
            base.Cycle();
            // rtcmComp is null until Start, so a Cycle before Start only cycles the base.
            if ( rtcmComp != null )
            {
                rtcmComp.Cycle();
            }
        }

        protected override void OnBytesIn( Bytes notUsed )
        {
            // We don't care what is happening at the raw byte level.  
            // Just means that we have connectivity - which is why we
            // are not looking for heartbeats or any of that stuff.
            // 
            // i.e. absences of data = problem.  Need to check increments.
        }

        private void OnRTCMMessage( RTCMComponent notUsed, IXMETRA.IO.RTCM.Message msg )
        {
            // The header ident is what is compared against the ignore list.
            if ( specificTypes.Count == 0 ||
                 !specificTypes.Contains( msg.TheHeader.ident ))
            {
                NewInputArrived();
            }
        }

        private void ConfigureRTCM()
        {
            rtcmComp = new RTCMComponent( 1000 );
            rtcmComp.RTCMMessage += new RTCMComponent.RTCMMessageHandler( OnRTCMMessage );
            rtcmIO = new IOComponent( 9999 );
            // The IOComponent reads from the monitor's own device rather than opening another one.
            rtcmIO.Device.SetExternal( Device );
            rtcmComp.InitShared(rtcmIO);
        }

        [ Conditional( "STATUS_DEBUG" )]
        private void DumpMessage( IXMETRA.IO.RTCM.Message msg )
        {
            string output = StatusName + ": ";
            if ( msg != null )
            {
                output += string.Format( "type {0} : {1}",
                                         msg.GetType(),
                                         msg.TheHeader != null ? msg.TheHeader.Desc : "null header" );

            }
            else
            {
                output += "null message";
            }
        }

        public override void Dispose( bool disposing )
        {
            if ( disposing )
            {
                if ( rtcmComp != null )
                {
                    // A new delegate for the same method compares equal, so this removes the
                    // handler added in ConfigureRTCM.
                    rtcmComp.RTCMMessage -= 
                        new RTCMComponent.RTCMMessageHandler(OnRTCMMessage);
                    rtcmComp.Dispose();
                    rtcmComp = null;
                }
                rtcmIO = null;
            }
            // The base is disposed whether or not disposing is true.
            base.Dispose( disposing );
        }
    }
}
