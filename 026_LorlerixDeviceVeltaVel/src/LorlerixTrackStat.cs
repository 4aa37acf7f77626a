/*
 * Decodes a tracking-status message into three DOP values and a list of satellites, each carrying
 * per-signal C/N0 records, and loads those into measurement sets for GPS, GLONASS, Galileo, BeiDou
 * and QZSS. SetFrom reads the DOPs and a satellite count, then SV.SetFrom reads each satellite's
 * header and SatRecord.SetFrom each of its signal records from the same reader, so a failure
 * anywhere stops the parse. Week and time of week come from the message rather than its payload,
 * and GPS turns them into a GPSTime. Each GetXMeasSet method stamps its set with that time, resets
 * its satellites, and calls a Set overload that maps signal types onto the set's two frequency
 * slots.
 */
using System;
using System.Collections.Generic;
using IXMETRA;
using IXMETRA.IO;
using IXMETRA.Coord;
using IXMETRA.GNSS;
using Lorlerix.API;

namespace Lorlerix.Device.VeltaVel
{
	/// <summary>
	/// LorlerixTrackStat - LorlerixTrackStat Info
	/// </summary>
	public class LorlerixTrackStat : LorlerixTrackStatInfo, IWelterexInfo
	{
		public new static string Type = "LorlerixTrackStat";
		public new static int Ident = 2010;
	
		private int wnc;
		/// <summary>
		/// Held in milliseconds; GPS scales it by 0.001 to get seconds.
		/// </summary>
		private TypeHolder<double> tow;
		public TypeHolder<float> pdop;
		public TypeHolder<float> hdop;
		public TypeHolder<float> vdop;
		
		public List<SV> sats;
		
		/// <summary>
		/// One tracked signal: its type and its C/N0 value.
		/// </summary>
		public struct SatRecord
		{
			public SignalType sigType;
			public TypeHolder<float> cNo;
			
			public void reset()
			{
				sigType = SignalType.UNKNOWN;
				cNo = 0;
			}
			
			/// <summary>
			/// Reads a 4-byte signal type then a float C/N0; any read failure resets the record and
			/// returns false.
			/// </summary>
			public bool SetFrom(OrderedBinaryReader reader)
			{
				reset();
				try
				{
					sigType = (SignalType)reader.ReadULong();
					cNo = reader.ReadSingle();
				}
				catch (Exception)
				{
					return false;
				}
				return true;
			}
		}
		
		public class SV
		{
			public LorlerixSystemType system;
			/// <summary>
			/// Packed value: the low byte is the satellite id and the next byte the channel, read
			/// through id and channel.
			/// </summary>
			private uint satId;
			public uint status;
			public Degree azimuth;
			public Degree elevation;
			
			public List<LorlerixTrackStat.SatRecord> satRecords;
			
			public SV()
			{
				system = LorlerixSystemType.NONE;;
				satId = 0;
				status = 0;
				azimuth = 0;
				elevation = 0;
				
				satRecords = new List<LorlerixTrackStat.SatRecord>();
			}
			
			public virtual bool SetFrom( OrderedBinaryReader reader )
			{
				try{
					system = (LorlerixSystemType)reader.ReadULong();
					satId = reader.ReadULong();
					status = reader.ReadULong();
					azimuth = reader.ReadSingle();
					elevation = reader.ReadSingle();
					
					// Every signal record must parse; one failure rejects the whole satellite.
					uint stats = reader.ReadULong();
					for (int sr=0; sr<stats; sr++)
					{
						var rec = new LorlerixTrackStat.SatRecord();
						if (!rec.SetFrom(reader)) return false;
						satRecords.Add(rec);
					}
				}catch(Exception)
				{
					return false;
				}
				return true;
			}
			
			public TypeHolder<short> id
			{
				get
				{
					// Masks the low byte, e.g. satId 0x0305 gives id 5.
					return System.Convert.ToInt16(satId & UInt32.Parse("000000FF", System.Globalization.NumberStyles.HexNumber));
				}
			}
			
			public TypeHolder<short> channel
			{
				get
				{
					// Masks the second byte and shifts it down, e.g. satId 0x0305 gives channel 3.
					return System.Convert.ToInt16((satId & UInt32.Parse("0000FF00", System.Globalization.NumberStyles.HexNumber)) >> 8);
				}
			}
			
