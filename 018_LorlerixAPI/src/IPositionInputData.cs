using System;
using System.Xml.XPath;
using IXMETRA;
using IXMETRA.IO;
using IXMETRA.IO.RTCM;
using IXMETRA.GNSS;

namespace Lorlerix.API
{
    /// <summary>
    /// Allows access to the positioning data provided
    /// </summary>
    public interface IPositionInputData
    {
        /// <summary>Set of positions</summary>
        IPositionSet Positions { get; }

        /// <summary>Current position</summary>
        IPosition Position { get; }

        /// <summary>Current heading</summary>
        IHeadingInfo Heading { get; }

        /// <summary>Error monitor of Solution</summary>
        IErrorLevel SolutionErrorLevel { get; }

        /// <summary>Quality monitor of Position</summary>
        IErrorLevel PositionQualityErrorLevel { get; }

        /// <summary>Error monitor of Position</summary>
        IErrorLevel PositionErrorLevel { get; }

        /// <summary>Warning monitor of PDOP</summary>
        IErrorLevel PDOPErrorLevel { get; }

        /// <summary>Warning monitor of HDOP</summary>
        IErrorLevel HDOPErrorLevel { get; }

        /// <summary>Error monitor of satellite count</summary>
        IErrorLevel SVErrorLevel { get; }

        /// <summary>Error monitor of RTCM age</summary>
        IErrorLevel RTCMAgeErrorLevel { get; }

        /// <summary>Warning monitor of Quality</summary>
        IErrorLevel QualityErrorLevel { get; }

        /// <summary>Error monitor of SNR</summary>
        IErrorLevel SNRErrorLevel { get; }
        
        /// <summary>Error monitor of Arrive</summary>
        IErrorLevel ArriveErrorLevel { get; }
        
        /// <summary>Error monitor of Target</summary>
        IErrorLevel TargetErrorLevel { get; }
        
        /// <summary>Error monitor of SemiMajorAxis</summary>
        IErrorLevel SemiMajorErrorLevel { get; }

        #region Comparison Thresholds
        /// <summary>Thresholds for PDOP</summary>
        Thresholds PDOPThreshold { get; }
        /// <summary>Thresholds for HDOP</summary>
        Thresholds HDOPThreshold { get; }
        /// <summary>Thresholds for NmrGPSSV</summary>
        Thresholds NmrGPSSVThreshold { get; }
        /// <summary>Thresholds for NmrGPSGloSV</summary>
        Thresholds NmrGPSGloSVThreshold { get; }
        /// <summary>Thresholds for NmrSV</summary>
        Thresholds NmrSVThreshold { get; }
        /// <summary>Thresholds for RTCMAge</summary>
        Thresholds RTCMAgeThreshold { get; }
        /// <summary>Thresholds for RTCMPPP Age</summary>
        Thresholds RTCMPPPAgeThreshold { get; }
        /// <summary>Thresholds for Position SNR</summary>
        Thresholds SNRThreshold { get; }
        /// <summary>Thresholds for Position Semi-Major Axis</summary>
        Thresholds SemiMajorThreshold { get; }

        #endregion

        /// <summary>Set a heading value</summary>
        void HeadingUpdate(Heading heading);

        /// <summary>Update the content with an updated set of positions</summary>
        void PositionUpdate(IPositionSet position);

        /// <summary>Cycle the component to detect a timeout</summary>
        void Cycle();                           // Poll

        /// <summary>reset all settings and reload from settings file</summary>
        void Reset();
    }
    /// <summary>
    /// Handler for position input data events
    /// </summary>
	public delegate void IPositionInputDataHandler(IPositionInputData inputData);
}
