/*
 * Holds the latest raw line of one NMEA type and raises newData each time Parse stores a line; the
 * event args carry the message itself. Parse writes only the first slot of the seven-slot Body and
 * never sets Sentences or SentenceId.
 */
using System;

namespace Lorlerix.API.NMEAFilter
{
    public class NMEAMessageEventHandlerArgs : EventArgs
    {
        public NMEAMessage nmeaMsg { get; private set; }

        public NMEAMessageEventHandlerArgs(NMEAMessage nmeaMsg)
        {
            this.nmeaMsg = nmeaMsg;
        }
    }

    public class NMEAMessage
    {
        public event EventHandler<NMEAMessageEventHandlerArgs> newData;

        string[] body = new string[7];
        public string[] Body { get { return body; } set { body = value; } }

        NMEAType type = NMEAType.None;
        public NMEAType Type { get { return type; } set { type = value; } }

        int sentences = 0;
        public int Sentences { get{ return sentences; } set { sentences = value; } }

        int sentenceId = 0;
        public int SentenceId { get { return sentenceId; } set { sentenceId = value; } }

        public NMEAMessage()
        {
        }

        /// <summary>
        /// Replaces the type and body[0], then raises newData synchronously, so handlers already
        /// see the new line.
        /// </summary>
        public void Parse(string msg, NMEAType msgType)
        {
            type = msgType;
            body[0] = msg;
            RaiseNMEAMsgEvent(this);
        }

        protected virtual void RaiseNMEAMsgEvent(NMEAMessage msg)
        {
            if (newData != null)
                newData(this, new NMEAMessageEventHandlerArgs(msg));
        }
    }
}
