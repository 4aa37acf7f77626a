/*
 * Declares what a GPS controller offers callers: RTCM and PPP age limits, HDOP/PDOP limits,
 * elevation mask and NMEA sentence switches, several with a parameterless overload. It also
 * exposes the settings with a save call, the current input data with a settable change handler,
 * the observation, the device and the satellite mask as a data item.
 */
using IXMETRA;

using Lorlerix.API;
using Lorlerix.API.Device;

namespace Lorlerix.Work
{
	public interface IGPSController
	{
        void SetRTCMAgeLimit();
		void SetRTCMAgeLimit(int value);
		void SetRTCMPPPAgeLimit();
		void SetRTCMPPPAgeLimit(int value);
		void SetDOPLimits(int hdopValue, int pdopValue);
		void SetDOPLimits(int value);
		void SetHDOPLimit(int value);
		void SetPDOPLimit(int value);
		void SetElevMask();
		void SetElevMask(int mask, int zenith);
		void SetNMEA(string nmea, bool enabled);
		bool GetNMEA(string nmea);
		void SetHDOP();
		void SetPDOP();

		IGPSSettings Settings
		{
			get;
		}

		void SaveSettings();

		IGPSInputData GPSData
		{
			get;
		}
		
		IGPSInputData.Handler GPSDataChanged
		{
			get; set;
		}

		IObservation Observation
		{
			get;
		}
		
		IDeviceDirect Device
		{
			get;
		}

		IDataItem<Degree> SVMask
		{
			get;
		}
    }
}
