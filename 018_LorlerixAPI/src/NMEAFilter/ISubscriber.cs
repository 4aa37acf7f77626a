/*
 * A named NMEA consumer with an output server socket, a list of wanted sentence types and an event
 * for changes to that list.
 */
using IXMETRA.IO;

using System;
using System.Collections.Generic;

namespace Lorlerix.API.NMEAFilter
{
    public interface ISubscriber
    {
        string name { get; set; }
        ServerSocketDevice socketOut { get; set; }

        List<NMEAType> types { get; set; }

        void UpdateSocket(NMEAMessage data);
        void UpdateSubscription(ISubscriber sub);

        event EventHandler typesChanged;
    }
    
}
