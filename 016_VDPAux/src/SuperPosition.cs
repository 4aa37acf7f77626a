using System;
using IXMETRA;
using IXMETRA.IO;

using System.Collections.Generic;

namespace VDPAux
{
	/// <summary>
	/// Decoder for the DML telegram type '1' solution
	/// </summary>
	public class SuperPosition
	{
		/// <summary>
		/// Constelation in use by the LP
		/// </summary>
		public Lorlerix.API.PositionConstellation Constellation
		{
			// Maps the raw constellation code from the telegram; any value outside 0..3 falls back
			// to GPS rather than failing.
			get
			{
				switch ( constellation )
				{
					case 0 : return Lorlerix.API.PositionConstellation.GPSOnly;
					case 1 : return Lorlerix.API.PositionConstellation.GlonassOnly;
					case 2 : return Lorlerix.API.PositionConstellation.NotApplicable;
					case 3 : return Lorlerix.API.PositionConstellation.GPSGlonass;
					default : return Lorlerix.API.PositionConstellation.GPSOnly;
				}
			}
		}
		/// <summary>
		/// Number of DML station observations used
		/// </summary>
		public int NmrRefStation => nref;

		/// <summary>
		/// 'D.o.F' in the calculation
		/// </summary>
		public int DegreesOfFreedom => nobs - nprm;

		/// <summary>
		/// The record has fixed-size slots: SVLimit satellite entries and RefLimit station entries
		/// are always present on the wire, filled or not, so these counts fix the body layout.
		/// </summary>
		const int SVLimit  = 16;
		const int ObsLimit = 128;
		const int RefLimit = 8;
		const int PRMLimit = 32;

		/// <summary>
		/// Field order below matches the wire order read in SetFrom; reordering either breaks
		/// decoding.
		/// </summary>
		short type; // solution type
		DMSolutionID ID;
		short rcvclass;
		DMSolutionID active;
		short constellation;
		short spare1;
		short spare2;
		short spare3;
		short nsol;    // # solutions in computation
		short xsol;       // solution index
		short fixmode; // fix mode mask
		short fixmask;
		short supermode;
		short nprm;
		short nsva;
		short nobs;
		short nref;
		short failmode;
		/// <summary>
		/// Read as unsigned 32-bit so a large record id does not turn negative.
		/// </summary>
		uint  rid;      // record id (increases by one for every solution)

		Epoch epoch;
		FixInfo fix;
		List<SVInfo> svs;
		List<RefStationInfo> refs;
		int nGlonass;

		/// <summary>
		/// Glonass count
		/// </summary>
		public int NmrGlonass => nGlonass;

		/// <summary>
		/// Default constructor
		/// </summary>
		public SuperPosition()
		{
			// Sub-records are built once and refilled by SetFrom, so the lists are cleared before
			// each decode.
			epoch = new Epoch();
			fix = new FixInfo();
			svs = new List<SVInfo>();
			refs = new List<RefStationInfo>();
		}

		/// <summary>
		/// Attempt to create a packet from the source packet.
		/// </summary>
		/// <param name="packet"></param>
		/// <returns></returns>
		public static SuperPosition Create ( DMPacket packet )
		{
			// Only message ID 1 carries a solution; any other packet or a body that fails to
			// decode yields null.
			if ( packet.MID == 1 )
			{
				SuperPosition result = new SuperPosition();
				if ( result.SetFrom(packet.Body) ) return result;
			}
			return null;
		}