			public bool goodHealth
			{
				get
				{
					// Bit 0 of status marks good health and bit 1 a good azimuth.
					return (status & 1) == 1;
				}
			}
			
			public bool goodAzimuth
			{
				get
				{
					return (status & 2) == 2;
				}
			}
		}
		
		public LorlerixTrackStat() :base( Type )
		{
			sats = new List<SV>();
			zero();
		}
		
		/// <summary>
		/// Resets only the DOP values; sats is left as it is.
		/// </summary>
		public void zero()
		{
			pdop = 0;
			hdop = 0;
			vdop = 0;
		}
		
		public virtual bool SetFrom( Message message )
		{
			if (message.IsQuery) return false;
			if (message.GetType() != Type) return false;
			
			bool valid = true;
			try
			{
				Bytes bytes = message.Data;
				BytesReader sreader = new BytesReader( bytes );
				OrderedBinaryReader reader = new OrderedBinaryReader( sreader, ByteOrder.PC);
				this.When = message.When;
				wnc = message.wnc;
				tow = (double)message.tow;
				pdop = reader.ReadSingle();
				hdop = reader.ReadSingle();
				vdop = reader.ReadSingle();
				
				// Satellites are appended to sats, which this method does not clear.
				uint nr_sats = reader.ReadULong();
				
				for (int s=0; s<nr_sats; s++)
				{
					var sv = new LorlerixTrackStat.SV();
					if (sv.SetFrom(reader))
					{
						sats.Add(sv);
					}
					else
					{
						// One bad satellite zeroes the DOPs and fails the message; satellites
						// already added remain in sats.
						zero();
						return false;
					}
				}
			}
			catch(Exception)
			{
				valid = false;
			}
			if (!valid) zero();
			return valid;
		}
		
		public GPSTime GPS
		{
			get
			{
				// Converts milliseconds to seconds, e.g. tow 345600000 gives 345600 s.
				return new GPSTime( wnc, (double)tow * 0.001);
			}
		}
		
		public bool GetMeasSet(GPSMeasSet measSet)
		{
			measSet.SetTime(GPS);
			measSet.ResetSVs();
			int n = sats.Count;
			for (int i=0; i<n; i++)
			{
				var sv = sats[i];
				var prn = new PRN(sv.id);
				// Only satellites whose id forms a valid PRN reach Set.
				if (prn.IsValid) Set(measSet, sv);
			}
			return true;
		}
		
		private bool Set(GPSMeasSet measSet, LorlerixTrackStat.SV s)
		{
			var prn = new PRN(s.id);
			if (!prn.IsValid) return false;
			GPSMeas meas, meas2;
			foreach (var sr in s.satRecords)
			{
				// GPS L1 C/A goes to the CA slot and L2 Y to the L2 slot; other signal types are
				// ignored.
				if (sr.sigType == SignalType.GPSL1CA)
				{
					meas = measSet.AddMeas(prn, GPSFreqy.CA);
					meas.SetSNR(sr.cNo);
				}
				else if (sr.sigType == SignalType.GPSL2Y)
				{
					meas2 = measSet.AddMeas(prn, GPSFreqy.L2);
					meas2.SetSNR(sr.cNo);
				}
			}
	
			return true;
		}
		
		
		public bool GetGlonassMeasSet(GlonassMeasSet measSet)
		{
			measSet.SetTime(GPS);
			measSet.ResetSVs();
			int n = sats.Count;
			for (int i=0; i<n; i++)
			{
				var sv = sats[i];
				Set(measSet, sv);
			}
			return true;
		}
	
	
		/// <summary>
		/// GLONASS uses a slot number built from the id; L1 C/A passes the satellite's channel to
		/// AddFreq, the L2 signals pass 0.
		/// </summary>
		private bool Set(GlonassMeasSet measSet, LorlerixTrackStat.SV s)
		{
			var slot = new Slot(s.id);
			if (!slot.IsValid()) return false;
			GlonassFrequency frq = null;
			
			GlonassMeas meas = null;
			foreach (var sr in s.satRecords)
			{
				meas = null;
				if (sr.sigType == SignalType.GLOL1CA)
				{
					frq = GlonassFrequency.CA;
					meas = measSet.AddFreq(slot, frq, s.channel);
				}
				else if (sr.sigType == SignalType.GLOL2CA)
				{
					frq = GlonassFrequency.L2;
					meas = measSet.AddFreq(slot, frq, 0);
				}
				else if (sr.sigType == SignalType.GLOL2P)
				{
					frq = GlonassFrequency.L2;
					meas = measSet.AddFreq(slot, frq, 0);
				}
				
				// A C/N0 of 255 leaves the SNR unset, yet the measurement is still added below.
				if ((meas != null) && sr.cNo != 255)
				{
					meas.SetSNR(sr.cNo);
				}
				
				if (meas != null) measSet.AddMeas(meas);
						
			}
			return true;
		}
		
		
		public bool GetGalileoMeasSet(GalileoMeasSet measset)
		{
			measset.SetTime(GPS);
			measset.ResetSVs();
			int n = sats.Count;
			for (int i=0; i<n; i++)
			{
				var sv = sats[i];
				var prn = new PRN(sv.id);
				if (prn.IsValid) Set(measset, sv);
			}
			return true;
		}
	
	
		private bool Set(GalileoMeasSet measSet, LorlerixTrackStat.SV s)
		{
			var prn = new PRN(s.id);
			if (!prn.IsValid) return false;

			GalileoMeas meas, meas2;
			foreach (var sr in s.satRecords)
			{
				// Galileo E1 is stored in the CA slot and E5b in the L2 slot.
				if (sr.sigType == SignalType.GALE1)
				{
					meas = measSet.AddMeas(prn, GPSFreqy.CA);
					meas.SetSNR(sr.cNo);
				}
				else if (sr.sigType == SignalType.GALE5B)
				{
					meas2 = measSet.AddMeas(prn, GPSFreqy.L2);
					meas2.SetSNR(sr.cNo);
				}
			}
	
			return true;
		}
		
