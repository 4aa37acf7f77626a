/*
 * Decodes a binary base-vector message into a GPS time and a list of per-station records. SetFrom
 * clears the old state, rejects queries and messages whose type differs from InfoType, then reads
 * a header in PC byte order: millisecond of week, week, station count and the byte size of each
 * station block. It then passes the same reader to Station.SetFrom once per station and keeps only
 * the stations that method accepts. GPS and Stations expose the result.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using IXMETRA;
using IXMETRA.GNSS;
using IXMETRA.IO;
using Lorlerix.API;

namespace Lorlerix.Device.VeltaVel
{
	/// <summary>
	/// BaseVectorCart - BaseVectorCart Info
	/// </summary>
	public class BaseVectorCart : GPSInfo, INovatelInfo
	{
		public const string Type = "BaseVectorCart";

		public const int Ident = 4043;

		private GPSTime gpsTime = default(GPSTime);
		private List<Station> stations = new List<Station>();

		public BaseVectorCart()
			: base(BaseVectorCart.Ident, "BaseVectorCart", "BaseVectorCart")
		{

		}

		public GPSTime GPS
		{
			get
			{
				return gpsTime;
			}
		}

		public List<BaseVectorCart.Station> Stations
		{
			get
			{
				return stations;
			}
		}
		
		public virtual void Zero()
		{
			this.gpsTime = default(GPSTime);
			this.stations.Clear();
		}

		public virtual bool SetFrom(Message message)
		{
			// Clearing first means a rejected or failed message always leaves an empty station
			// list and a default time.
			this.Zero();
			if (message.IsQuery) return false;
			if (message.GetType() != this.InfoType) return false;

			bool valid = true;
			try
			{
				Bytes bytes = message.Data;
				BytesReader sreader = new BytesReader(bytes);
				OrderedBinaryReader reader = new OrderedBinaryReader(sreader, ByteOrder.PC);
				When = message.When;

				uint ms = reader.ReadULong();
				// A value of all ones marks an unset time; reading goes on, but the state is wiped
				// at the end.
				if (ms == uint.MaxValue) valid = false;
				ushort week = reader.ReadUShort();
				if (week == ushort.MaxValue) valid = false;
				// Milliseconds become seconds, e.g. 345600500 ms gives 345600.5 s into the week.
				this.gpsTime = new GPSTime(week, ms * 0.001);

				int numStation = reader.ReadByte();
				// statLen lets Station.SetFrom skip trailing bytes it does not decode, so blocks
				// larger than the fields it reads still line up.
				int statLen = reader.ReadByte();

				for (int s = 0; s < numStation; s++)
				{
					var station = new Station();
					if (station.SetFrom(reader, statLen))
					{
						this.stations.Add(station);
					}
				}
			}
			catch (Exception exp)
			{
				// Stations read before the exception stay in the list, so the method can still
				// return true.
				Trace.WriteLine("Exception processing BaseVectorCart message: " + exp.Message);
			}
			if (!valid) Zero();
			// True only when both header values were set and at least one station was accepted.
			return valid && this.stations.Count > 0;
		}

		/// <summary>
		/// One station's baseline: satellite count, solution error, position offsets, velocity
		/// offsets, azimuth, elevation, reference ID, correction age and signal bits.
		/// </summary>
		public class Station
		{
			public byte nrSV;
			public PVTError error;
			public byte misc;
			public double dx;
			public double dy;
			public double dz;
			public float dvx;
			public float dvy;
			public float dvz;
			public double azimuth;
			public double elevation;
			public ushort referenceID;
			public double corrAge;
			public uint signalInfo;

			public Station()
			{
			}

			/// <summary>
			/// Reads the fields in a fixed order and counts the bytes consumed in len; the fixed
			/// part is 52 bytes, so a length of 56 skips 4 trailing bytes.
			/// </summary>
			public bool SetFrom(OrderedBinaryReader reader, int length)
			{
				bool valid = true;
				try
				{
					int len = 0;
					nrSV = reader.ReadByte();
					++len;
					// Each early return rejects the station when a field holds its "not available"
					// marker or the solution reports an error.
					if (nrSV == 255) return false;
					error = (PVTError)reader.ReadByte();
					++len;
					if (error != PVTError.NoError) return false;
					byte solnStat = reader.ReadByte();
					++len;
					misc = reader.ReadByte();
					++len;

					dx = reader.ReadDouble();
					len += 8;
					if (dx == -2e-10) return false;
					dy = reader.ReadDouble();
					len += 8;
					if (dy == -2e-10) return false;
					dz = reader.ReadDouble();
					len += 8;
					if (dz == -2e-10) return false;

					dvx = reader.ReadSingle();
					len += 4;
					if (dvx == -2e-10) return false;
					dvy = reader.ReadSingle();
					len += 4;
					if (dvy == -2e-10) return false;
					dvz = reader.ReadSingle();
					len += 4;
					if (dvz == -2e-10) return false;
					// Azimuth and correction age are unsigned hundredths and elevation signed
					// hundredths, e.g. 12345 gives 123.45 and -500 gives -5.
					azimuth = 0.01 * reader.ReadUInt16();
					len += 2;
					elevation = 0.01 * reader.ReadInt16();
					len += 2;
					referenceID = reader.ReadUInt16();
					len += 2;
					corrAge = 0.01 * reader.ReadUInt16();
					len += 2;
					signalInfo = reader.ReadUInt32();
					len += 4;

					while (len<length)
					{
					    reader.ReadByte();
					    len++;
					}
				}
				catch (Exception exp)
				{
					Trace.WriteLine("Exception processing BaseVectorCart station block: " + exp.Message);
					return false;
				}
				// A station whose reference ID is zero is not accepted, even if every field was
				// read.
				return valid && referenceID != 0;
		
			}
		}
	}
}
