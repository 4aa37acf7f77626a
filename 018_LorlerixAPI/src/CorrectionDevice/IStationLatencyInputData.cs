using System;
using System.Collections.Generic;

namespace Lorlerix.API.CorrectionDevice
{
    /// <summary>
    /// Delegate for the event handler to handle Latency input data changed events
    /// </summary>
    /// <param name="input">The latency input data that changed</param>
    public delegate void IStationLatencyInputDataHandler(IStationLatencyInputData input);

    /// <summary>
    /// Monitors the Latency data input stream for each monitored station
    /// </summary>
    public interface IStationLatencyInputData
    {
        /// <summary>
        /// Event that is signalled whenever data changes
        /// </summary>
        event IStationLatencyInputDataHandler StationLatencyDataChanged;

        /// <summary>Name of the service information represented by this object</summary>
        string ServiceName { get; }

        /// <summary>The Description of the current service</summary>
        IServiceDesc ServiceDesc { get; }

        /// <summary>Is monitoring the stations enabled</summary>
        bool Enabled { get; }

        /// <summary>Returns the device being monitored</summary>
        ICorrectionDevice Device { get; }

        /// <summary>
        /// Gets all stations being monitored
        /// </summary>
        IList<int> Stations { get; }

        /// <summary>
        /// Gets Latency for a single station
        /// </summary>
        /// <param name="stationID">the stationID for the station to get Latency</param>
        /// <returns>the Latency for the station provided</returns>
        double this[int stationID] { get; }

        /// <summary>
        /// This is the number of stations that have reported Latency
        /// </summary>
        int SummaryCount { get; }
    }
}
