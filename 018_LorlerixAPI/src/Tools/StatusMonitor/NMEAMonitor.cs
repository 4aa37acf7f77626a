/*
 * Counts parsed NMEA sentences as status input, optionally only those whose header is in a chosen
 * set, and republishes each counted sentence through MessageReceived.
 */
using System;
using System.Collections.Generic;
using Lorlerix.API.Device;

namespace Lorlerix.API.Tools.StatusMonitor
{
    public class NMEAMonitor : ParsedCommsMonitor
    {
        private List<string> specificTypes = new List<string>();

        /// <summary>
        /// Raised for each sentence the monitor counts.
        /// </summary>
        public event EventHandler<NMEAMessageEventArgs> MessageReceived;

        public NMEAMonitor() :
            base( new StdStreamParser() )
        {
            StatusName = "NMEA comms monitor";
        }

        public StdStreamParser Parser
        {
            get { return parser as StdStreamParser; }
        }

        /// <summary>
        /// Specify what NMEA messages to match on.
        /// </summary>
        /// <param name="newTypes">Array of different message types to match.</param>
        public void MatchOnly( params string[] newTypes )
        {
            // Replaces any earlier set and stores headers uppercased, so matching ignores case;
            // calling with no arguments restores matching every sentence.
            specificTypes = new List<string>();
            foreach ( string mType in newTypes )
            {
                specificTypes.Add( mType.ToUpper());
            }
        }

        protected override void OnMessage( IMessage message )
        {
            StdNMEAMessage msg = message as StdNMEAMessage;

            // An empty set means every sentence counts; NewInputArrived runs before subscribers
            // are told.
            if ( specificTypes.Count == 0 || 
                 specificTypes.Contains( msg.Header.ToUpper()))
            {
                NewInputArrived();
                MessageReceived?.Invoke( this, new NMEAMessageEventArgs( msg ));
            }
        }
    }
}
