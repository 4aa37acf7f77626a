/*
 * Decodes a raw measurement epoch into per-satellite sub-blocks and turns them into a GPSMeasSet.
 * SetFrom reads an epoch header, then has each SV read one Type1SubBlock followed by the number of
 * Type2SubBlocks that block announces. Every block is padded out to a length given in the header.
 * GetMeasSet walks the stored sv list, checks each PRN, and lets Set build code range, Doppler,
 * SNR, lock time and carrier phase, deriving L1 and L2 as offsets from the type 1 values. A failed
 * decode clears the list and isValid, so GetMeasSet returns false until a later SetFrom succeeds.
 */
#region using

using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Collections.Generic;

using IXMETRA;
using IXMETRA.IO;
using IXMETRA.GNSS;

using Lorlerix.API;

#endregion

namespace Lorlerix.Work.Septentrio
{
	//.....s....1....s....2....s....3....s....4....s....5....s....6....s....7....s....8....s....9....s....0....s....1....s....2.....

	/// <summary>
	/// Measurements epoch.
	/// </summary>

	public class MeasEpoch: GPSRawInfo, ISeptentrioInfo
	{
		public static byte Mask3 = 0xF8;
		public static byte Mask5 = 0xE0;

		public static readonly string RxType = "MeasEpoch";
		public static readonly int Ident = 4027;
		private uint tow;
		private ushort wnc;
		/// <summary>
		/// isValid gates GetMeasSet; it is true only after a SetFrom that met no sentinel time and
		/// no read failure.
		/// </summary>
		private bool isValid;
		private byte flags;
		private List<SV> sv;
		public MeasEpoch() : base(RxType)
		{
			sv = new List<SV>();
			Zero();
		}
		public void Zero()
		{
			tow = 0;
			wnc = 0;
			isValid = false;
			flags = 0;
			sv.Clear();
		}
		[
		return: MarshalAs(UnmanagedType.U1)
		]
		public virtual bool SetFrom(Message message)
		{
			// Clearing first means a rejected message leaves an empty, invalid epoch rather than
			// the previous one.
			Zero();
			if(message.IsQuery) return false;
			if(message.GetType() != "Raw") return false;
			int n;
			isValid = true;
			try
			{
				byte l, p, r, s, t;
				using(OrderedBinaryReader reader = new OrderedBinaryReader(new BytesReader(message.Data), ByteOrder.PC))
				{
					When = message.When;
					tow = reader.ReadULong();
					if(tow == uint.MaxValue) isValid = false;
					wnc = reader.ReadUShort();
					if(wnc == ushort.MaxValue) isValid = false;
					// r is the satellite count used by the loop below, p the length of each type 1
					// block and l the length of each type 2 block, as passed to SV.SetFrom.
					r = reader.ReadByte();
					p = reader.ReadByte();
					l = reader.ReadByte();
					flags = reader.ReadByte();
					// These two header bytes are read so that the first sub-block starts in the
					// right place.
					s = reader.ReadByte();
					t = reader.ReadByte();
					for(n = 0;n < r;n++)
					{
						SV v = new SV();
						if(v.SetFrom(reader,p,l)) sv.Add(v);
						else
						{
							// A bad sub-block ends the decode at once, because the reader position
							// can no longer be trusted and later blocks would be misread.
							Zero();
							return false;
						}
					}
				}
			}
			catch(Exception e)
			{
				Debug.WriteLine(e.Message);
				isValid = false;
			}
			// A sentinel tow or wnc leaves isValid false, so even a fully read epoch is cleared
			// here.
			if(!isValid) Zero();
			return isValid;
		}
		/// <summary>
		/// Sets the epoch time and removes the set's earlier satellites with ResetSVs, then adds
		/// entries for each satellite whose svid gives a valid PRN; returns false without touching
		/// measSet when the last decode failed.
		/// </summary>
		[
		return: MarshalAs(UnmanagedType.U1)
		]
		public bool GetMeasSet(GPSMeasSet measSet)
		{
			int n;
			SV v;
			if(!isValid) return false;
			GPSTime t = GPS;
			measSet.SetTime(t);
			measSet.ResetSVs();
			int m = sv.Count;
			for(n = 0;n < m;n++)
			{
				v = sv[n];
				Type1SubBlock ss = v.type1;
				PRN p = new PRN(ss.svid);
				if(!p.IsValid) continue;
				Set(measSet,v);
			}
			return true;
		}
		/// <summary>
		/// Fills the C/A measurement from the type 1 block, then L1 and L2 from the type 2 blocks,
		/// whose values are offsets from the type 1 values.
		/// </summary>
		private bool Set(GPSMeasSet measSet, SV s)
		{
			const double scale = 0.001;
			Type1SubBlock s1 = s.type1;
			PRN prn = new PRN(s1.svid);
			// The low four bits of misc hold the code value above bit 32.
			uint codeMSB = (uint)(s1.misc & 0x0F);
			bool hasDoppler = s1.doppler.IsValid;
			double doppler = 0;
			// A locktime of 0xFFFF means no lock time; 0 is reported as a cycle slip below.
			bool hasLockTime = s1.locktime != 0xFFFF;
			int lockTime = s1.locktime;
			bool hasCarrierPhase = false;
			double phase = 0;
			bool hasCodePhase = false;
			double code = 0;
			// The C/A measurement is built only when the low five bits of type are 0; otherwise
			// hasCodePhase stays false, so the L1 and L2 code ranges below, which build on it, are
			// skipped.
			if ((s1.type & 0x1F) == 0)
			{
				GPSMeas m1 = measSet.AddMeas(prn, GPSFreqy.CA);
				// A code value with either part zero counts as missing.
				hasCodePhase = (codeMSB != 0 && s1.codeLSB != 0);
				if (hasCodePhase)
				{
					// Example: codeMSB = 1 and codeLSB = 100000 give (4294967296 + 100000) * 0.001
					// = 4295067.296; bit 0 of obsInfo then picks a smoothed range over a plain
					// one.
					code = ((codeMSB * 4294967296L) + s1.codeLSB) * scale;
					if ((s1.obsInfo & 0x01) == 0x01) m1.SetSmoothRange(code);
					else m1.SetRange(code);
				}
				if (hasDoppler)
				{
					// Doppler is scaled by 0.0001 and stored with its sign flipped: a raw 12345
					// becomes -1.2345.
					doppler = s1.doppler.op_Implicit() * 0.0001;
					m1.SetDoppler(-doppler);
				}
				// cn0 = 255 means no value; otherwise each step adds 0.25 to a base of 10, so cn0
				// = 160 gives 50.0.
				if (s1.cn0 != 255) m1.SetSNR(10 + (s1.cn0 * 0.25d));
				if (hasLockTime)
				{
					m1.SetLockTime(lockTime);
					m1.SetCycleSlip(lockTime == 0 ? CycleSlip.Yes : CycleSlip.No);
				}
				// Carrier phase counts as present only when the LSB is nonzero and the MSB is not
				// -128.
				hasCarrierPhase = s1.carrierLSB != 0 && s1.carrierMSB != -128;
				if (hasCodePhase && hasCarrierPhase)
				{
					// Phase is the code range in C/A wavelengths plus (carrierMSB * 65536 +
					// carrierLSB) * 0.001; an MSB of -1 with an LSB of 0 subtracts 65.536.
					phase = (code / GPSFreqy.CA.WaveLength) + ((s1.carrierMSB * 65536) + s1.carrierLSB) * scale;
					m1.SetPhase(phase);
				}
			}
			foreach (GPSFreqy freqy in new GPSFreqy[] { GPSFreqy.L1, GPSFreqy.L2 })
			{
				// FindFreq matches type values 1 and 2 to L1 and L2; a satellite without the
				// matching block gets no measurement on that frequency.
				int sb = s.FindFreq(freqy);
				if (sb < 0) continue;
				Type2SubBlock s2 = s.type2[sb];
				GPSMeas m2 = measSet.AddMeas(prn, freqy);
				// The offsets byte packs a 3-bit code offset MSB (low bits) and a 5-bit Doppler
				// offset MSB (high bits), each sign-extended from its top bit.
				int codeOffsetMSB = s2.offsetsMSB & 0x07;
				int doppOffsetMSB = (s2.offsetsMSB >> 3) & 0x1F;
				// Example: offsetsMSB = 0x2E gives code bits 6, sign-extended to -2, and Doppler
				// bits 5, which stay 5.
				int cOffset = (codeOffsetMSB & 0x04) != 0 ? codeOffsetMSB - 8 : codeOffsetMSB;
				int dOffset = (doppOffsetMSB & 0x10) != 0 ? doppOffsetMSB - 32 : doppOffsetMSB;
				// A code offset of -4 with a zero LSB marks a missing offset, and the offset also
				// needs the C/A range as its base.
				bool hasCodeOffset = hasCodePhase && (cOffset != -4 || s2.codeOffsetLSB != 0);
				double codeRange = 0;
				if (hasCodeOffset)
				{
					// Example: cOffset -2 with an LSB of 0 takes 131.072 off the C/A range.
					codeRange = code + ((cOffset * 65536) + s2.codeOffsetLSB) * scale;
					if ((s2.obsInfo & 0x01) == 0x01) m2.SetSmoothRange(codeRange);
					else m2.SetRange(codeRange);
				}
				// A Doppler offset of -16 with a zero LSB marks it as missing.
				bool hasDoppOffset = (dOffset != -16 || s2.dopplerOffsetLSB != 0);
				// ratio scales the C/A Doppler to this frequency before the offset is added;
				// without an offset, L1 falls back to the C/A Doppler and L2 gets none.
				double ratio = freqy == GPSFreqy.L1 ? GPSFreqy.CA.WaveLength / GPSFreqy.L1.WaveLength : GPSFreqy.L2.Freq / GPSFreqy.L1.Freq;
				if (hasDoppler && hasDoppOffset)
					m2.SetDoppler(-((doppler * ratio) + ((dOffset * 65535) + s2.dopplerOffsetLSB) * 0.0001));
				else if (hasDoppler && freqy == GPSFreqy.L1)
					m2.SetDoppler(-doppler);
				// Here cn0 maps straight to 0.25 per step with no base, so cn0 = 160 gives 40.0.
				if (s2.cn0 != 255) m2.SetSNR(s2.cn0 * 0.25);
				// A type 2 locktime of 255 means none; L1 then takes the C/A lock time, while L2
				// is left without one.
				if (s2.locktime != 255)
				{
					m2.SetLockTime(s2.locktime);
					m2.SetCycleSlip(s2.locktime == 0 ? CycleSlip.Yes : CycleSlip.No);
				}
				else if (hasLockTime && freqy == GPSFreqy.L1)
				{
					m2.SetLockTime(lockTime);
					m2.SetCycleSlip(lockTime == 0 ? CycleSlip.Yes : CycleSlip.No);
				}
				// An MSB of -128 with an LSB of 0 marks a missing carrier offset; without a code
				// and carrier offset, L1 reuses the C/A phase and L2 gets no phase.
				bool hasCarrierOffset = (s2.carrierMSB != -128 || s2.carrierLSB != 0);
				if (hasCodeOffset && hasCarrierOffset)
					m2.SetPhase((codeRange / freqy.WaveLength) + ((s2.carrierMSB * 65536) + s2.carrierLSB) * scale);
				else if (hasCarrierPhase && freqy == GPSFreqy.L1)
					m2.SetPhase(phase);
			}
			return true;
		}
		/// <summary>
		/// Returns null rather than an empty set when the epoch is not valid.
		/// </summary>
		public IGPSMeasSet GetMeasSet()
		{
			GPSMeasSet set = new GPSMeasSet();
			if(GetMeasSet(set)) return set;
			return null;
		}
		/// <summary>
		/// Built from wnc and tow in thousandths of a second; after Zero this is week 0, second 0.
		/// </summary>
		public GPSTime GPS
		{
			get { return new GPSTime(wnc,tow*0.001); }
		}
		/// <summary>
		/// Indexes satellites in message order, including those whose PRN GetMeasSet would skip; an
		/// index outside 0 to NmrSv - 1 throws from List.
		/// </summary>
		public SV this[int i]
		{
			get { return sv[i]; }
		}
		public int NmrSv
		{
			get { return sv.Count; }
		}
		#region Class Type1SubBlock

