using System;
using System.Xml.XPath;
using Lorlerix.API.Device;

namespace Lorlerix.API.CorrectionDevice
{
    /// <summary>
    /// Describes the status fields from the LBand receiver
    /// </summary>
    public interface ILBandStatus : ILBandMessage
    {
        /// <summary>Gets the number of alarms in this object</summary>
        int NmrAlarms { get; }

        /// <summary>Gets the current quality as a % of maximum</summary>
        double QualityPercent { get; }

        /// <summary>Gets the quality description</summary>
        String QualityDescription { get; }

        /// <summary>Gets if any alarms are on</summary>
        bool IsError { get; }

        /// <summary>Gets if any warnings are on</summary>
        bool IsWarning { get; }

        /// <summary>Gets if no alarms/warnings are on</summary>
        bool IsGood { get; }

        /// <summary>Returns the description of alarm at index i.</summary>
        /// <param name="i">An integer between 0 and NmrAlarms</param>
        String GetAlarmDescription(int i);

        /// <summary>Gets if frame synch is true/false</summary>
        bool FrameSynch { get; }

        /// <summary>Gets if signal lock is true/false</summary>
        bool SignalLock { get; }

        /// <summary>Gets the server geo gating mode</summary>
        GeoGatingMode GeoGatingMode { get; }

        /// <summary>Gets last received geo gating server status</summary>
        GeoGatingStatus GeoGatingStatus { get; }
    }
}
