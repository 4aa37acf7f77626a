namespace Lorlerix.Device.PacificADL
{
	/// <summary>
    /// Pacific Crest Sub command byte codes.
	/// </summary>
	public class SubCommandCodes
	{
		/// <summary>
		/// add channel
		/// </summary>
		public const byte ADDCHANNEL = 0x00;
		/// <summary>
		/// delete channel
		/// </summary>
		public const byte DELETECHANNEL = 0x01;
		/// <summary>
		/// get product serial
		/// </summary>
		public const byte GETPRODUCTSERIAL = 0x12;
	}
}
