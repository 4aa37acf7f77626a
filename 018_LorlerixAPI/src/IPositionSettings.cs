using System.Xml.XPath;
using IXMETRA.IO;
using IXMETRA.IO.RTCM;
using IXMETRA.GNSS;

namespace Lorlerix.API
{
    /// <summary>
    /// Describes the configurable values for a position controller
    /// </summary>
    public interface IPositionSettings
    {
        #region Configurable Settings
        #region Position Connection Settings

        /// <summary>
        /// Gets/Sets the Position Connection Host
        /// </summary>
        string PosnHost { get; set; }

        /// <summary>
        /// Gets/Sets the Position Connection Host Port to Connect to
        /// </summary>
        int PosnPort { get; set; }

        /// <summary>
        /// Gets/Sets the Logging Preference for the Position data
        /// </summary>
        bool PosnLogging { get; set; }

        /// <summary>
        /// Gets/Sets whether this port is NMEA (true) or UIP (False)
        /// </summary>
        bool IsNMEA { get; set; }

        #endregion

        #region Gyro Connection Settings
        /// <summary>
        /// Gets/Sets the Gyro Connection Host
        /// </summary>
        string GyroHost { get; set; }

        /// <summary>
        /// Gets/Sets the Gyro Connection Host Port to Connect to
        /// </summary>
        int GyroPort { get; set; }

        /// <summary>
        /// Gets/Sets the Logging Preference for the Gyro data
        /// </summary>
        bool GyroLogging { get; set; }
        
        /// <summary>
        /// Gets/Sets whether the Gyro configurable parameters are used
        /// </summary>
        bool UseGyroParam { get; set; }

        /// <summary>
        /// Gets/Sets the Gyro configurable parameters
        /// </summary>
        StandardParam GyroParam { get; set; }
        #endregion

        #region Thresholds
        /// <summary>
        /// Gets the Maximum defined for HDOP Threshold
        /// </summary>
        double DefaultHDOPMaxLimit { get; }

        /// <summary>
        /// Gets the Error defined for HDOP Threshold
        /// </summary>
        double DefaultHDOPErrorLimit { get; }

        /// <summary>
        /// Gets the Warning defined for HDOP Threshold
        /// </summary>
        double DefaultHDOPWarningLimit { get; }

        /// <summary>
        /// Gets/Sets the Warning for HDOP Threshold
        /// </summary>
        double HDOPWarningLimit { get; set; }

        /// <summary>
        /// Gets/Sets the Errot for HDOP Threshold
        /// </summary>
        double HDOPErrorLimit { get; set; }

        /// <summary>
        /// Gets/Sets the Maximum for HDOP Threshold
        /// </summary>
        double HDOPMaxLimit { get; set; }

        /// <summary>
        /// Gets the Maximum defined for PDOP Threshold
        /// </summary>
        double DefaultPDOPMaxLimit { get; }

        /// <summary>
        /// Gets the Error defined for PDOP Threshold
        /// </summary>
        double DefaultPDOPErrorLimit { get; }

        /// <summary>
        /// Gets the Warning defined for PDOP Threshold
        /// </summary>
        double DefaultPDOPWarningLimit { get; }

        /// <summary>
        /// Gets/Sets the Warning for PDOP Threshold
        /// </summary>
        double PDOPWarningLimit { get; set; }

        /// <summary>
        /// Gets/Sets the Error for PDOP Threshold
        /// </summary>
        double PDOPErrorLimit { get; set; }

        /// <summary>
        /// Gets/Sets the Maximum for PDOP Threshold
        /// </summary>
        double PDOPMaxLimit { get; set; }

        /// <summary>
        /// Gets the Maximum defined for NmrGPSSV Threshold
        /// </summary>
        double DefaultNmrGPSSVMaxLimit { get; }

        /// <summary>
        /// Gets the Error defined for NmrGPSSV Threshold
        /// </summary>
        double DefaultNmrGPSSVErrorLimit { get; }

        /// <summary>
        /// Gets the Warning defined for NmrGPSSV Threshold
        /// </summary>
        double DefaultNmrGPSSVWarningLimit { get; }

        /// <summary>
        /// Gets/Sets the Warning for NmrGPSSV Threshold
        /// </summary>
        double NmrGPSSVWarningLimit { get; set; }

        /// <summary>
        /// Gets/Sets the Error for NmrGPSSV Threshold
        /// </summary>
        double NmrGPSSVErrorLimit { get; set; }

        /// <summary>
        /// Gets/Sets the Maximum for NmrGPSSV Threshold
        /// </summary>
        double NmrGPSSVMaxLimit { get; set; }

        /// <summary>
        /// Gets the Maximum defined for NmrGPSGloSV Threshold
        /// </summary>
        double DefaultNmrGPSGloSVMaxLimit { get; }

        /// <summary>
        /// Gets the Error defined for NmrGPSGloSV Threshold
        /// </summary>
        double DefaultNmrGPSGloSVErrorLimit { get; }

