#region ============================================================================================ //

using System;
using IXMETRA.IO;

namespace DemodulatorDevice
{
	/// <summary>
	/// Represents an arbitrary message sent from the Demodulator Service.
	/// </summary>
	public interface IMessage
	{
		/// <summary>
		/// Get a short human-readable text where there's nothing to lookup.
		/// </summary>
		string Description { get; }
		
		/// <summary>
		/// Gets the local time the message was received.
		/// </summary>
		DateTime TimeOfArrival { get; }
		
		/// <summary>
		/// Gets the raw message bytes.
		/// </summary>
		Bytes Bytes { get; }
	}
}
#endregion ======================================================================================= //
