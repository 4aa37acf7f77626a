/*
 * Keeps one StdStationInfo for each station type, creating all four at construction so that the
 * typed collection properties always find their key. Loading reads a StationListing from a file
 * and passes each type's list to that collection's UpdateList, which replaces its stations.
 * Setting StationsPath, including through the path constructor, stores the path and then loads the
 * file at once. Lookups by type name ignore case and return null for a null or unknown type.
 */
using System.Collections.Generic;

namespace Lorlerix.API.CorrectionDevice
{
    /// <summary>
    /// The station collections by type (HF, MF, RTCM, UHF), loaded from a stations file in the
    /// StationListing layout. Setting StationsPath loads that file.
    /// </summary>
    public class StdStationDatabase : IStationDatabase
    {
        public const string HF = "HF";
        public const string MF = "MF";
        public const string RTCM = "RTCM";
        public const string UHF = "UHF";

        /// <summary>
        /// Keyed by upper-case type name; GetCollection upper-cases its input to match.
        /// </summary>
        private readonly Dictionary<string, StdStationInfo> collections = new Dictionary<string, StdStationInfo>();
        /// <summary>
        /// This order is also the order of StationTypes, which returns a copy.
        /// </summary>
        private readonly List<string> types = new List<string> { HF, MF, RTCM, UHF };
        /// <summary>
        /// A separate instance from the Unknown held by each collection.
        /// </summary>
        private readonly StdStation unknown = StdStationInfo.CreateUnknown();
        private string stationsPath;

        public StdStationDatabase()
        {
            foreach (string type in types)
            {
                collections[type] = new StdStationInfo(type);
            }
        }

        public StdStationDatabase(string path)
            : this()
        {
            StationsPath = path;
        }

        public string StationsPath
        {
            get { return stationsPath; }
            set
            {
                // The path is stored before loading, so it keeps the new value even if loading
                // ends in an exception.
                stationsPath = value;
                Load(value);
            }
        }

        /// <summary>
        /// Replaces every collection with the stations read from the file.
        /// </summary>
        public void Load(string path)
        {
            StationListing listing = new StationListing();
            listing.LoadFromFile(path);
            // Each UpdateList clears and refills its list, raises AllStationIDsChanged and
            // recomputes the nearby stations.
            HFCollection.UpdateList(listing.HFStations);
            MFCollection.UpdateList(listing.MFStations);
            RTCMCollection.UpdateList(listing.RTCMStations);
            UHFCollection.UpdateList(listing.UHFStations);
        }

        public ICollection<string> StationTypes
        {
            get { return new List<string>(types); }
        }

        public StdStation Unknown
        {
            get { return unknown; }
        }

        public IStationInfo GetStationInfo(string type)
        {
            return GetCollection(type);
        }

        /// <summary>
        /// The collection of a type (case-insensitive), or null for an unknown type.
        /// </summary>
        public StdStationInfo GetCollection(string type)
        {
            if (type == null)
            {
                return null;
            }
            StdStationInfo info;
            // ToUpperInvariant maps, for example, "rtcm" to RTCM whatever the current culture.
            return collections.TryGetValue(type.ToUpperInvariant(), out info) ? info : null;
        }

        public StdStationInfo HFCollection
        {
            // The indexer finds its key because the constructor added all four types and no code
            // removes them.
            get { return collections[HF]; }
        }

        public StdStationInfo MFCollection
        {
            get { return collections[MF]; }
        }

        public StdStationInfo RTCMCollection
        {
            get { return collections[RTCM]; }
        }

        public StdStationInfo UHFCollection
        {
            get { return collections[UHF]; }
        }
    }
}
