/*
 * Holds a response string that Zero sets to empty. Its "ACK" Type string is what
 * Message.SetCommand assigns to command messages.
 */
using System;
using IXMETRA;
using IXMETRA.IO;

namespace Lorlerix.Device.VeltaVel
{
    public class Oem6Acknowledge : Lorlerix.API.GPSInfo, IWelterexInfo
    {
        public static string Type = "ACK";
        public static int Ident = 666;
        private string response;

        public Oem6Acknowledge()
            : base(Oem6Acknowledge.Ident, Oem6Acknowledge.Type, Oem6Acknowledge.Type)
        {
            this.Zero();
        }

        public void Zero()
        {
            this.response = string.Empty;
        }

        public virtual bool SetFrom(Message message)
        {
            this.Zero();
            try
            {
            }
            catch (Exception)
            {
                this.Zero();
                return false;
            }
            return true;
        }

        public string Response
        {
            get
            {
                return this.response;
            }
        }
    }
}
