/*
 * Lets the user pick the UHF data link's retrieval protocol from a selector. On load it subscribes
 * to protocol changes and builds the selector from the link's supported protocols, each labelled
 * through Utils.MakeLabel and described through PCADLLookup, with the current protocol
 * preselected. A selection by the user writes the protocol to the link configuration. A
 * ProtocolChanged event from the link passes the new label back to the selector. Unloading removes
 * only the link subscription.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using DA = Lorlerix.API;

using Lorlerix.API.CorrectionDevice;
using Lorlerix.Device.PacificADL;

namespace Lorlerix.DeviceAddin.PacificADL.StatusPages
{
    /// <summary>
    /// Select retrieval protocol
    /// </summary>
    public partial class ConfigProtocol : Code.MonitorPage
    {
        /// <summary>
        /// The base constructor does nothing with the -1 it is given.
        /// </summary>
        public ConfigProtocol() : base (-1)
        {
            InitializeComponent();
        }

		// Initialisation
		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			padlLink.ProtocolChanged += new DA.DataUpdateHandler(padl_ProtocolChanged);
			protocolSelector.SelectionChanged += new Device.Generic.UI.GenericSelector.SelectionChangedHandler(protocolSelector_SelectionChanged);
			Initialise();
		}

		private void UserControl_Unloaded(object sender, RoutedEventArgs e)
		{
			padlLink.ProtocolChanged -= new DA.DataUpdateHandler(padl_ProtocolChanged);
		}

		private void Initialise()
		{
			ObservableCollection<Lorlerix.Utils.KVPair<string, object>> kvSource = new ObservableCollection<Lorlerix.Utils.KVPair<string,object>>();
			Lorlerix.Utils.KVPair<string, object> selectedKvp = null;
			// The descriptions are keyed by the raw protocol string, which matches the value
			// stored in each item.
			Dictionary<object, string> kvDisplay = new Dictionary<object,string>();
			string selectedProtocol = padlLink.Protocol;
			foreach (string availableProtocol in padlLink.SupportedProtocols)
			{
				// Create the 'item' View model
				Lorlerix.Utils.KVPair<string, object> kvp =
					new Lorlerix.Utils.KVPair<string, object>(Utils.MakeLabel(availableProtocol), availableProtocol);
				kvSource.Add(kvp);

				// Create the 'selected item' View model - for use by the carousel
				kvDisplay.Add(availableProtocol, PCADLLookup.Lookup(availableProtocol));

				// If the current protocol is not among the supported ones, selectedKvp stays null
				// and is passed on as null.
				if (availableProtocol == selectedProtocol)
				{
					selectedKvp = kvp;
				}
			}
			protocolSelector.Initialise(kvSource, kvDisplay, selectedKvp);
		}

		private void padl_ProtocolChanged()
		{
			// pcadlConfig is the same UHFLink instance as padlLink, read through its configuration
			// interface.
			protocolSelector.UpdateReceived(Utils.MakeLabel(pcadlConfig.Protocol));
		}

		void protocolSelector_SelectionChanged(object sender, Lorlerix.Utils.KVPair<string, object> selection)
		{
			if (selection != null)
			{
				// The item value is the raw protocol string, not its display label.
				pcadlConfig.Protocol = (string)selection.Value;
			}
		}

		// Interfaces to the correction device
		IUHFDataLinkConfig pcadlConfig = AddInUI.Instance.UHFLink;
    }
}
