/*
 * Extends the device contract with what the host reads from the positioning algorithms add-in.
 * This covers the time, position mode and primary service, numbered outputs, external input
 * switching and the RTCM message types used.
 */
using System;
using System.AddIn.Pipeline;
using System.Collections.Generic;
using Lorlerix.API;

namespace Lorlerix.Device.Contracts
{
    /// <summary>
    /// Contract for the positioning algorithms add-in.
    /// </summary>
    [AddInContract]
    public interface IAlgorithmsContract : IDeviceContract
    {
        DateTime UTCTime { get; }

        PositionMode PositionMode { get; }

        PositionService PrimaryService { get; }

        string PrimaryServiceDescription { get; }

        bool HasHF { get; }

        bool HasIniFile { get; }

        /// <summary>
        /// Switches a numbered external input on or off, and the flag says whether the algorithms
        /// restart.
        /// </summary>
        void SetExternalInput(int number, bool enable, bool restartAlgorithms);

        List<string> GetOutput(int number);

        string GetAlgorithmsOutput(int number);

        List<string> TheOutputList { get; }

        void SetRTCMMessageTypes(List<int> types);
    }
}
