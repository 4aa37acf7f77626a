//
using System.Runtime;
//
using Lorlerix.LD6.Infrastructure;

namespace Lorlerix.Device.LD6
{
    /// <summary>
    /// This class is used to abstract the File based settings to hide the configuration file parsing - when and if the file format is changed. 
    /// It provides context for the views and standardises how the data is used.
    /// </summary>
    public class RoutingConfigFileSource
    {
        /// <summary>
        /// These values must equal the strings COMSetup.GetDevice returns, or routing file entries
        /// will not match their devices.
        /// </summary>
        public const string SolutionsIn = "Solutions:In";
        public const string SolutionsOut = "Solutions:Out";
        public const string GyroInput = "Gyro Input";
        public const string VerifyQC = "VerifyQC";

        public const string XRtcmInput1 = "Ext RTCM 1";
        public const string XRtcmInput2 = "Ext RTCM 2";
    }

    public class RoutingConfigFileData
    {
        /// <summary>
        /// These values must equal the strings COMSetup.GetIOPort returns.
        /// </summary>
        public const string GyroInput = "Head.";
        public const string XRtcmInput1 = "XRtcm1";
        public const string XRtcmInput2 = "XRtcm2";
    }

    /// <summary>
    /// Labels for display only. VerifyQC here is "Verify QC", with a space, unlike the file value
    /// "VerifyQC".
    /// </summary>
    public class COMSetupDisplayNames
    {
        public const string RTCM = "RTCM";
        public const string RTCMa = "RTCMa";
        public const string RTCMb = "RTCMb";
        public const string Config = "Config";
        public const string Raw = "Raw";
        public const string NMEA = "NMEA";
        public const string NMEAa = "NMEAa";
        public const string NMEAb = "NMEAb";
        public const string NMEAc = "NMEAc";
        public const string GyroSource = "Gyro In";
        public const string GyroData = "HDT/THS";
        public const string ExtRtcmSource1 = "Ext RTCM 1";
        public const string ExtRtcmSource2 = "Ext RTCM 2";
        public const string ThirdParty = "3rd Party";
        public const string Lorlerix = "Lorlerix";
        public const string NotApplicable = "N/A";
        public const string VerifyQC = "Verify QC";
    }
}
