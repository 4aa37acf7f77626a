/*
 * Declares the operations an L-band device driver offers: requests asking the device for beams,
 * stations, access, status, demodulator info and the current channel, edits to user beams, and
 * flags reporting whether the driver is active and initialised.
 */
using System.Collections.Generic;
using Lorlerix.API;

namespace Lorlerix.API.CorrectionDevice
{
    /// <summary>
    /// Driver for an LBand device
    /// </summary>
    public interface ILBandDriver
    {
        string Description{ get;}
        bool IsActive { get;}
        ICollection<string> StreamIDs { get;}
        ICollection<string> UserConfigurableBeams { get;}
        void CycleComponent();
        void RequestBeams();
        void RequestBeamChange(string beamID);
        /// <summary>
        /// Station changes are addressed by stream and station ID, with selected giving the
        /// station's new state.
        /// </summary>
        void RequestStationChange(string streamID, int stationID, bool selected);
        void RequestStationList();
        void RequestStationAccess();
        void RequestDemodInfo();
        void RequestStatusInfo();
        void RequestAccessInfo();
        void RequestCurrentChannel();
        void ResetTCXO();
        void UpdateBeam(string beamID, string name, string region, double freq, int dataRate);
        void DeleteBeam(string beamID);
        /// <summary>
        /// Initialized status of the driver
        /// </summary>
        bool IsInitialized { get;}
    }
}
