/*
 * Keeps the stations in one list; AllStations returns that list itself rather than a copy, so
 * anything added or cleared through it shows up wherever the list is held.
 */
using System.Collections.Generic;

namespace Lorlerix.API.CorrectionDevice
{
    /// <summary>
    /// The stations an L-band device offers; beams share one list.
    /// </summary>
    public class StationList
    {
        private readonly List<IStationConfig> stations = new List<IStationConfig>();

        public ICollection<IStationConfig> AllStations
        {
            get { return stations; }
        }

        public int Count
        {
            get { return stations.Count; }
        }

        public IStationConfig this[int index]
        {
            get { return stations[index]; }
        }

        public void Add(IStationConfig station)
        {
            // Null stations are dropped without notice, so Count only counts real entries.
            if (station != null)
            {
                stations.Add(station);
            }
        }

        public void Clear()
        {
            stations.Clear();
        }
    }
}
