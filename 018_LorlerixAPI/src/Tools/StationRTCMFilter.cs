using System;
using IXMETRA.Sharp;
using IXMETRA.IO.RTCM;
using Lorlerix.API;
using Lorlerix.API.Logging;
using System.Collections.Generic;

namespace Lorlerix.API.Tools
{
	/// <summary>
	/// Class to handle the filtering of RTCM messages by Station ID.
	/// </summary>
	public class StationRTCMFilter : IRTCMFilter
	{
        /// <summary>
        /// Variable to hold the list of accepted stations
        /// </summary>
        private List<int> acceptedStations;

        /// <summary>
        /// Constructor.
        /// </summary>
        public StationRTCMFilter()
        {
            // An empty list accepts nothing, so a filter built this way rejects every message
            // until a station list is set.
            acceptedStations = new List<int>();
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="stations">List of stations to accept.</param>
        public StationRTCMFilter( IEnumerable<int> stations )
        {
            // A null sequence leaves the list empty, which rejects every message.
            SetStationList(stations);
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="stations">List of stations to accept.</param>
        public StationRTCMFilter(IEnumerable<string> stations)
        {
            SetStationList(stations);
        }

        /// <summary>
        /// Set the list of stations to accept.
        /// </summary>
        /// <param name="stations">List of stations to accept.</param>
        public void SetStationList( IEnumerable<int> stations )
        {
            // A fresh list replaces the old one, so earlier stations never carry over; callers
            // holding the old list keep their own copy.
            acceptedStations = new List<int>();
            if ( stations != null )
            {
                acceptedStations.AddRange(stations);
            }
        }

        /// <summary>
        /// Set the list of stations to accept.
        /// </summary>
        /// <param name="stations">List of stations to accept.</param>
        public void SetStationList( IEnumerable<string> stations )
        {
            // Replaces rather than merges, the same as the integer overload.
            acceptedStations = new List<int>();
            if ( stations != null )
            {
                int id;
                foreach ( string station in stations )
                {
                    // Reset before each parse so a failed conversion cannot reuse the previous
                    // station's number.
                    id = -1;
                    // Entries that do not parse as integers are skipped without error, so "12, x,
                    // 7" accepts only 12 and 7.
                    if ( StringTo.Int(station, ref id) )
                    {
                        // Duplicates are kept; they do not change the result of Contains.
                        acceptedStations.Add(id);
                    }
                }
            }
        }

        /// <summary>
        /// Clear the filter list
        /// </summary>
        public void Clear()
        {
            // After Clear the filter rejects every message, not accepts every message.
            acceptedStations.Clear();
        }

        #region IRTCMFilter Members

        /// <summary>
        /// Method to return if the passed message is accepted or not.
        /// </summary>
        /// <param name="message">RTCM message to test</param>
        public bool AcceptMessage( Message message )
        {
            // A linear search over the list, run once per message; an empty list always returns
            // false.
            return acceptedStations.Contains(message.TheHeader.stationID);
        }

        #endregion

        public override string ToString()
        {
            // Each entry is followed by ", ", so the text ends with a trailing separator, e.g.
            // "Stations filter: 5, 9, ".
            string s = "Stations filter: ";
            foreach ( int i in acceptedStations )
            {
                s += i.ToString() + ", ";
            }
            return s;
        }
    }

    /// <summary>
    /// Class to limit the stations based on a single threshold. 
    /// <remarks>
    /// Used to block Class A stations, or any below a threshold
    /// </remarks>
    /// </summary>
    public class StationRangeRTCMFilter : IRTCMFilter
    {
        /// <summary>
        /// Enum used to determine the type of comparison to be made
        /// </summary>
        public enum LimitType { Lower, LowerInclusive, UpperInclusive, Upper }

        /// <summary>
        /// Variable to hold the type of limit to compare against
        /// </summary>
        private LimitType type;

        /// <summary>
        /// Variable to hold the threshold
        /// </summary>
        private int limit;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="limit">Threshold to compare</param>
        /// <param name="limitType">Type of limit to apply.</param>
        public StationRangeRTCMFilter( int limit, LimitType limitType )
        {
            // The limit is fixed at construction; no setter changes it later.
            this.limit = limit;
            this.type = limitType;
        }

        #region IRTCMFilter Members

        public bool AcceptMessage(Message message)
        {
            // Lower and Upper exclude the limit itself, while the Inclusive forms accept it. With
            // limit 100, Lower accepts 101 and up, and LowerInclusive accepts 100 and up.
            switch ( type )
            {
                case LimitType.Lower:
                    return message.TheHeader.stationID > limit;
                case LimitType.LowerInclusive:
                    return message.TheHeader.stationID >= limit;
                case LimitType.UpperInclusive:
                    return message.TheHeader.stationID <= limit;
                case LimitType.Upper:
                    return message.TheHeader.stationID < limit;
                // Reached only by a LimitType value cast from an integer outside the four named
                // members.
                default:// Unknown mode - don't accept
                    return false;
            }
        }

        #endregion
    }

    /// <summary>
    /// Class to allow several RTCM filters to be applied together.
    /// </summary>
    public class AggregateRTCMFilter : IRTCMFilter
    {
        /// <summary>
        /// Variable to hold the list of filters to apply
        /// </summary>
        private List<IRTCMFilter> filters = new List<IRTCMFilter>();

        /// <summary>
        /// Method to add a new filter to the aggregate.
        /// </summary>
        /// <param name="handler">Filter to add.</param>
        public void AddFilter( IRTCMFilter handler )
        {
            // Null is not checked here, and the same filter may be added twice.
            filters.Add(handler);
        }

        /// <summary>
        /// Method to remove <paramref name="handler"/> from the aggregate.
        /// </summary>
        /// <param name="handler">Filter to remove.</param>
        public void RemoveFilter(IRTCMFilter handler)
        {
            // Removes only the first matching entry, so a filter added twice stays active once.
            filters.Remove(handler);
        }

        #region IRTCMFilter Members

        /// <summary>
        /// Method to return if the passed message is accepted or not.
        /// </summary>
        /// <param name="message">RTCM message to test</param>
        public bool AcceptMessage(Message message)
        {
            // Filters run in the order they were added and stop at the first rejection, so later
            // filters are not called for rejected messages.
            foreach ( IRTCMFilter f in filters )
            {
                if ( !f.AcceptMessage(message) )
                {
                    return false;
                }
            }
            // An aggregate with no filters accepts every message.
            return true;
        }

        #endregion

        public override string ToString()
        {
            string s = "Aggregate filter: ";
            foreach (IRTCMFilter i in filters)
            {
                // Each entry is followed by " :: ", so the text ends with a trailing separator.
                s += i.ToString() + " :: ";
            }
            return s;
        }
    }
}
