/*
 * Decodes a receiver setup message into identification strings, of which the serial number and
 * GNSS firmware are exposed. SetFrom reads fixed-width text fields in sequence. ReadString
 * consumes exactly the given byte count, so every field, kept or not, must be read to stay aligned
 * with the next one. Zero runs before each parse and after an exception.
 */
using System;
using System.IO;
using IXMETRA;
using IXMETRA.IO;
using Lorlerix.API;

namespace Lorlerix.Work.Septentrio
{
	public class RxSetup : GPSInfo, ISeptentrioInfo
	{
        #region Public Constants

        public static readonly string Type = "ReceiverSetup";
        public static readonly int    Ident = 5902;
        public RxSetup() : base(Type) { }

        public static readonly Message Query = new Message(Type,true);

        #endregion

        #region Private Member Variables

        private uint tow;
        private ushort wnc;

        private string serialNumber;
        private string rxName;
        private string rxVersion;
        private string mainBoard;
        private string cf;
        private string housing;
        private string fw;
        private string interf;
        private string bootloader;
        private string os;
        private string gnssfw;
        private string cpld;
        private string permID;

        #endregion

        #region ISeptentrioInfo Implementation

        public void Zero()
        {
            serialNumber = string.Empty;
            mainBoard    = string.Empty;
            cf           = string.Empty;
            housing      = string.Empty;
            fw           = string.Empty;
            interf       = string.Empty;
            bootloader   = string.Empty;
            os           = string.Empty;
            gnssfw       = string.Empty;
            cpld         = string.Empty;
            permID       = string.Empty;
            rxName       = string.Empty;
            rxVersion    = string.Empty;
        }

        /// <summary>
        /// Query messages and messages of other types return false with every string empty. A read
        /// past the end throws, is caught, clears the strings and returns false. No value is
        /// checked, so a complete read returns true.
        /// </summary>
        public virtual bool SetFrom(Message message)
        {
            OrderedBinaryReader reader = null;

            Zero();

            if (message.IsQuery)
                return false;

            if (message.GetType() != Type)
                return false;

            try
            {
                Bytes data = message.Data;
                BytesReader brdr = new BytesReader(data);

                using (reader = new OrderedBinaryReader(brdr, ByteOrder.PC))
                {
                    // Obtain the actual time the message was received at
                    When = message.When;

                    tow = reader.ReadULong();
                    wnc = reader.ReadUShort();
	
                    // These two bytes and several of the strings below go only into locals, but
                    // they sit between the kept fields. Dropping a read would shift serialNumber,
                    // rxName and everything after them.
                    sbyte denum  = (sbyte)reader.ReadByte();
		            sbyte nrSV   = (sbyte)reader.ReadByte();

		            string reserved = ReadString(reader, 60);
		            string permId   = ReadString(reader, 20);
		            string osVers   = ReadString(reader, 20);
		            string osName   = ReadString(reader, 40);

                    serialNumber    = ReadString(reader, 20);
		            rxName          = ReadString(reader, 20);
		            rxVersion       = ReadString(reader, 20);
		            string cpld     = ReadString(reader, 20);
		            string interf   = ReadString(reader, 20);
                    // These are three 4-byte singles read in PC order between the text fields.
                    ValidFloat lat = new ValidFloat(reader.ReadSingle());
                    ValidFloat lon = new ValidFloat(reader.ReadSingle());
                    ValidFloat height = new ValidFloat(reader.ReadSingle());
		            string sbsFw    = ReadString(reader, 20);
                    gnssfw = ReadString(reader, 20);
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine(e.Message);
                Zero();
                return false;
            }
            return true;
        }

        #endregion

        #region Public Properties

        public string SerialNumber
        {
            get
            {
                return serialNumber;
            }
        }

        /// <summary>
        /// Returns the gnssfw field, not the sbsFw text that is read just before it.
        /// </summary>
        public string Firmware
        {
            get
            {
                return gnssfw;
            }
        }

        public string BootLoader
        {
            get
            {
                return bootloader;
            }
        }

        #endregion

        /// <summary>
        /// Reads exactly length bytes and drops every NUL, not only trailing padding, so "AB\0\0C"
        /// becomes "ABC". Each byte becomes the char with the same code, with no text decoding.
        /// </summary>
        private string ReadString(BinaryReader reader, int length)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.EnsureCapacity(length);
            for (int i = 0; i < length; ++i)
            {
                char ch = (char) reader.ReadByte();
                if (ch != '\0')
                {
                    sb.Append(ch);
                }
            }
            return sb.ToString();
        }
	}
}
