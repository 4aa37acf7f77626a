/*
 * Holds pulse-per-second output settings: interval, marker polarity, a delay value and timing
 * alignment. Both constructors start from SetToDefault, and the copy constructor then overwrites
 * all four fields from the source. Clone and the ICloneable version both build a new instance
 * through that copy constructor. The property setters raise no events, so callers change values
 * and then call Update or UpdateFromDevice. These two raise separate events, which lets listeners
 * tell a local change from one reported by the device.
 */
using System;
using System.Runtime.CompilerServices;

namespace Lorlerix.API.GNSSDevice
{
    public class PPSParameters : IPPSParametersConfig, ICloneable
    {
        #region Events/Delegates
        public event DataUpdateHandler ParametersChanged;
        public event DataUpdateHandler ParametersChangedFromDevice;
        #endregion
        #region Constructors
        public PPSParameters()
        {
            SetToDefault();
        }

        public PPSParameters(IPPSParameters toCopy)
        {
            SetToDefault();
            Copy(toCopy);
        }
        #endregion

        #region Cloning
        public IPPSParameters CreateDefault()
        {
            return new PPSParameters();
        }

        public IPPSParameters Clone()
        {
            return new PPSParameters(this);
        }

        object ICloneable.Clone()
        {
            return Clone();
        }
        #endregion

        public void SetToDefault()
        {
            ppsInterval = PPSInterval.sec1;
            markerPolarity = MarkerPolarity.RisingEdge;
            delayNS = 0;
            alignment = PPSTimingAlignment.TimeSys;
        }

        /// <summary>
        /// Reads the four values through the interface properties, so toCopy must not be null.
        /// </summary>
        public void Copy(IPPSParameters toCopy)
        {
            ppsInterval = toCopy.Interval;
            markerPolarity = toCopy.Polarity;
            delayNS = toCopy.DelayNS;
            alignment = toCopy.TimingAlignment;
        }

        #region Fields and Properties
        PPSInterval ppsInterval;
        public PPSInterval Interval { get { return ppsInterval; } set { ppsInterval = value; } }
        MarkerPolarity markerPolarity;
        public MarkerPolarity Polarity { get { return markerPolarity; } set { markerPolarity = value; } }
        double delayNS;
        public double DelayNS { get { return delayNS; } set { delayNS = value; } }
        PPSTimingAlignment alignment;
        public PPSTimingAlignment TimingAlignment { get { return alignment; } set { alignment = value; } }
        #endregion
        /// <summary>
        /// Fires ParametersChanged once for any number of property changes made before the call.
        /// </summary>
        public void Update()
        {
            if (ParametersChanged != null)
            {
                ParametersChanged();
            }
        }

        /// <summary>
        /// Same as Update but on ParametersChangedFromDevice, for values that came from the device
        /// rather than from the local side.
        /// </summary>
        public void UpdateFromDevice()
        {
            if (ParametersChangedFromDevice != null)
            {
                ParametersChangedFromDevice();
            }
        }
    }
}
