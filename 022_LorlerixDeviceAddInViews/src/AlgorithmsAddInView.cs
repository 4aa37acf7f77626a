using System;
using Lorlerix.API;
using System.Collections.Generic;
using System.AddIn.Pipeline;

namespace Lorlerix.Device.AddInViews
{
    /// <summary>
    /// Contract for add-ins that run the positioning algorithms; AddInBase marks it as a view the
    /// add-in pipeline discovers.
    /// </summary>
    [AddInBase]
    public abstract class AlgorithmsAddInView : DeviceAddInView
    {
        /// <summary>
        /// Gets the position mode of the algorithms.
        /// </summary>
        public abstract PositionMode PositionMode
        {
            // Read-only through this view, so callers can read the mode but cannot change it here.
            get;
        }

        /// <summary>
        /// Gets the primary working position service of the algorithm.
        /// </summary>
        public abstract PositionService PrimaryService
        {
            // Each implementation decides the primary service; this view only reads it.
            get;
        }
        /// <summary>
        /// Gets the description of the primary working service or technology.
        /// </summary>
        public abstract String PrimaryServiceDescription { get; }
        /// <summary>
        /// Gets the whether or not the algorithm programs have HF;
        /// </summary>
        public abstract bool HasHF { get; }

        /// <summary>
        /// Gets the whether or not the algorithm programs have is using the ini file.
        /// </summary>
        public abstract bool HasIniFile { get; }

        /// <summary>
        /// Gets the UTC time the algorithm programs are using;
        /// </summary>
        public abstract DateTime UTCTime { get; }

        /// <summary>
        /// Sets a flag for external platform input: 1-9, typically the barometer input.
        /// </summary>
        /// <param name="number">External input number- 1 to 9.</param>
        /// <param name="enable">Yes/no.</param>
        /// <param name="restartAlgorithms">Whether to restart the algorithms.</param>
        public abstract void SetExternalInput(int number, bool enable, bool restartAlgorithms);

        /// <summary>
        /// Gets the output of the specified numbered machine, lines starting with $ are special output, $ alone separates output lines.
        /// </summary>
        /// <param name="number">The machine number, (0-8)</param>
        /// <returns>The output of the findpos program.</returns>
        public abstract List<String> GetOutput(int number);

        /// <summary>
        /// Gets all the algorithms output.
        /// </summary>
        public abstract string GetAlgorithmsOutput(int number);

        /// <summary>
        /// Gets the latest algorithm messages.
        /// </summary>
        public abstract List<String> TheOutputList { get; }

        /// <summary>
        /// Sets the RTCM message types for requesting.
        /// </summary>
        public abstract void SetRTCMMessageTypes(List<Int32> types);
    }
}
