/*
 * Holds the fixed description of one positioning service: its service, constellation, display
 * name, abbreviation, day and night colours, image name and rank. Fields are set only in the
 * constructor and exposed read-only, and the shorter constructors all chain to the full one.
 */
using IXMETRA;

namespace Lorlerix.API
{
	public class ServiceDescription : IServiceDesc
	{
		private PositionService service;
		private PositionConstellation constel;
		private string name;
		private string abbrev;
		private IColour colour;
		private IColour nightColour;
		private string imageName;
		private int rank;

		/// <summary>
		/// With no constellation given, NotApplicable is used, which ServiceDirectory.GetDesc
		/// treats as the fallback entry for that service.
		/// </summary>
		public ServiceDescription (PositionService _service, string _name, string _abbrev,
											int _rank, IColour _colour, IColour _nightColour, string _imageName)
			: this (_service, PositionConstellation.NotApplicable, _name, _abbrev, _rank, _colour, _nightColour, _imageName)
		{ }
		/// <summary>
		/// Without a separate night colour, the day colour is used for both.
		/// </summary>
		public ServiceDescription (PositionService _service, string _name, string _abbrev,
											int _rank, IColour _colour, string _imageName)
			: this (_service, PositionConstellation.NotApplicable, _name, _abbrev, _rank, _colour, _colour, _imageName)
		{ }
		public ServiceDescription (PositionService _service, PositionConstellation _constel, string _name, string _abbrev,
											int _rank, IColour _colour, string _imageName)
			: this (_service, _constel, _name, _abbrev, _rank, _colour, _colour, _imageName)
		{ }
		public ServiceDescription (PositionService _service, PositionConstellation _constel, string _name, string _abbrev,
											int _rank, IColour _colour, IColour _nightColour, string _imageName)
		{
			service = _service;
			constel = _constel;
			name = _name;
			abbrev = _abbrev;
			colour = _colour;
			nightColour = _nightColour;
			imageName = _imageName;
			rank = _rank;
		}

		public PositionService Service { get { return service; } }
		public PositionConstellation Constellation { get { return constel; } }
		/// <summary>
		/// ServiceDirectory keeps its list in ascending Rank order, and GetThreshold matches
		/// services by Rank, so two services sharing a rank would get the same thresholds.
		/// </summary>
		public int Rank { get { return rank; } }
		public string Name { get { return name; } }
		public string Abbrev { get { return abbrev; } }
		public IColour Colour { get { return colour; } }
		public IColour NightColour { get { return nightColour; } }
		public string ImageName { get { return imageName; } }

        /// <summary>
        /// True for GlonassOnly and GPSGlonass; GPSOnly and NotApplicable give false.
        /// </summary>
        public bool IsGlonass {
            get {return (constel == PositionConstellation.GlonassOnly || constel == PositionConstellation.GPSGlonass);}
        }
	}
}
