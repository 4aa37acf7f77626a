using System;
using System.Collections.Generic;
using IXMETRA;
using IXMETRA.Coord;

namespace Lorlerix.API.CorrectionDevice
{
    /// <summary>
    /// The stations of one type, looked up by UID, by station ID or by frequency and rate. Once a
    /// position is given, NearbyStationIDs lists the closest stations that have a position,
    /// nearest first.
    /// </summary>
    public class StdStationInfo : IStationInfo
    {
        /// <summary>
        /// How many stations NearbyStationIDs holds at most.
        /// </summary>
        public const int MaxNearbyStations = 10;

        /// <summary>
        /// Frequencies within this distance match in Find.
        /// </summary>
        public const double FrequencyTolerance = 0.05;

        public event KeyedDataUpdateHandler<string> StationChanged;
        public event DataUpdateHandler NearbyStationIDsChanged;
        public event DataUpdateHandler AllStationIDsChanged;

        private readonly List<StdStation> stations = new List<StdStation>();
        private readonly StdStation unknown = CreateUnknown();
        private List<string> nearby = new List<string>();
        private Geog position;

        public StdStationInfo(string type)
        {
            Type = type;
        }

        public string Type { get; private set; }

        /// <summary>
        /// The station returned when a look-up finds nothing.
        /// </summary>
        public StdStation Unknown
        {
            get { return unknown; }
        }

        public static StdStation CreateUnknown()
        {
            StdStation station = new StdStation();
            station.UID = "unknown";
            station.StationID = -1;
            station.Name = "Unknown";
            return station;
        }

        public ICollection<string> AllStationIDs
        {
            get { return stations.ConvertAll(s => s.UID); }
        }

        public ICollection<string> NearbyStationIDs
        {
            get { return new List<string>(nearby); }
        }

        public IStation GetStation(string uid)
        {
            return GetStationData(uid);
        }

        public StdStation GetStationData(string uid)
        {
            StdStation found = stations.Find(s => s.UID == uid);
            return found ?? unknown;
        }

        /// <summary>
        /// Stations whose first or second frequency matches and whose bit rate is equal.
        /// </summary>
        public List<StdStation> Find(double frequency, int bitrate)
        {
            return stations.FindAll(s => s.Bitrate == bitrate
                && (Math.Abs(s.Frequency1 - frequency) < FrequencyTolerance || Math.Abs(s.Frequency2 - frequency) < FrequencyTolerance));
        }

        public List<StdStation> Find(int stationID)
        {
            return stations.FindAll(s => s.StationID == stationID);
        }

        /// <summary>
        /// The candidate closest to the last position; the first one when no position is known.
        /// </summary>
        public StdStation FindNearest(List<StdStation> candidates)
        {
            if (candidates == null || candidates.Count == 0)
            {
                return unknown;
            }
            StdStation best = candidates[0];
            if (position == null)
            {
                return best;
            }
            double bestKM = double.MaxValue;
            foreach (StdStation station in candidates)
            {
                if (!station.HasPosition)
                {
                    continue;
                }
                double km = DistanceKM(station);
                if (km < bestKM)
                {
                    bestKM = km;
                    best = station;
                }
            }
            return best;
        }

        /// <summary>
        /// Adds a station for the ID when none has it yet.
        /// </summary>
        public void EnsureStation(int stationID)
        {
            if (stations.Exists(s => s.StationID == stationID))
            {
                return;
            }
            stations.Add(new StdStation(stationID, false));
            FireAllStationIDs();
        }

        /// <summary>
        /// Copies the station into the stored one of the same UID and reports the change.
        /// </summary>
        public void UpdateStation(IStation station)
        {
            if (station == null)
            {
                return;
            }
            StdStation stored = stations.Find(s => s.UID == station.UID);
            if (stored == null)
            {
                return;
            }
            if (!ReferenceEquals(stored, station))
            {
                stored.CloneFrom(station);
            }
            KeyedDataUpdateHandler<string> handler = StationChanged;
            if (handler != null)
            {
                handler(station.UID);
            }
        }

        /// <summary>
        /// Replaces every station with the given ones.
        /// </summary>
        public void UpdateList(ICollection<StdStation> newStations)
        {
            stations.Clear();
            if (newStations != null)
            {
                stations.AddRange(newStations);
            }
            FireAllStationIDs();
            RecalculateNearby();
        }

        public void UpdatePosition(Geog newPosition)
        {
            position = newPosition;
            RecalculateNearby();
        }

        private double DistanceKM(StdStation station)
        {
            Geog at = new Geog(new Latitude(new Angle(new Degree(station.Latitude))), new Longitude(new Angle(new Degree(station.Longitude))), 0.0);
            return position.ApproxKM(at);
        }

        private void RecalculateNearby()
        {
            List<string> result = new List<string>();
            if (position != null)
            {
                List<StdStation> located = stations.FindAll(s => s.HasPosition);
                List<KeyValuePair<double, StdStation>> ranked = located.ConvertAll(s => new KeyValuePair<double, StdStation>(DistanceKM(s), s));
                ranked.Sort((a, b) => a.Key.CompareTo(b.Key));
                for (int i = 0; i < ranked.Count && i < MaxNearbyStations; i++)
                {
                    result.Add(ranked[i].Value.UID);
                }
            }
            bool changed = result.Count != nearby.Count;
            for (int i = 0; !changed && i < result.Count; i++)
            {
                changed = result[i] != nearby[i];
            }
            nearby = result;
            if (changed)
            {
                DataUpdateHandler handler = NearbyStationIDsChanged;
                if (handler != null)
                {
                    handler();
                }
            }
        }

        private void FireAllStationIDs()
        {
            DataUpdateHandler handler = AllStationIDsChanged;
            if (handler != null)
            {
                handler();
            }
        }
    }
}
