using System;
using Lorlerix.API.Device;
using Lorlerix.API;

namespace Lorlerix.API.CorrectionDevice
{
    /// <summary>
    /// Handler for ILBandInputData events.
    /// </summary>
    public delegate void ILBandInputDataHandler(ILBandInputData inputData);
    /// <summary>
    /// Exposes the content of messages arriving from the LBand module
    /// </summary>
    public interface ILBandInputData
    {
        /// <summary>
        /// Gets the number of LBarInfo elements in this object
        /// </summary>
        int LBandInfoCount { get; }

        /// <summary>
        /// Gets whether the LBand module is currently transmitting data to the LBand controller
        /// </summary>
        bool HasLBand { get; }

        /// <summary>
        /// Gets whether the LBand controller is currently transmitting Status information
        /// </summary>
        bool HasStatus { get; }

        /// <summary>
        /// Gets the Latest LBand Message received
        /// </summary>
        ILBandMessage LBandMessage { get; }

        /// <summary>
        /// Monitors the rate of the LBand stream
        /// </summary>
		IErrorLevel LBandArriveErrorLevel { get; }

        /// <summary>
        /// Monitors the status of the LBand module
        /// </summary>
        IErrorLevel StatusErrorLevel { get; }

        /// <summary>
        /// Gets the age of the last LBand message
        /// </summary>
        TimeSpan LBandAge { get; }

        /// <summary>
        /// Update the state of this object with the provided LBand message
        /// </summary>
        /// <param name="message">The LBand message</param>
        /// <returns>True if update was accepted</returns>
        bool Update(ILBandMessage message);

        /// <summary>
        /// Resets all data commonly associated with LBand data
        /// </summary>
        void Reset();

        /// <summary>
        /// Cycles the component to detect a timeout
        /// </summary>
        void Cycle();
    }
}
