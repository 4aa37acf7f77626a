#region ============================================================================================ //


namespace DemodulatorDevice
{
	/// <summary>
	/// Defines the method that handles demodulator Demodulator Controller messages.
	/// </summary>
	public delegate void MessageHandler(IMessage message);

}
#endregion ======================================================================================= //
