/*
 * Shows which NMEA message types the subscriber named nmeaB on the shared VeltaVel filter carries.
 * The list refreshes when precision changes or when the edit page opened from here closes. On
 * load, HDT is removed from that subscriber's list unless the receiver is a heading card. Any
 * exception during load or refresh is logged rather than thrown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using Lorlerix.Device.Generic.UI;
using Lorlerix.DeviceAddIn.RalvoZo.ConfigPages;
using Lorlerix.API;
using Lorlerix.API.NMEAFilter;
using Lorlerix.API.Logging;
namespace Lorlerix.DeviceAddin.RalvoZo
{
	public partial class ReadNMEAbSettingsPage : Page
	{
		private VeltaVel oem6;    
        private ISubscriber nmeabSub;
		
		public ReadNMEAbSettingsPage()
		{
		}
		private void Page_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				// Component setup runs inside the try, so a failure here is logged instead of
				// escaping the Loaded handler.
				this.InitializeComponent();
				this.oem6 = VeltaVel.Instance;
				this.oem6.Control.Precision.ValueChanged += new EventHandler(this.Precision_ValueChanged);
				// If no subscriber has this name, the lookup yields null and the next use of
				// nmeabSub throws, which is logged.
				this.nmeabSub = this.oem6.NmeaFilter.Subscribers.Find(x => x.name == "nmeaB");
                if (!this.oem6.IsHeadingCard)
                    this.nmeabSub.types.Remove(NMEAType.HDT);
				this.updateUI( this, EventArgs.Empty );
				this.DataContext = this.oem6;
			}
			catch(Exception exC)
			{
                AddInUI.LogEvent("Caught exception",exC.ToString(),EventType.Error);
			}
		}

		private void nmeabPorts_Changed( object sender, EventArgs e ) 
		{ 
			this.updateUI(this, EventArgs.Empty); 
		} // change to ports
		private void Precision_ValueChanged( object sender, EventArgs e ) 
		{ 
			this.updateUI(this, EventArgs.Empty); 
		} // change to precision

		public  void	updateUI( object sender, EventArgs args )
		{
			try
			{
				var sb = new System.Text.StringBuilder();
				var ix = 0;
				foreach( NMEAType nmeaType in this.nmeabSub.types)
				{
					// Writes five types per line, comma-separated: seven types give A,B,C,D,E on
					// one line and F,G on the next, while exactly five leave a trailing line
					// break.
					if( ix % 5 != 0 )
						sb.Append(',');
					
					sb.Append(nmeaType.ToString());
					++ix;
					
					if( ix % 5 == 0 )
						sb.AppendLine();
				}
				
				if( sb.Length > 0 )
					this.valbActive.Content = sb.ToString();
				else
					this.valbActive.Content = "None";
					
			}
			catch(Exception exC)
			{
                AddInUI.LogEvent("Caught exception",exC.ToString(),EventType.Error);
			}
		}

		private void EditNMEAb_Click(object sender, RoutedEventArgs e)
		{
            var editPage = new EditNMEAbMessagesPage();
            editPage.Closed += subpage_Closed;
            editPage.Show();
		}
		private void subpage_Closed( object sender, EventArgs e ) 
		{ 
			this.updateUI(this, EventArgs.Empty); 
		}

		private void Page_Unloaded(object sender, RoutedEventArgs e)
		{
			if (this.nmeabSub != null)
				this.nmeabSub.typesChanged -= this.nmeabPorts_Changed;
			if( this.oem6 != null )
				this.oem6.Control.Precision.ValueChanged -= this.Precision_ValueChanged;
		}
	}
}
