#region ============================================================================================ //

using System;
using System.Collections.Generic;

namespace DemodulatorDevice
{
	/// <summary>
	/// Description of IDemodulator.
	/// </summary>
	public interface IDemodulator
	{
		#region Source
		/// <summary>
		/// Gets the type of the demodulator.
		/// </summary>
		string Type { get; }
		#endregion ++==========================

		#region Beam
		/// <summary>
		/// Gets the current beam.
		/// </summary>
		IBeam Beam { get; }
		
		/// <summary>
		/// Gets the event while the beam has changed.
		/// </summary>
		event EventHandler BeamChanged;
		#endregion ++==========================
		
		#region Station
		/// <summary>
		/// Gets the stations.
		/// </summary>
		IStationList Stations {get; }
		
		/// <summary>
		/// Gets the event while the stations have changed.
		/// </summary>
		event EventHandler StationsChanged;
		#endregion ++==========================
		
		#region Beam List
		/// <summary>
		/// Gets the beam list.
		/// </summary>
		IBeamList BeamList { get; }
		
		/// <summary>
		/// Gets the event while the beam list has changed.
		/// </summary>
		event EventHandler BeamListChanged;
		#endregion ++==========================
		
		#region Status
		/// <summary>
		/// Gets the status.
		/// </summary>
		IDemodulatorStatus Status { get; }
		
		/// <summary>
		/// Gets the event while the status has changed.
		/// </summary>
		event EventHandler StatusChanged;
		#endregion ++==========================
	}
}
#endregion ======================================================================================= //
