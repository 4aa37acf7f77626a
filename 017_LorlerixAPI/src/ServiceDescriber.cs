using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;

using IXMETRA;

namespace Lorlerix.API
{
	/// <summary>
	/// Represents position and ambiguity thresholds for a service
	/// </summary>
	public class Thresholds
	{
		private double warning;
		private double error;
		private double limit;

		/// <summary>
		/// Construct a new instance with the specified levels
		/// </summary>
		/// <param name="_warning"></param>
		/// <param name="_error"></param>
		/// <param name="_limit"></param>
		public Thresholds(double _warning, double _error, double _limit)
		{
			// Update starts from zeroed fields here, and its result is ignored.
			Update (_warning, _error, _limit);
		}

		/// <summary>
		/// Update the values if any are different, return whether anything changed.
		/// </summary>
		/// <param name="_warning"></param>
		/// <param name="_error"></param>
		/// <param name="_limit"></param>
		public bool Update (double _warning, double _error, double _limit)
		{
			bool changed = false;

			// Comparison is exact, and NaN never equals itself, so passing NaN reports a change on
			// every call.
			if (warning != _warning)
			{
				changed = true;
				warning = _warning;
			}
			if (error != _error)
			{
				changed = true;
				error = _error;
			}
			if (limit != _limit)
			{
				changed = true;
				limit = _limit;
			}

			// Each level is checked and stored on its own. The result is true if any one of them
			// differed.
			return changed;
		}

