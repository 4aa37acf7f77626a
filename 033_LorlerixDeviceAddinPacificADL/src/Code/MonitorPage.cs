using System.Windows;
using System.Windows.Controls;

using Lorlerix.API.CorrectionDevice;

namespace Lorlerix.DeviceAddin.PacificADL.Code
{
	/// <summary>
	/// A derivative of the standard Page class but provides an interface to the
	/// correction device and its UHF data link.
	/// </summary>
	public class MonitorPage : Page
	{
		public MonitorPage()
		{
			// Both handlers do nothing; derived pages wire their own Loaded and Unloaded handlers
			// in markup.
			this.Loaded += new RoutedEventHandler(ChannelPage_Loaded);
			this.Unloaded += new RoutedEventHandler(ChannelPage_Unloaded);
		}

		/// <summary>
		/// The channel index is accepted but not stored, so every derived page behaves the same
		/// whatever index it passes.
		/// </summary>
		public MonitorPage(int channelIndex)
			: this()
		{
		}

		// Interfaces to the correction device
		protected ICorrectionDevice padl = AddInUI.Instance.CorrectionDevice;
		/// <summary>
		/// Subclasses share the add-in's single correction device and link instances, captured when
		/// the page is constructed.
		/// </summary>
		protected IUHFDataLink padlLink = AddInUI.Instance.UHFLink;


		private void ChannelPage_Loaded(object sender, RoutedEventArgs e)
		{
			// for sub-classes
		}

		private void ChannelPage_Unloaded(object sender, RoutedEventArgs e)
		{
			// for sub-classes
		}
	}
}
