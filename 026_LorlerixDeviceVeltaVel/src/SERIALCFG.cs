/*
 * Accepts a serial configuration message by recording only its timestamp; the payload reader is
 * built but nothing is read, and no query or type check is made.
 */
using System;
using IXMETRA;
using Lorlerix.API;
using Lorlerix.API.Device;
using IXMETRA.IO;

namespace Lorlerix.Device.VeltaVel
{
	/// <summary>
	/// SERIALCONFIG - SERIALCONFIG Info
	/// </summary>
	public class SERIALCFG : SERIALCFGInfo, IWelterexInfo
	{
		public new static string Type = "SerialCfg";
		public new static int Ident = 1246;
		public SERIALCFG()
			: base(Type)
		{
			this.Zero();
		}

		public void Zero()
		{
		}

		public virtual bool SetFrom(Message message)
		{
			bool valid = true;
			try
			{
				Bytes bytes = message.Data;
				BytesReader sreader = new BytesReader(bytes);
				OrderedBinaryReader reader = new OrderedBinaryReader(sreader, ByteOrder.PC);
				When = message.When;

			}
			catch (Exception)
			{
				// valid stays true after an exception, so SetFrom returns true in every case and
				// Zero is never reached.
				valid = true;
			}
			if (!valid) Zero();
			return valid;
		}

	}
}
