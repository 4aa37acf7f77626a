/*
 * Decodes a receiver version message into a component count, a component type and seven
 * fixed-width text fields. The constructor and SetFrom both call Zero, so every string starts
 * empty before characters are appended to it. SetFrom rejects query messages and messages of
 * another type. It then reads the payload in a fixed order through a reader using ByteOrder.PC and
 * rebuilds each string one character at a time. The read-only properties expose the model, serial
 * number and hardware, software and boot version strings.
 */
using System;
using Lorlerix.API;
using Lorlerix.APISupport;
using IXMETRA;
using IXMETRA.IO;
using IXMETRA.GNSS;
using IXMETRA.Coord;

namespace Lorlerix.Device.VeltaVel
{
    /// <summary>
    /// This class represents the VeltaVel receiver binary output message "RVERSIONB" and provides
    /// automatic generation for a message query.
    /// </summary>
    public class RxVersion : GPSInfo, IWelterexInfo
    {
        public static string Type = "ReceiverVersion";  // Textual name of message, based on Novatel convention.
        public static int Ident = 37;    // Binary message number, based on Novatel convention.

        private UInt32 noc;
        private CompType ctype;
        private string model;
        private string serialNo;
        private string hwVer;
        private string swVer;
        private string bootVer;
        private string compDate;
        private string compTime;

        public RxVersion() : base (Ident, Type, Type)
        {
            Zero();
        }

        /// <summary>
        /// Resets receiver version information to default values.
        /// </summary>
        public void Zero()
        {
            noc = 0;
            ctype = CompType.unknown;
            model = "";
            serialNo = "";
            hwVer = "";
            swVer = "";
            bootVer = "";
            compDate = "";
            compTime = "";
        }

        /// <summary>
        /// Transfers information from Novatel RVERSIONB message. If an error is encountered, the function
        /// calls Zero to re-initialise class members.
        /// </summary>
        /// <param name="message">Raw Novatel message</param>
        /// <returns></returns>
        public virtual bool SetFrom(Message message)
        {
            // Zero must run first: the loops below append with +=, so without it a second
            // message's text would be joined onto the first.
            Zero();
            if (message.IsQuery) return false;
            // A rejected message returns false with the fields already reset to their defaults.
            if (message.GetType() != Type) return false;
            bool rv = true;

            try
            {

                Bytes data = message.Data;
                BytesReader br = new BytesReader(data);
                OrderedBinaryReader reader = new OrderedBinaryReader(br, IXMETRA.ByteOrder.PC);
                // The time tag is copied before any payload is read, so it stays set even if a
                // later read fails.
                When = message.When;

                noc = reader.ReadULong();
                ctype = (CompType)reader.ReadULong();
                char c;
                // Each of these five fields is exactly 16 characters wide; nothing trims the text,
                // so any padding inside that width stays part of the string.
                for (int i = 0; i < 16; i++)
                {
                    c = reader.ReadChar();
                    model += c.ToString();
                }
                for (int i = 0; i < 16; i++)
                {
                    c = reader.ReadChar();
                    serialNo += c.ToString();
                }
                for (int i = 0; i < 16; i++)
                {
                    c = reader.ReadChar();
                    hwVer += c.ToString();
                }
                for (int i = 0; i < 16; i++)
                {
                    c = reader.ReadChar();
                    swVer += c.ToString();
                }
                for (int i = 0; i < 16; i++)
                {
                    c = reader.ReadChar();
                    bootVer += c.ToString();
                }
                // The date and time fields are 12 characters wide each, read in the same way.
                for (int i = 0; i < 12; i++)
                {
                    c = reader.ReadChar();
                    compDate += c.ToString();
                }
                for (int i = 0; i < 12; i++)
                {
                    c = reader.ReadChar();
                    compTime += c.ToString();
                }
            }
            catch (Exception)
            {
                // A payload too short for these reads throws here; Zero clears the partly filled
                // strings, so no half-read text is left behind.
                Zero();
                return false;
            }
            // Reaching this point means every fixed-width field was read, so rv is still true.
            return rv;
        }

        public string Model
        {
            get { return model; }
        }

        public string SerialNo
        {
            get { return serialNo; }
        }

        public string HwVer
        {
            get { return hwVer; }
        }

        public string SwVer
        {
            get { return swVer; }
        }

        public string BootVer
        {
            get { return bootVer; }
        }
    }
}