		public class Type1SubBlock
		{
			public byte rxChannel;
			public byte type;
			public byte svid;
			public byte misc;
			public uint codeLSB;
			/// <summary>
			/// Held in an IntMixin so that Set can ask IsValid before converting it.
			/// </summary>
			public readonly IntMixin doppler = new IntMixin();
			public ushort carrierLSB;
			public sbyte carrierMSB;
			public byte cn0;
			public ushort locktime;
			public byte obsInfo;
			public byte nType2;
			public Type1SubBlock()
			{
				Reset();
			}
			public void Reset()
			{
				rxChannel = 0;
				type = 0;
				svid = 0;
				misc = 0;
				codeLSB = 0U;
				doppler.Reset();
				carrierLSB = 0;
				carrierMSB = 0;
				cn0 = 0;
				locktime = 0;
				obsInfo = 0;
				nType2 = 0;
			}
			/// <summary>
			/// Reads the fixed fields while counting bytes in n (20 in all), then discards bytes
			/// until length is reached so the next block starts aligned; length 24 skips 4 bytes,
			/// and a length under 20 skips none. Returns false if a read throws.
			/// </summary>
			[
			return: MarshalAs(UnmanagedType.U1)
			]
			public bool SetFrom(OrderedBinaryReader reader,int length)
			{
				Reset();
				int n;
				try
				{
					n = 0;
					rxChannel = reader.ReadByte();
					n++;
					type = reader.ReadByte();
					n++;
					svid = reader.ReadByte();
					n++;
					misc = reader.ReadByte();
					n++;
					codeLSB = reader.ReadULong();
					n += 4;
					doppler.op_Assign(reader.ReadLong());
					n += 4;
					carrierLSB = reader.ReadUShort();
					n += 2;
					carrierMSB = reader.ReadSByte();
					n++;
					cn0 = reader.ReadByte();
					n++;
					locktime = reader.ReadUShort();
					n += 2;
					obsInfo = reader.ReadByte();
					n++;
					nType2 = reader.ReadByte();
					n++;
					while(n < length)
					{
						reader.ReadByte();
						n++;
					}
				}
				catch(Exception e)
				{
					Debug.WriteLine(e.Message);
					return false;
				}
				return true;
			}
		}

