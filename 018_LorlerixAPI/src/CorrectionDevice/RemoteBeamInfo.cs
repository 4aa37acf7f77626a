/*
 * Carries one L-band beam's settings (index, name, region, frequency, data rate and enabled flag)
 * as a message that can be turned into bytes and read back. The base message handles the shared
 * header. It then calls the three Subclass overrides to size, read and write these six fields
 * after that header. The read order must stay identical to the write order, or encoded bytes will
 * not decode.
 */
using System;
using System.IO ;

using Lorlerix.API.Device;

using IXMETRA;

#pragma warning disable CS0169
#pragma warning disable CS0219
#pragma warning disable CS0414

namespace Lorlerix.API.CorrectionDevice
{
	internal class RemoteBeamInfo : RemoteLBandMessage, ILBandBeamInfo
	{
		private string index;
		private string name;
		private byte regionID;
		private int frequency;
		private int dataRate;
		private bool enabled;

		public RemoteBeamInfo()
		{
		}

		/// <summary>
		/// Takes the message header through the base constructor, then the six beam values from
		/// info.
		/// </summary>
		public RemoteBeamInfo(ILBandBeamInfo info) : base(info)
		{
			index = info.Index;
			name = info.Name;
			regionID = info.RegionID;
			frequency = info.Frequency;
			dataRate = info.DataRate;
			enabled = info.Enabled;
		}

		public string Index
		{
			get { return index; }
			set { index = value ;}
		}

		public string Name
		{
			get { return name; }
			set { name = value;}
		}

		public byte RegionID
		{
			get { return regionID; }
			set { regionID = value ;}
		}

		public int Frequency
		{
			get { return frequency; }
			set { frequency = value ;}
		}

		public int DataRate
		{
			get { return dataRate; }
			set { dataRate = value ;}
		}

		public bool Enabled
		{
			get { return enabled ; }
			set { enabled = value ;}
		}

		/// <summary>
		/// Encode reads this total, through the base BytesRequired, to set the buffer capacity
		/// before writing.
		/// </summary>
		protected override int SubclassBytesRequired
		{
			get
			{
				int bytesRequired = 0;
				bytesRequired += Flattenable.BytesRequired(index);
				bytesRequired += Flattenable.BytesRequired(name);
				bytesRequired += 2; // regionId
				bytesRequired += 4*2; // frequency, datarate
				return bytesRequired;
			}
		}
		/// <summary>
		/// If a read throws part way, the fields read before it keep their new values. The base
		/// ReadFrom catches the exception and reports failure.
		/// </summary>
		protected override bool SubclassReadFrom(BinaryReader reader)
		{
			index = reader.ReadString() ;
			name = reader.ReadString() ;
			regionID = reader.ReadByte() ;
			frequency = reader.ReadInt32();
			dataRate = reader.ReadInt32();
			enabled = reader.ReadBoolean() ;
			return true;
		}
		protected override void SubclassWriteTo(BinaryWriter writer)
		{
			writer.Write(index);
			writer.Write(name);
			writer.Write(regionID);
			writer.Write(frequency);
			writer.Write(dataRate);
			writer.Write(enabled) ;
		}
	}
}
