using System;
using IXMETRA.IO;


namespace Lorlerix.Device.SeptentrioAsteRx
{
    /// <summary>
    /// For reporting when we encounter messages with an unknown type (ID)
    /// </summary>
    /// <remarks>
    /// If it ever happens, we will extend this class and the appropriate
    /// entry in the decoder's collection of enumerated types.
    /// </remarks>
    public class Unknown : Lorlerix.API.GPSInfo, ISeptentrioInfo
    {
        public static string Type = "Unknown";
        public static int Ident = 0;
        public static Message Query = new Message(Type, true);

        public Unknown()
            : base(Ident, Type, Type)
        {
            Zero();
        }

        public void Zero()
        {
        }

        public virtual bool SetFrom(Message message)
        {
            return true;
        }
    }
}