		/// <summary>
		/// These setters write the field directly and report nothing, unlike Update.
		/// </summary>
		public double Warning { get { return warning; } set { warning = value; } }
		public double Error { get { return error; } set { error = value; } }
		public double Limit { get { return limit; } set { limit = value; } }
		/// <summary>
		/// Max is another name for Limit; both read and write the same field.
		/// </summary>
		public double Max { get { return limit; } set { limit = value; } }

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append ("Warning Level: ");
            // One decimal place in the current culture. The MF defaults give "Warning Level: 30.0,
            // Error Level: 60.0, Limit Level: 120.0", with a comma instead of the point where the
            // culture uses one.
            sb.AppendFormat("{0:0.0}", warning);
			sb.Append (", Error Level: ");
            sb.AppendFormat("{0:0.0}", error);
			sb.Append (", Limit Level: ");
            sb.AppendFormat("{0:0.0}", limit);
			return sb.ToString();
		}
	}

	/// <summary>
	/// Service Directory contains list of known services and their meta information
	/// </summary>
	public static class ServiceDirectory
	{
		/// <summary>
		/// Default Mean Fix (MF) thresholds
		/// </summary>
		public static Thresholds MFThresholds = new Thresholds (30d, 60d, 120d);

		/// <summary>
		/// Default PPP (Ultra and Apex) thresholds
		/// </summary>
		public static Thresholds PPPThresholds = new Thresholds (60d, 90d, 600d);

		/// <summary>
		/// Default Standard Thresholds
		/// </summary>
		public static Thresholds StandardThresholds = new Thresholds (60d, 90d, 600d);

		/// <summary>
		/// Default Standard+ Thresholds
		/// </summary>
		public static Thresholds StandardPlusThresholds = new Thresholds (180d, 270d, 1800d);

		/// <summary>
		/// Current list of all known services
		/// </summary>
		private static ArrayList<ServiceDescription> services = new ArrayList<ServiceDescription>();

		/// <summary>
		/// Singleton services only need to be made once
		/// These items will be returned directly
		/// </summary>
		private static ServiceDescription apexService;
		private static ServiceDescription apexG2Service;
		private static ServiceDescription externalService;
		private static ServiceDescription gloService;
		private static ServiceDescription pvt2dService;
		private static ServiceDescription pvt3dService;
		private static ServiceDescription stdService;
		private static ServiceDescription stdPlusService;
		private static ServiceDescription ultraService;
		private static ServiceDescription ultraG2Service;
		private static ServiceDescription unknownService;
		private static ServiceDescription mfService;
		private static ServiceDescription hfService;
		private static ServiceDescription uhfService;
		private static ServiceDescription standAloneService;

		// Static Constructor
		static ServiceDirectory()
		{
			// Create list items
			InitServiceList();
		}

		/// <summary>
		/// Add keeps the list sorted by rank, so the call order below only matters between equal
		/// ranks. The result runs Ultra² (1), Ultra (2), Apex² (3), Apex (4), STD+ (10), STD² (11),
		/// STD (12), HF, MF, UF, 3D, 2D, External, Standalone, Unknown (100), then ranks 500 to
		/// 504.
		/// </summary>
		private static void InitServiceList()
		{
			// Create all service instances
			apexService   = new ServiceDescription (PositionService.Apex, PositionConstellation.GPSOnly, "Apex", "A", 4, new Colour("Apex", Color.FromArgb(85,149,75)), "BALL_01");
			externalService   = new ServiceDescription (PositionService.External, "External", "X", 33, new Colour("External", Color.FromArgb(142,147,74)), "BALL_02");
			// Its constellation is NotApplicable, so a Glonass lookup returns this entry whatever
			// constellation is asked for.
			gloService    = new ServiceDescription (PositionService.Glonass, PositionConstellation.NotApplicable, "STD²", "S2", 11, new Colour("Standard2", Color.FromArgb(149,75,136)), "BALL_04");
			pvt2dService  = new ServiceDescription (PositionService.PVT2D, "PVT2D", "2D", 32, new Colour("Fix Mode 2D", Color.FromArgb(149,104,75)), "BALL_05");
			pvt3dService  = new ServiceDescription (PositionService.PVT3D, "PVT3D", "3D", 31, new Colour("Fix Mode 3D", Color.FromArgb(149,85,75)), "BALL_06");
			stdService    = new ServiceDescription (PositionService.Standard, "STD", "S", 12, new Colour("Standard", Color.FromArgb(81,75,149)), "BALL_07");
			stdPlusService    = new ServiceDescription (PositionService.StandardPlus, "STD+", "S+", 10, new Colour("Standard+", Color.FromArgb(124,75,149)), "BALL_08");
			ultraService  = new ServiceDescription (PositionService.Ultra, PositionConstellation.GPSOnly, "Ultra", "U", 2, new Colour("Ultra", Color.FromArgb(75, 144,149)), "BALL_09");
			unknownService= new ServiceDescription (PositionService.Unknown, "Unknown", "?", 100, new Colour("Unknown", Color.FromArgb(111,111,111)), "BALL_10");
			// Apex² uses the same colour and image as Apex, so neither of those can tell the two
			// apart.
			apexG2Service = new ServiceDescription (PositionService.Apex2, PositionConstellation.GPSGlonass, "Apex²", "A2", 3, new Colour("ApexG2", Color.FromArgb(85,149,75)), "BALL_01");
			ultraG2Service= new ServiceDescription (PositionService.Ultra2, PositionConstellation.GPSGlonass, "Ultra²", "U2", 1, new Colour("UltraG2", Color.FromArgb(75, 107,149)), "BALL_09");
            mfService = new ServiceDescription(PositionService.MF, "MF", "MF", 22, new Colour("MF", Color.FromArgb(216, 168, 184)), "BALL_10");
            hfService = new ServiceDescription(PositionService.HF, "HF", "HF", 21, new Colour("HF", Color.FromArgb(216, 168, 214)), "BALL_10");
            uhfService = new ServiceDescription(PositionService.UHF, "UF", "UF", 23, new Colour("UF", Color.FromArgb(168, 216, 215)), "BALL_10");
            standAloneService = new ServiceDescription(PositionService.Standalone, "Standalone", "SA", 40, new Colour("SA", Color.FromArgb(215, 216, 168)), "BALL_10");

			// Now build service list in this order:
			Add (ultraG2Service);
			Add (apexG2Service);
			Add (apexService);
			Add (externalService);
			Add (gloService);
			Add (pvt2dService);
			Add (pvt3dService);
			Add (stdService);
			Add (stdPlusService);
			Add (ultraService);
			Add (unknownService);
            Add (mfService);
            Add(hfService);
            Add(uhfService);
            Add(standAloneService);

            // These entries have no field or property of their own and are reached only through
            // GetDesc. Their ranks put them after Unknown.
            Add(new ServiceDescription(PositionService.Extra, "Extra", "Ex", 500, new Colour("Extra", Color.FromArgb(0, 0, 0)), ""));
            Add(new ServiceDescription(PositionService.VerifyDP, "DP", "DP", 501, new Colour("DP", Color.FromArgb(0, 0, 0)), ""));
            Add(new ServiceDescription(PositionService.Reserved1, "Reserved1", "R1", 502, new Colour("Reserved1", Color.FromArgb(0, 0, 0)), ""));
            Add(new ServiceDescription(PositionService.Reserved2, "Reserved2", "R2", 503, new Colour("Reserved2", Color.FromArgb(0, 0, 0)), ""));
            Add(new ServiceDescription(PositionService.FreeToAir, "FreeToAir", "Fr", 504, new Colour("FreeToAir", Color.FromArgb(0, 0, 0)), ""));
        }

        /// <summary>
        /// Find the Threshold for the given service description.
        /// </summary>
        /// <param name="service"></param>
        public static Thresholds GetThreshold(IServiceDesc service) 
        {
            // Services are matched by Rank, not by reference, so ranks must stay unique. Any new
            // service given rank 10 would get the Standard+ thresholds. The returned objects are
            // the shared public defaults, so changing one changes it for every service in its
            // group. A null service throws.
            if (service.Rank == StandardPlus.Rank)
            {
                return StandardPlusThresholds;
            }
            else if (service.Rank == MF.Rank)
            {
                return MFThresholds;
            }
            else if (service.Rank == Ultra.Rank || service.Rank == UltraG2.Rank || service.Rank == Apex.Rank || service.Rank == ApexG2.Rank)
            {
                return PPPThresholds;
            }
            else
            {
                return StandardThresholds;
            }
        }


		/// <summary>
		/// Insert service, lowest rank first
		/// </summary>
		/// <param name="local"></param>
		private static void Add (ServiceDescription local)
		{
			// An entry whose rank equals existing ones goes after them, so equal ranks keep the
			// order they were added in.
			int size = services.Count;

			// if list is empty
			if (size == 0)	services.Add (local);		// add to list

			// check if rank is less than that of the start of the list
			// then insert at front of list
			else if (local.Rank < services[0].Rank)
				services.Insert (0, local);

			// check if rank is greater than that of the end of list
			// then add to end of list
			else if (local.Rank >= services[size-1].Rank)
				services.Add(local);

			// Must be in between ranks in the list
			// find where and insert
			else
			{
				// The branches above ensure first rank <= new rank < last rank, so some pair
				// always brackets it and the insert happens.
				for (int ptr = 0; ptr < (size-1); ptr++)
				{
					int left  = services[ptr  ].Rank;
					int right = services[ptr+1].Rank;

					if ((left <= local.Rank) && (local.Rank < right))
					{
						services.Insert (ptr+1, local);
						break;
					}
				}
			}
		}

		/// <summary>
		/// Apex service
		/// </summary>
		public static IServiceDesc Apex
		{
			get { return apexService; }
		}

		public static IServiceDesc ApexG2
		{
			get { return apexG2Service; }
		}

		public static IServiceDesc External
		{
			get { return externalService; }
		}

		/// <summary>
		/// Glonass Standard service
		/// </summary>
		public static IServiceDesc Glonass
		{
			get { return gloService; }
		}

		/// <summary>
		/// Position in Fix mode 2D
		/// </summary>
		public static IServiceDesc PVT2D
		{
			get { return pvt2dService; }
		}

		/// <summary>
		/// Position in Fix mode 3D
		/// </summary>
		public static IServiceDesc PVT3D
		{
			get { return pvt3dService; }
		}

		/// <summary>
		/// Standard Service
		/// </summary>
		public static IServiceDesc Standard
		{
			get { return stdService; }
		}

		/// <summary>
		/// Standard+ Service
		/// </summary>
		public static IServiceDesc StandardPlus
		{
			get { return stdPlusService; }
		}

		/// <summary>
		/// Ultra service
		/// </summary>
		public static IServiceDesc Ultra
		{
			get { return ultraService; }
		}

		public static IServiceDesc UltraG2
		{
			get { return ultraG2Service; }
		}

		/// <summary>
		/// Unkonwn service
		/// </summary>
		public static IServiceDesc Unknown
		{
			get { return unknownService; }
		}

		/// <summary>
		/// Mean Fix service
		/// </summary>
		public static IServiceDesc MF
		{
			get { return mfService; }
		}

        public static IServiceDesc HF
        {
            get { return hfService; }
        }

        public static IServiceDesc UHF
        {
            get { return uhfService; }
        }
        public static IServiceDesc StandAlone
        {
            get { return standAloneService; }
        }


		#region Serivce Directory Lookups

		/// <summary>
		/// Get the service for the given position
		/// </summary>
		/// <param name="posn"></param>
		public static IServiceDesc GetDesc (IPosition posn)
		{
			// A null position or FixInfo gives null, not the Unknown entry.
			if (posn != null)
			{
				FixInfo fixInfo = posn.FixInfo;
				if (fixInfo != null)
					return GetDesc (fixInfo.Service, fixInfo.Constellation);
			}
			return null;
		}

		/// <summary>
		/// Search the service list for the specifed service
		/// <para/>
		/// If we find a service description that has just the service we want
		/// we record this and return it if we ultimatley do not find a more
		/// specific service description.
		/// </summary>
		/// <param name="service"></param>
		public static IServiceDesc GetDesc (PositionService service, PositionConstellation constel)
		{
			// Entries are walked in rank order. A NotApplicable request returns the lowest-ranked
			// entry for the service. Otherwise an exact constellation match wins. Failing that,
			// the service's NotApplicable entry is returned, or null if it has none. For example,
			// (Standard, GPSOnly) falls back to STD, while (Apex, GPSGlonass) gives null because
			// the only Apex entry is GPSOnly.
			ServiceDescription baseService = null;

			// See comments above
			foreach (ServiceDescription local in services)
			{
				// Only interested if the service matches
				if (local.Service == service)
				{
					// If this matches the base service,
					// record a reference, otherwise if we find
					// we have a better match, and the constellation
					// is none or matching, then we're good!
					if (local.Constellation == PositionConstellation.NotApplicable)
						baseService = local;
					// The fallback was recorded just above, before this check. A later
					// NotApplicable entry for the same service would replace it.
					if (constel == PositionConstellation.NotApplicable)
					{
						return local;
					}
					else if (local.Constellation == constel)
					{
						return local;
					}
				}
			}
			return baseService;
		}

		#endregion Service Directory lookups

		/// <summary>
		/// rtcmMessageTypes must not be null. Glonass, Ultra2 and Apex2 are only tested once their
		/// parent service is present. So {31, 32} alone gives an empty list, and {1, 3, 31, 32, 44}
		/// gives Standard, Glonass, Ultra. Output order is fixed, and each service appears at most
		/// once, even if the input has duplicates.
		/// </summary>
		public static List<PositionService> GetServiceList (List<int> rtcmMessageTypes)
		{
			List<PositionService> msgServices = new List<PositionService>();

			if ((rtcmMessageTypes.Contains (1)) && (rtcmMessageTypes.Contains (3)))
			{
				msgServices.Add (PositionService.Standard);
				if ((rtcmMessageTypes.Contains (31)) && (rtcmMessageTypes.Contains (32)))
					msgServices.Add (PositionService.Glonass);
			}
			if (rtcmMessageTypes.Contains (44))
			{
				msgServices.Add (PositionService.Ultra);
				if ((rtcmMessageTypes.Contains (48)) && (rtcmMessageTypes.Contains (49)))
					msgServices.Add (PositionService.Ultra2);
			}
			if ((rtcmMessageTypes.Contains (50)) && (rtcmMessageTypes.Contains (51)))
			{
				msgServices.Add (PositionService.Apex);
				if ((rtcmMessageTypes.Contains (38)) && (rtcmMessageTypes.Contains (39)))
					msgServices.Add (PositionService.Apex2);
			}
            // VerifyDP depends on no other service being present.
            if (rtcmMessageTypes.Contains(59))
            {
                msgServices.Add(PositionService.VerifyDP);
            }
			
			return msgServices;
        }
    }
}
