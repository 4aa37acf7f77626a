/*
 * Holds the current GPS fix with a presence flag, several error levels and a message count. Update
 * takes one GPSInfo message and returns a bool, Cycle and Reset act on the same state, and Handler
 * is the callback type that IGPSController.GPSDataChanged uses.
 */
using Lorlerix.API;

namespace Lorlerix.Work
{
	public interface IGPSInputData
	{
		bool HasGPS
		{
			get;
		}
		
		GPSInfo GPS
		{
			get;
		}
		
		IErrorLevel RawErrorLevel
		{
			get;
		}
		
		IErrorLevel GPSArriveErrorLevel
		{
			get;
		}
		
		IErrorLevel RxPosnErrorLevel
		{
			get;
		}
		
		IErrorLevel GPSMeasErrorLevel
		{
			get;
		}
		
		IErrorLevel GPSErrorLevel
		{
			get;
		}
		
		int GPSInfoCount
		{
			get;
		}
	
		bool Update(GPSInfo message);

		void Cycle();
		
		void Reset();

		public delegate void Handler(IGPSInputData inputData);
	}
}