        /// <summary>
        /// Gets the Warning defined for NmrGPSGloSV Threshold
        /// </summary>
        double DefaultNmrGPSGloSVWarningLimit { get; }

        /// <summary>
        /// Gets/Sets the Warning for NmrGPSGloSV Threshold
        /// </summary>
        double NmrGPSGloSVWarningLimit { get; set; }

        /// <summary>
        /// Gets/Sets the Error for NmrGPSGloSV Threshold
        /// </summary>
        double NmrGPSGloSVErrorLimit { get; set; }

        /// <summary>
        /// Gets/Sets the Maximum for NmrGPSGloSV Threshold
        /// </summary>
        double NmrGPSGloSVMaxLimit { get; set; }

        /// <summary>
        /// Gets the Maximum defined for RTCMAge Threshold
        /// </summary>
        double DefaultRTCMAgeMaxLimit { get; }

        /// <summary>
        /// Gets the Error defined for RTCMAge Threshold
        /// </summary>
        double DefaultRTCMAgeErrorLimit { get; }

        /// <summary>
        /// Gets the Warning defined for RTCMAge Threshold
        /// </summary>
        double DefaultRTCMAgeWarningLimit { get; }

        /// <summary>
        /// Gets/Sets the Warning for RTCMAge Threshold
        /// </summary>
        double RTCMAgeWarningLimit { get; set; }

        /// <summary>
        /// Gets/Sets the Error for RTCMAge Threshold
        /// </summary>
        double RTCMAgeErrorLimit { get; set; }

        /// <summary>
        /// Gets/Sets the Maximum for RTCMAge Threshold
        /// </summary>
        double RTCMAgeMaxLimit { get; set; }

        /// <summary>
        /// Gets the Maximum defined for RTCMPPPAge Threshold
        /// </summary>
        double DefaultRTCMPPPAgeMaxLimit { get; }

        /// <summary>
        /// Gets the Error defined for RTCMPPPAge Threshold
        /// </summary>
        double DefaultRTCMPPPAgeErrorLimit { get; }

        /// <summary>
        /// Gets the Warning defined for RTCMPPPAge Threshold
        /// </summary>
        double DefaultRTCMPPPAgeWarningLimit { get; }

        /// <summary>
        /// Gets/Sets the Warning for RTCMPPPAge Threshold
        /// </summary>
        double RTCMPPPAgeWarningLimit { get; set; }

        /// <summary>
        /// Gets/Sets the Error for RTCMPPPAge Threshold
        /// </summary>
        double RTCMPPPAgeErrorLimit { get; set; }

        /// <summary>
        /// Gets/Sets the Maximum for RTCMPPPAge Threshold
        /// </summary>
        double RTCMPPPAgeMaxLimit { get; set; }

        /// <summary>
        /// Gets the Maximum defined for SNR Threshold
        /// </summary>
        double DefaultSNRMaxLimit { get; }

        /// <summary>
        /// Gets the Error defined for SNR Threshold
        /// </summary>
        double DefaultSNRErrorLimit { get; }

        /// <summary>
        /// Gets the Warning defined for SNR Threshold
        /// </summary>
        double DefaultSNRWarningLimit { get; }

        /// <summary>
        /// Gets/Sets the Warning for SNR Threshold
        /// </summary>
        double SNRWarningLimit { get; set; }

        /// <summary>
        /// Gets/Sets the Error for SNR Threshold
        /// </summary>
        double SNRErrorLimit { get; set; }

        /// <summary>
        /// Gets/Sets the Maximum for SNR Threshold
        /// </summary>
        double SNRMaxLimit { get; set; }

        /// <summary>
        /// Gets/Sets whether the SNR alarms are enabled
        /// </summary>
        bool SNRAlarmsEnabled { get; set; }

        /// <summary>
        /// Gets the Maximum defined for SemiMajor Threshold
        /// </summary>
        double DefaultSemiMajorMaxLimit { get; }

        /// <summary>
        /// Gets the Error defined for SemiMajor Threshold
        /// </summary>
        double DefaultSemiMajorErrorLimit { get; }

        /// <summary>
        /// Gets the Warning defined for SemiMajor Threshold
        /// </summary>
        double DefaultSemiMajorWarningLimit { get; }

        /// <summary>
        /// Gets/Sets the Warning for SemiMajor Threshold
        /// </summary>
        double SemiMajorWarningLimit { get; set; }

        /// <summary>
        /// Gets/Sets the Error for SemiMajor Threshold
        /// </summary>
        double SemiMajorErrorLimit { get; set; }

        /// <summary>
        /// Gets/Sets the Maximum for SemiMajor Threshold
        /// </summary>
        double SemiMajorMaxLimit { get; set; }
        #endregion
        #endregion

        #region Methods

        /// <summary>
        /// Save all settings declared in this interface
        /// </summary>
        void SavePosition();
        #endregion
    }
}
