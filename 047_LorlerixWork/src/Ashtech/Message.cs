using System;
using System.Text;
using IXMETRA;
using IXMETRA.IO;
using Lorlerix.API;

// Ashtech messages from a GPS receiver may be quite complex.
// This file contains a basic message class and then criteria as to how the
// message is identified and decoded.
//
// Specific messages are coded in seperate files

namespace Lorlerix.Work.Ashtech
{
    /// <summary>
    /// Basic GPS message (from either Base Station or Mobile GPS Recievers)
    /// This may be a Query to the receiver or a returned message from one
    /// </summary>
    public class Message : GPSMessage
    {
        // All received messages are time tagged (well in the next second)
        // which will allow us to correct the time tag in receiver messages
        // (within the millisecond)
        private Bytes data;               // the rest of the message
        /// <summary>
        /// MinValue means the message has not been time tagged yet.
        /// </summary>
        private DateTime when = DateTime.MinValue; // when this message arrived
        private Boolean isQuery;   // TRUE means this is a query message (sent to the receiver)
        private String type;                 // The first message parameter

        /// <summary>
        /// Create a single message to send to a GPS receiver (a query) or one
        /// received from a GPS receiver
        /// </summary>
        /// <param name="type">The three character message type string</param>
        /// <param name="isQuery">Query with no parameters?</param>
        public Message(String type, Boolean isQuery)
        {
            this.type = type;
            this.data = null;
            this.isQuery = isQuery;
        }

        /// <summary>
        /// A blank message counts as a query until SetType or Reset changes it.
        /// </summary>
        public Message()
        {
            this.type = String.Empty;
            this.data = null;
            this.isQuery = true;
        }

        /// <summary>
        /// Query/Response
        /// </summary>
        public virtual Boolean IsQuery
        {
            get { return this.isQuery; }
        }

        /// <summary>
        /// Ident of the message - this is equivalent to the RxTxType
        /// </summary>
        /// <returns></returns>
        public virtual String GetType()
        {
            return this.type;
        }

        public virtual void Reset()
        {
            this.type = String.Empty;
            this.isQuery = true;
            this.data = null;
        }

        /// <summary>
        /// The one-argument form always marks the message as a response, not a query.
        /// </summary>
        public void SetType(String type)
        {
            this.SetType(type, false);
        }

        public void SetType(String type, Boolean isQuery)
        {
            this.type = type;
            this.isQuery = isQuery;
        }

        public Bytes Data
        {
            get { return this.data; }
            set { this.data = value; }
        }

        /// <summary>
        /// Refine encode function
        /// </summary>
        /// <returns>Ascii characters</returns>
        public virtual Bytes Encode()
        {
            Bytes msg = new Bytes();
            // 300 matches the capacity of the decoder buffer.
            msg.Reserve(300);
            
            // Ascii start
            msg.Add("$PASH");

            // Query
            if (this.isQuery)
                msg.Add("Q,");
            else
                msg.Add("R");

            // Type
            msg.Add(this.type);

            // Ascii end
            msg.Add("\r\n");

            return msg;
        }

        /// <summary>
        /// Time tag when the message arrived
        /// </summary>
        public DateTime When
        {
            get { return this.when; }
            set { this.when = value; }
        }
    }
}
