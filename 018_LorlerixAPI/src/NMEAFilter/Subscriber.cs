/*
 * An output subscriber with a name, a list of NMEA types and a ServerSocketDevice. UpdateSocket
 * sends a message's raw line plus a newline only when the message's type is in the list.
 * UpdateSubscription replaces the list and raises typesChanged; assigning types directly raises
 * nothing.
 */
using System;
using IXMETRA.IO;
using System.Collections.Generic;

namespace Lorlerix.API.NMEAFilter
{
    public class Subscriber : ISubscriber
    {
        string _name;
        public string name { get { return _name; } set { _name = value; } }

        ServerSocketDevice _nmeaSocketOut = null;
        public ServerSocketDevice socketOut { get { return _nmeaSocketOut; } set { _nmeaSocketOut = value; } }

        List<NMEAType> _types = null;
        public List<NMEAType> types { get { return _types; } set { _types = value; } }

        public void UpdateSocket(NMEAMessage msg)
        {
            if (types.Contains(msg.Type))
            {
                _nmeaSocketOut.SendString(msg.Body[0] + Environment.NewLine);
            }
        }

        /// <summary>
        /// Shares sub's list object instead of copying it, so later changes to either list show in
        /// both.
        /// </summary>
        public void UpdateSubscription(ISubscriber sub)
        {
            _types = sub.types;
            OnTypesChanged();
        }

        protected virtual void OnTypesChanged()
        {
            if (typesChanged != null)
                typesChanged(this, null);
        }

        public event EventHandler typesChanged;

        /// <summary>
        /// Copies only the name; types start empty and, unlike the name-and-port constructor, no
        /// socket is created.
        /// </summary>
        public Subscriber(ISubscriber sub)
        {
            _name = sub.name;
            _types = new List<NMEAType>();
        }
        public Subscriber(string name, int port)
        {
            _name = name;
            _types = new List<NMEAType>();

            _nmeaSocketOut = new ServerSocketDevice(port);
        }
    }
}