		#endregion

		#region Class Type2SubBlock

		public class Type2SubBlock
		{
			public byte type;
			public byte locktime;
			public byte cn0;
			public byte offsetsMSB;
			public sbyte carrierMSB;
			public byte obsInfo;
			public ushort codeOffsetLSB;
			public ushort carrierLSB;
			public ushort dopplerOffsetLSB;
			public Type2SubBlock()
			{
				Reset();
			}
			public void Reset()
			{
				type = 0;
				locktime = 0;
				cn0 = 0;
				offsetsMSB = 0;
				carrierMSB = 0;
				obsInfo = 0;
				codeOffsetLSB = 0;
				carrierLSB = 0;
				dopplerOffsetLSB = 0;
			}
			/// <summary>
			/// Follows the same pattern as the type 1 reader with 12 fixed bytes, so a length of 16
			/// skips 4.
			/// </summary>
			[
			return: MarshalAs(UnmanagedType.U1)
			]
			public bool SetFrom(OrderedBinaryReader reader,int length)
			{
				Reset();
				int n;
				try
				{
					n = 0;
					type = reader.ReadByte();
					n++;
					locktime = reader.ReadByte();
					n++;
					cn0 = reader.ReadByte();
					n++;
					offsetsMSB = reader.ReadByte();
					n++;
					carrierMSB = reader.ReadSByte();
					n++;
					obsInfo = reader.ReadByte();
					n++;
					codeOffsetLSB = reader.ReadUShort();
					n += 2;
					carrierLSB = reader.ReadUShort();
					n += 2;
					dopplerOffsetLSB = reader.ReadUShort();
					n += 2;
					while(n < length)
					{
						reader.ReadByte();
						n++;
					}
				}
				catch(Exception e)
				{
					Debug.WriteLine(e.Message);
					return false;
				}
				return true;
			}
		}