		/// <summary>
		/// Used to construct a packet
		/// </summary>
		/// <param name="bytes"></param>
		/// <returns></returns>
		public Boolean SetFrom ( Bytes bytes )
		{
			try
			{
				// Little-endian (PC order) reader over the packet body; any short read throws and
				// is caught below as a failed decode.
				BytesStream source = new BytesReader(bytes);
				OrderedBinaryReader byter = new OrderedBinaryReader(source,ByteOrder.PC);

				type       = byter.ReadInt16();
				ID         = (DMSolutionID) byter.ReadInt16();
				rcvclass   = byter.ReadInt16();
				active     = (DMSolutionID) byter.ReadInt16();
				constellation = byter.ReadInt16();
				spare1     = byter.ReadInt16();
				spare2     = byter.ReadInt16();
				spare3     = byter.ReadInt16();
				nsol       = byter.ReadInt16();
				xsol       = byter.ReadInt16();
				fixmode    = byter.ReadInt16();
				fixmask    = byter.ReadInt16();
				supermode  = byter.ReadInt16();
				nprm       = byter.ReadInt16();
				nsva       = byter.ReadInt16();
				nobs       = byter.ReadInt16();
				nref       = byter.ReadInt16();
				failmode   = byter.ReadInt16();
				rid        = byter.ReadUInt32();

				if ( !epoch.SetFrom(byter) ) return false;

				if ( !fix.SetFrom(byter) ) return false;

				// Counts are reset here so a second SetFrom on the same instance does not add to
				// the previous totals.
				nGlonass = 0;
				svs.Clear();
				// nsva is clamped to the slot count, e.g. nsva=20 reads 16 entries; a negative
				// nsva reads none and skips all 16 slots.
				int max = nsva<SVLimit?nsva:SVLimit;
				for ( int i=0; i<max; i++ )
				{
					SVInfo sv = SVInfo.Create(byter);
					if ( sv==null ) return false;
					// PRNs above 32 are counted as Glonass, so NmrGlonass depends on the receiver
					// numbering Glonass above the GPS range.
					if ( sv.PRN > PRMLimit ) nGlonass++; // user range for L1 Glonass is 64-92
					svs.Add(sv);
				}
				// Unused satellite slots are skipped at 48 bytes each so the reader lands on the
				// first station slot.
				for ( int i=max; i<SVLimit; i++ ) byter.ReadBytes(48);

				refs.Clear();
				// Same clamp for stations, e.g. nref=10 reads 8 entries and skips none.
				max = nref<RefLimit?nref:RefLimit;
				for ( int i=0; i<max; i++ )
				{
					RefStationInfo refstn = RefStationInfo.Create(byter);
					if ( refstn==null ) return false;
					refs.Add(refstn);
				}
				// Unused station slots are skipped at 16 bytes each to consume the rest of the
				// fixed layout.
				for ( int i=max; i<RefLimit; i++ ) byter.ReadBytes(16);
			}
			catch ( Exception e )
			{
				// Any read past the end of the body reports failure instead of throwing to the
				// caller.
				return false;
			}
			return true;
		}

		/// <summary>
		/// Currently active position
		/// </summary>
		public FixInfo Fix => fix;

		/// <summary>
		/// Utility access to the epoch
		/// </summary>
		public Epoch Epoch => epoch;

		/// <summary>
		/// solution type this packet represents (Standard, Standard+, Ultra)
		/// </summary>
		public DMSolutionClass SolutionType => (DMSolutionClass)type;

		/// <summary>
		/// requested mode of operation
		/// </summary>
		public short FixMode => fixmode;

		/// <summary>
		/// actual mode of operation (GPS, GLONASS2 configurations)
		/// </summary>
		public short SuperMode => supermode;

		/// <summary>
		/// number of satellites
		/// </summary>
		public int NmrSV => svs.Count;

		/// <summary>
		/// How many LP solutions are performed per second (0 or 1)
		/// </summary>
		public int NmrSolution => nsol;

		/// <summary>
		/// xsol is the index in the calculated solution (0 if only one)
		/// </summary>
		public int SolutionIndex => xsol;

		/// <summary>
		/// solution ID: 1- Standard, 2- Standard+, 3- Ultra 
		/// </summary>
		public DMSolutionID SolutionID => ID;

		/// <summary>
		/// Active solution ID: 1- Standard, 2- Standard+, 3- Ultra
		/// </summary>
		public DMSolutionID ActiveID => active;

		/// <summary>
		/// availability mask of four solutions: bit0- St ...
		/// </summary>
		public short FixMask => fixmask;

		/// <summary>
		/// Lower limit of accepted SV elevation. PEM is normally an aspect of a solution, but rarely of use.
		/// </summary>
		public Double ElevMask => fix.PEM;

		/// <summary>
		/// Based on the index, will access a supporting SV
		/// </summary>
		/// <param name="i"></param>
		/// <returns></returns>
		public SVInfo GetSV(int i)
		{
			// No range check; i must be below NmrSV, which is the clamped count, not nsva.
			return svs[i];
		}

		/// <summary>
		/// Returns a valid remote station used in the computation.
		/// </summary>
		/// <param name="i">offset to lookup</param>
		/// <returns>remote station details</returns>
		public RefStationInfo GetRefStn(int i)
		{
			// No range check; i must be below the number of stations actually decoded, at most
			// RefLimit.
			return refs[i];
		}

	}
}
