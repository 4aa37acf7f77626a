using System;
using System.Xml.XPath;
using IXMETRA.IO.RTCM;

namespace Lorlerix.API
{
    /// <summary>
    /// Exposes the content of messages arriving from RTCM
    /// </summary>
    public interface IRTCMInputData
    {
        /// <summary>Monitors the status of the RTCM stream</summary>
        IErrorLevel RTCMArriveErrorLevel { get; }

        #region Comparison Thresholds
        /// <summary>Thresholds for the RTCM message rate</summary>
        Thresholds RTCMArriveThreshold { get; }
        #endregion

        /// <summary>The last decoded message</summary>
        MessageType RTCM { get; }
        /// <summary>Gets whether an RTCM message is held by this object</summary>
        bool HasRTCM { get; }
        /// <summary>Gets the number of messages cached in this object</summary>
        int RTCMCount { get; }

        /// <summary>Cycles the component to detect a timeout</summary>
        void Cycle();

        /// <summary>Resets all data commonly associated with RTCM data</summary>
        void Reset();

        /// <summary>Update the state of this object with the provided RTCM message</summary>
        /// <param name="message">The RTCM message</param>
        /// <returns>True if update was accepted</returns>
        bool Update(MessageType message);

        /// <summary>Update the state of this object with the provided NMEA message</summary>
        /// <param name="message">The NMEA message</param>
        /// <returns>True if update was accepted</returns>
        bool Update(IXMETRA.IO.NMEA.IMessage message);
    }
    /// <summary>
    /// defines the event handler delegate for RTCMInputData objects
    /// </summary>
	public delegate void RTCMInputDataHandler(IRTCMInputData inputData);
}
