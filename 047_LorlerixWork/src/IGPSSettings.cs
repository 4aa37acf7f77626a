/*
 * GPS host, port, logging flag and type, plus satellite mask and zenith angles; the current angles
 * are settable while their defaults are read-only.
 */
namespace Lorlerix.Work
{
	public interface IGPSSettings
	{
		string GPSHost
		{
			get; set;
		}

		int GPSPort
		{
			get; set;
		}

		bool GPSLogging
		{
			get; set;
		}

		string GPSType
		{
			get; set;
		}

		double DefaultSVMask
		{
			get;
		}
		
		double DefaultSVZenith
		{
			get;
		}

		double SVMask
		{
			get;
			set;
		}
		
		double SVZenith
		{
			get;
			set;
		}

		void SaveGPS();
	}
}
