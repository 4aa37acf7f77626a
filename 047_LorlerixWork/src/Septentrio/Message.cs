/*
 * Represents one receiver message: a type name, whether it is a query, its raw data bytes and a
 * time stamp. A query encodes as a one-line exeSBFOnce command naming the shared static Port and
 * the type. SetFreeform and SetReply instead tag received bytes with the FreeFormat or Reply type
 * and mark the message as not a query.
 */
using System;
using System.Windows.Forms;
using IXMETRA.IO;
using Lorlerix.API;

namespace Lorlerix.Work.Septentrio
{
    public class Message : GPSMessage
    {
        private Bytes data;
        private DateTime when;
        private bool isQuery;
        private string type;

        /// <summary>
        /// Shared by every Message. Encode writes it into each command, and PortKnown is true only
        /// when it is neither null nor empty.
        /// </summary>
        public static String Port = null;

        public Message(string type, bool isQuery)
        {
            this.type = type;
            Data = null;
            this.isQuery = isQuery;
        }

        public Message()
        {
            type = string.Empty;
            Data = null;
            isQuery = true;
        }

        public virtual bool IsQuery
        {
            get { return isQuery; }
        }

        /// <summary>
        /// This method hides Object.GetType. Through a Message reference it returns the type name
        /// string; through an object reference, the System.Type method runs instead.
        /// </summary>
        public virtual string GetType()
        {
            return type;
        }

        public virtual void Reset()
        {
            type = string.Empty;
            isQuery = true;
            Data = null;
        }

        public void SetType(string type)
        {
            // The one-argument form always marks the message as not a query.
            SetType(type, false);
        }

        public void SetType(string type, bool isQuery)
        {
            this.type = type;
            this.isQuery = isQuery;
        }

        public void SetFreeform(Bytes buffer)
        {
            Data = buffer;
            SetType(FreeFormat.Type);
        }

        public void SetReply(Bytes buffer)
        {
            Data = buffer;
            SetType(Reply.Type);
        }

        public Bytes Data
        {
            get { return data; }
            set { data = value; }
        }

        public static bool PortKnown
        {
            get
            {
                return (!string.IsNullOrEmpty(Port));
            }
        }

        public virtual Bytes Encode()
        {
            // Space for 300 bytes is reserved up front. Example: with Port COM1 and type DOP, the
            // result is the text exeSBFOnce,COM1,DOP followed by CR LF.
            var t = new Bytes();
            t.Reserve(300);
            t.Add("exeSBFOnce");
            t.Add(",");
            t.Add(Port);
            t.Add(",");
            t.Add(type);
            t.Add("\r\n");
            return t;
        }

        public DateTime When
        {
            get { return when; }
            // Only stored here; callers set it and read it.
            set { when = value; }
        }
    }
}
