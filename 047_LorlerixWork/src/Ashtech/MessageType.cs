using System;
using System.Collections.Generic;

namespace Lorlerix.Work.Ashtech
{
    /// <summary>
    /// At present, we have defined a response message as having a specific title.
    /// so we don't really need an index.
    /// </summary>
    public class MessageType
    {
        /// <summary>
        /// Ident can repeat: SAL and ALM both use 1, so look types up by name.
        /// </summary>
        private Int32 ident;            // Alternative if we stick to binary protocol
        private String name;              // maker's (Ashtech) name for message
        private Int32 length;       // message length (not including check sum)
        private Boolean wordChecksum;    // TRUE if the message checksum is a word

        /// <summary>
        /// Construct 
        /// </summary>
        /// <param name="ident">Alternate marking in binary protocol</param>
        /// <param name="name">Ashtech's name for message</param>
        /// <param name="wordChecksum">TRUE if the checksum added to end of message is a word</param>
        public MessageType(Int32 ident, String name, Boolean wordChecksum)
        {
            this.ident = ident;
            this.name = name;
            // A length of -1 marks a variable-length type; IsFixedLen tests for that value.
            this.length = -1;
            this.wordChecksum = wordChecksum;
        }

        /// <summary>
        /// If the message supports a fixed length, then set this when creating the type
        /// </summary>
        public MessageType(Int32 ident, String name, Int32 length, Boolean wordChecksum)
        {
            this.ident = ident;
            this.name = name;
            this.length = length;
            this.wordChecksum = wordChecksum;
        }

        public Int32 Ident
        {
            get { return this.ident; }
        }

        public String Name
        {
            get { return this.name; }
        }

        public Boolean IsWordChecksum
        {
            get { return this.wordChecksum; }
        }

        public Int32 MessageLength
        {
            get { return this.length; }
        }

        /// <summary>
        /// A word checksum takes 2 bytes and a byte checksum takes 1; add this to MessageLength to
        /// get the full frame size.
        /// </summary>
        public Int32 ChecksumLength
        {
            get { return this.wordChecksum ? 2 : 1; }
        }

        public Boolean IsFixedLen
        {
            get { return (this.length > -1) ? true : false; }
        }
    }

    public class MessageTypeList
    {
        private List<MessageType> type;

        public MessageTypeList()
        {
            this.type = new List<MessageType>();
            this.type.Add(new MessageType(1, SAL.RxType, SAL.Length, SAL.WordChecksum));
            this.type.Add(new MessageType(1, ALM.RxType, ALM.Length, ALM.WordChecksum));
            this.type.Add(new MessageType(3, PBN.RxType, PBN.Length, PBN.WordChecksum));
            this.type.Add(new MessageType(4, MCA.RxType, MCA.Length, MCA.WordChecksum));
            // MSB has no fixed length, so it is the only variable-length type in the list.
            this.type.Add(new MessageType(2, MSB.RxType, MSB.WordChecksum));
        }

        public Int32 Count
        {
            get { return this.type.Count; }
        }

        public MessageType this[Int32 i]
        {
            get { return this.type[i];  }
        }

        /// <summary>
        /// Exact, case-sensitive name match. The first match wins, and -1 means the name is
        /// unknown.
        /// </summary>
        public Int32 Find(String name)
        {
            Int32 count = this.type.Count;
            for (Int32 i = 0; i < count; i++)
            {
                if (this.type[i].Name == name)
                    return i;
            }
            return -1;
        }
    }
}
