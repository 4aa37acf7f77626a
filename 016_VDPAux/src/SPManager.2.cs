using IXMETRA;
using IXMETRA.IO;

namespace VDPAux
{
	/// <summary>
	/// Manages the processing and output of the incoming Super Position telegrams
	/// </summary>
	public class SPManager
	{
		/// <summary>
		/// Callback signature for produced position telegrams
		/// </summary>
		/// <param name="telegram">position telegram</param>
		public delegate void PositionTelegram(Telegram telegram);

		/// <summary>
		/// Position telegram processing interface
		/// </summary>
		public event PositionTelegram OnPositionTelegram;

		/// <summary>
		/// Default constructor
		/// </summary>
		public SPManager()
		{
		}

		/// <summary>
		/// Updates the telegram based on an incoming super position data and triggers the OnPositionTelegram callback.
		/// </summary>
		/// <param name="position">input super position data</param>
		public void Update(SuperPosition position)
		{
			// A new position telegram is built from every decoded solution; with no subscriber it
			// is discarded.
			VDPRec rec = new VDPRec(position);
			// Handlers run synchronously on the caller's thread, so a slow handler delays packet
			// parsing.
			if ( OnPositionTelegram!=null ) OnPositionTelegram((Telegram)rec);
		}
	}
}
