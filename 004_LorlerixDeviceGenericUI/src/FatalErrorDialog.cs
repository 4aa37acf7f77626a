namespace Lorlerix.Device.Generic.UI
{
	/// <summary>
	/// A DialogPage for an error the unit cannot carry on from; callers set the buttons and show it
	/// with ShowDialog.
	/// </summary>
	public class FatalErrorDialog : DialogPage
	{
		public FatalErrorDialog(string titleString, string msg, bool showButtons)
			: base(titleString, msg, showButtons)
		{
			ShowingError = true;
		}
	}
}
