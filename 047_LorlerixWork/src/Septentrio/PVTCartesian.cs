/*
 * Decodes a Septentrio position, velocity and time record in Cartesian form and exposes the
 * satellite count, position coordinates and course over ground. SetFrom resets through Zero and
 * rejects queries and other message types. It then reads every field in layout order while
 * checking all-ones sentinel values and holder validity. Any failed check or exception leaves the
 * object at its Zero defaults with a false result.
 */
using System;
using System.Runtime.InteropServices;
using IXMETRA;
using IXMETRA.IO;

namespace Lorlerix.Work.Septentrio
{
	// This class contains a PVT Cartesian message.
	public class PVTCartesian : Lorlerix.API.GPSPositionInfo, ISeptentrioInfo
	{
		public PVTCartesian() : base(PVTCartesian.Type) 
		{
			// Zero can reset the holders here because their field initializers run before this
			// constructor body.
			Zero();
		}

		public static readonly string Type = "PVTCartesian";
		public static readonly int Ident = 4006;

		// Reset to defaults.
		public void Zero()
		{
			tow=0;
			wnc=0;
			mode=0;
			error=0;
x.Reset();
y.Reset();
z.Reset();
			undulation.Reset();
			vX.Reset();
			vY.Reset();
			vZ.Reset();
			cog.Reset();
			rxClockBias.Reset();
			rxClockDrift.Reset();
			timeSystem=0;
			datum=0;
			nrSV=0;
			waCorrInfo=0;
			referenceID=0;
			meanCorrAge=0;
			signalInfo=0;
			alertFlag=0;		
		}

		// Parse a message.
		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool SetFrom(Message message)
		{
			Zero();
			OrderedBinaryReader reader=null;
			if (message.IsQuery)
				return false;
			if (message.GetType() != Type)
				return false;
			// Cleared by a sentinel or an invalid holder. Reading continues, so the reader still
			// passes through the whole record before the final reset.
			bool success = true;
			try
			{
				Bytes bytes = message.Data;
				BytesReader bytesReader = new BytesReader(bytes);
				reader = new OrderedBinaryReader(bytesReader, IXMETRA.ByteOrder.PC);
				When = message.When;

				tow  = reader.ReadULong();
				// All-ones values mark fields that are not available, for example wnc 65535, or a
				// timeSystem, datum or nrSV of 255.
				if (tow == UInt32.MaxValue)
					success = false;
				
				wnc = reader.ReadUShort();
				if (wnc == UInt16.MaxValue)
					success = false;
				
				mode  = reader.ReadByte();
				error = reader.ReadByte();
				
x.op_Assign(reader.ReadDouble());
// IsValid on each holder decides whether the coordinate or velocity counts as usable, and one
// invalid value fails the whole record.
if (!x.IsValid)
	success = false;
y.op_Assign(reader.ReadDouble());
				if (!y.IsValid)
					success = false;
				
z.op_Assign(reader.ReadDouble());
				if (!z.IsValid)
					success = false;
				
undulation.op_Assign(reader.ReadSingle());
				if (!undulation.IsValid)
					success = false;
				
vX.op_Assign(reader.ReadSingle());
				if (!vX.IsValid)
					success = false;
				
vY.op_Assign(reader.ReadSingle());
				if (!vY.IsValid)
					success = false;
				
vZ.op_Assign(reader.ReadSingle());
				if (!vZ.IsValid)
					success = false;
				
// cog is stored without a validity check, so an unusable course does not fail the record.
cog.op_Assign(reader.ReadSingle());
				rxClockBias.op_Assign(reader.ReadDouble());
				if (!rxClockBias.IsValid)
					success = false;				
				rxClockDrift.op_Assign(reader.ReadSingle());
				if (!rxClockDrift.IsValid)
					success = false;
				
				timeSystem = reader.ReadByte();
				if (timeSystem == Byte.MaxValue)
					success = false;

				datum = reader.ReadByte();
				if (datum == Byte.MaxValue)
					success = false;

				nrSV = reader.ReadByte();
				if (nrSV == Byte.MaxValue)
					success = false;

				waCorrInfo = reader.ReadByte();
				referenceID = reader.ReadUShort();
				meanCorrAge = reader.ReadUShort();
				signalInfo = reader.ReadULong();
				// The correction, reference, signal and alert fields are read without checks.
				alertFlag = reader.ReadByte();				
			}
			catch(System.Exception e)
			{
				System.Diagnostics.Debug.WriteLine(e.Message);
				success = false;
			}
			finally
			{
				if (reader != null)
					reader.Dispose();
			}

			//On failure, reset to default values
			if (success == false)
				Zero();
			return success;
		}

		#region Properties
		
		public int NmrSV
		{			get
			{
				return nrSV;
			}
		}
		
		/// <summary>
		/// Returns the stored value through the holder's conversion to double.
		/// </summary>
		public double X
		{			get
			{
				return (x);
			}
		}

		public double Y
		{			get
			{
				return (y);
			}
		}

		public double Z
		{			get
			{
				return (z);
			}
		}
		
		public float COG
		{
			get
			{
				return (cog);
			}
		}

		#endregion


		#region Members
		uint tow;
		ushort wnc;
		byte mode;
		byte error;
readonly ValidDouble x = new ValidDouble();
readonly ValidDouble y = new ValidDouble();
readonly ValidDouble z = new ValidDouble();
readonly ValidFloat undulation = new ValidFloat();
readonly ValidFloat vX = new ValidFloat();
readonly ValidFloat vY = new ValidFloat();
readonly ValidFloat vZ = new ValidFloat();
readonly ValidFloat cog = new ValidFloat();
readonly ValidDouble rxClockBias = new ValidDouble();
readonly ValidFloat rxClockDrift = new ValidFloat();
		byte timeSystem;
		byte datum;
		byte nrSV;
		byte waCorrInfo;
		ushort referenceID;
		ushort meanCorrAge;
		uint signalInfo;
		byte alertFlag;
		#endregion
	}
}