		#endregion

		#region Class SV

		/// <summary>
		/// One satellite: its type 1 block plus as many type 2 blocks as type1.nType2 announces,
		/// all read in sequence from the same reader.
		/// </summary>
		public class SV
		{
			public Type1SubBlock type1;
			public List<Type2SubBlock> type2;
			public SV()
			{
				type1 = new Type1SubBlock();
				type2 = new List<Type2SubBlock>();
			}
			public void Reset()
			{
				type1.Reset();
				type2.Clear();
			}
			/// <summary>
			/// Stops at the first sub-block that fails and returns false, leaving the reader
			/// position unknown to the caller.
			/// </summary>
			[
			return: MarshalAs(UnmanagedType.U1)
			]
			public bool SetFrom(OrderedBinaryReader reader,int length1,int length2)
			{
				Reset();
				try
				{
					if(!type1.SetFrom(reader,length1)) return false;
					int m = type1.nType2;
					for(int n = 0;n < m;n++)
					{
						Type2SubBlock s = new Type2SubBlock();
						if(s.SetFrom(reader,length2)) type2.Add(s);
						else return false;
					}
				}
				catch(Exception e)
				{
					Debug.WriteLine(e.Message);
					return false;
				}
				return true;
			}
			/// <summary>
			/// Matches type values 8, 9 and 10 to CA, L1 and L2 for GlonassFrequency; returns the
			/// first match or -1.
			/// </summary>
			public int FindFreq(GlonassFrequency freq)
			{
				int m = type2.Count;
				for(int n = 0;n < m;n++)
				{
					int k = type2[n].type & 0x1F;
					if((freq == GlonassFrequency.CA) && (k == 8)) return n;
					if((freq == GlonassFrequency.L1) && (k == 9)) return n;
					if((freq == GlonassFrequency.L2) && (k == 10)) return n;
				}
				return -1;
			}
			/// <summary>
			/// Matches type values 0, 1 and 2 to CA, L1 and L2; the first match wins, and -1 means
			/// the frequency is absent.
			/// </summary>
			public int FindFreq(GPSFreqy freq)
			{
				int m = type2.Count;
				for(int n = 0;n < m;n++)
				{
					int k = type2[n].type & 0x1F;
					if((freq == GPSFreqy.CA) && (k == 0)) return n;
					if((freq == GPSFreqy.L1) && (k == 1)) return n;
					if((freq == GPSFreqy.L2) && (k == 2)) return n;
				}
				return -1;
			}
		}

		#endregion
	}
}
