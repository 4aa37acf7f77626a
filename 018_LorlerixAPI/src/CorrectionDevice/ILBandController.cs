using System;
using System.Xml.XPath;
using IXMETRA.IO;
using IXMETRA.IO.RTCM;
using Lorlerix.API;

namespace Lorlerix.API.CorrectionDevice
{
    /// <summary>
    /// Controller interface for access and control of a single LBand component
    /// </summary>
    public interface ILBandController
    {
        /// <summary>
        /// Indicates the controller has been initialised and is ready for use
        /// </summary>
        event EventHandler Initialised;

        /// <summary>Gets whether the Controller has successfully communicated with the device</summary>
        bool IsInitialised { get; }

        /// <summary>Sends a request for a Beam change to the LBand component</summary>
        void RequestBeamChange(Beam beam);

        /// <summary>Sends a request for a Station change to the LBand component</summary>
        void RequestStationChange(IStation stn);

        /// <summary>Sends a request for the list of available stations to the LBand component</summary>
        void RequestStationList();

        /// <summary>Sends a request for Demodulator Info update to the sibling LBand component</summary>
        void RequestDemodInfo();

        /// <summary>Sends a request for Status Info update to the sibling LBand component</summary>
        void RequestStatusInfo();

        /// <summary>Sends a request for Access Code update to the sibling LBand component</summary>
        void RequestAccessInfo();

        /// <summary>Sends a request for the current channel to the sibling LBand component</summary>
        void RequestCurrentChannel();

        /// <summary>Trigger a request for current channel to verify that the requested channel is the one current at the hardware level</summary>
        void AssertCurrentChannel();

        /// <summary>
        /// Sends the command to reset the status settings in the TXCO.
        /// </summary>
        void ResetTCXO();

        /// <summary>Signals that the LBand data has changed</summary>
        void OnLBandDataChanged();

        #region Properties
        /// <summary>Name of this controller</summary>
        String Name { get; }

        /// <summary>Stores information about which beam the current to-device module is operating on</summary>
        Beam CurrentBeam { get; }

        /// <summary>Stores information about which channel the to-device module is operating on</summary>
        ILBandCurrentChannel CurrentChannel { get; }

        /// <summary>Stores the LBand data associated with the to-device module</summary>
        ILBandInputData LBandData { get; }

        /// <summary>Event that fires when the LBand Data within the Input Data Object is updated and ready to use</summary>
        ILBandInputDataHandler LBandDataChanged { get; set; }

        /// <summary>The list of Beams from the device</summary>
        BeamList AllBeams { get; }

        /// <summary>The list of Stations from the device</summary>
        StationList AllStations { get; }
        #endregion
    }
}
