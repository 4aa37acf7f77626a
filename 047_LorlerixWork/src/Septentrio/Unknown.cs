/*
 * Fallback GPSInfo for message types the decoder does not match. It has no fields, Zero does
 * nothing, and SetFrom accepts any message and returns true.
 */
using System;
using IXMETRA;
using IXMETRA.IO;
using Lorlerix.API;

namespace Lorlerix.Work.Septentrio
{
	public class Unknown : GPSInfo, ISeptentrioInfo
	{
        #region Public Constants

        public static readonly string Type = "Unknown";
        public static readonly int    Ident = 0;
        public Unknown() : base(Type) { }

        public static readonly Message Query = new Message(Type,true);

        #endregion

        #region ISeptentrioInfo Implementation

        public void Zero()
        {

        }

        public virtual bool SetFrom(Message message)
        {
            return true;
        }

        #endregion
    }
}