		public bool GetBeidouMeasSet(BeidouMeasSet measset)
		{
			measset.SetTime(GPS);
			measset.ResetSVs();
			int n = sats.Count;
			for (int i=0; i<n; i++)
			{
				var sv = sats[i];
				var prn = new PRN(sv.id);
				if (prn.IsValid) Set(measset, sv);
			}
			return true;
		}
		private bool Set(BeidouMeasSet measSet, LorlerixTrackStat.SV s)
		{
			var prn = new PRN(s.id);
			if (!prn.IsValid) return false;

			BeidouMeas meas, meas2;
			foreach (var sr in s.satRecords)
			{
				// BeiDou B1 signals from either D1 or D2 go to the CA slot, B2 signals to L2.
				if ((sr.sigType == SignalType.BDSB1D1) || (sr.sigType == SignalType.BDSB1D2))
				{
					meas = measSet.AddMeas(prn, GPSFreqy.CA);
					meas.SetSNR(sr.cNo);
				}
				else if ((sr.sigType == SignalType.BDSB2D1) || (sr.sigType == SignalType.BDSB2D2))
				{
					meas2 = measSet.AddMeas(prn, GPSFreqy.L2);
					meas2.SetSNR(sr.cNo);
				}
			}
	
			return true;
		}
		public bool GetQZSSMeasSet(QZSSMeasSet measset)
		{
			measset.SetTime(GPS);
			measset.ResetSVs();
			int n = sats.Count;
			for (int i=0; i<n; i++)
			{
				var sv = sats[i];
				// QZSS ids are offset by 192, e.g. id 193 becomes PRN 1.
				var prn = new PRN(sv.id-192);
				if (prn.IsValid) Set(measset, sv);
			}
			return true;
		}
		private bool Set(QZSSMeasSet measSet, LorlerixTrackStat.SV s)
		{
			var prn = new PRN(s.id-192);
			if (!prn.IsValid) return false;

			QZSSMeas meas, meas2;
			foreach (var sr in s.satRecords)
			{
				if (sr.sigType == SignalType.QZSSL1CA)
				{
					meas = measSet.AddMeas(prn, GPSFreqy.CA);
					meas.SetSNR(sr.cNo);
				}
				else if ((sr.sigType == SignalType.QZSSL2C) || (sr.sigType == SignalType.QZSSL5))
				{
					meas2 = measSet.AddMeas(prn, GPSFreqy.L2);
					meas2.SetSNR(sr.cNo);
				}
			}
	
			return true;
		}

        #region IGPSLogFileInfo Members

        public DateTime Utc
        {
            get 
            {
            	// Converts the decoded GPS time to UTC through GPSTime.
            	return this.GPS.UTC;
            }
        }
        #endregion
	}
}
