#region ============================================================================================ //

using System;

namespace DemodulatorDevice
{
	/// <summary>
	/// Description of IDemodulatorStatus.
	/// </summary>
	public interface IDemodulatorStatus
	{
		/// <summary>
		///  An unsigned 8 bit count of the number of alarms, each alarm being a entry
		///  in the logging file with a severity of 'Error'.
		/// </summary>
		int NmrAlarms { get; }
		
		/// <summary>
		///  These values are returned immediately following the NmrAlarm value, in
		///  the same order as they appear in the LoggingControl module.
		/// </summary>
		/// <param name="i"></param>
		/// <returns></returns>
		string GetAlarmDescription(int i);
		
		/// <summary>
		///  The accumulation of the various qulaities percentages from each component
		///  of the unit, such as the MSK SDK's demodulator.
		/// </summary>
		double QualityPercent { get; }
		
		/// <summary>
		///  A string description of the overall quality from the 
		///  'OutageDetector.CurrentState' values. Returned as a discreet state.
		///   - 'Insufficient Data'    = (0 arrived, 0 unrecovered) != Count
		///   - 'Calculating'          = (0 arrived, 0 unrecovered) == Count
		///   - 'Warning' (Half State) = Percentage >= Warning
		///   - 'Error'   (Error State)= Percentage < Bad
		///   - 'Healthy' (Pass State) = Percentage >= Bad && Percentage < Warning
		/// </summary>
		string QualityDescription	{ get; }
		
		/// <summary>
		///  Gets the overall error mode of the unit.
		/// </summary>
		DemodulatorErrorMode ErrorMode { get; }
	}
	
}
#endregion ======================================================================================= //
