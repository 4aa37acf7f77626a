/*
 * Lists the NMEA message types carried by the subscriber named nmeaC on the shared VeltaVel
 * filter. The list is rebuilt on load, on precision changes and after the edit page launched from
 * here closes. Unless the receiver is a heading card, HDT is taken out of that subscriber's list
 * during load. Exceptions in loading or refreshing are caught and logged.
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
	public partial class ReadNMEAcSettingsPage : Page
	{
		private VeltaVel oem6;    
        private ISubscriber nmeacSub;
		public ReadNMEAcSettingsPage()
		{
		}
		private void Page_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				// Because component setup sits inside the try, a failure here is logged rather
				// than escaping the Loaded handler.
				this.InitializeComponent();
				this.oem6 = VeltaVel.Instance;
				this.oem6.Control.Precision.ValueChanged += new EventHandler(this.Precision_ValueChanged);
				// When no subscriber carries this name, the result is null and the next use of
				// nmeacSub throws, which is logged.
				this.nmeacSub = this.oem6.NmeaFilter.Subscribers.Find(x => x.name == "nmeaC");
                if (!this.oem6.IsHeadingCard)
                    this.nmeacSub.types.Remove(NMEAType.HDT);
				this.updateUI( this, EventArgs.Empty );
				this.DataContext = this.oem6;
			}
			catch(Exception exC)
			{
                AddInUI.LogEvent("Caught exception",exC.ToString(),EventType.Error);
			}
		}

		private void nmeacPorts_Changed( object sender, EventArgs e ) 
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
				foreach( NMEAType nmeaType in this.nmeacSub.types)
				{
					// Groups the types five to a line with commas between them: seven types
					// produce A,B,C,D,E then F,G on a second line, and exactly five end with a
					// line break.
					if( ix % 5 != 0 )
						sb.Append(',');
					
					sb.Append(nmeaType.ToString());
					++ix;
					
					if( ix % 5 == 0 )
						sb.AppendLine();
				}
				
				if( sb.Length > 0 )
					this.valcActive.Content = sb.ToString();
				else
					this.valcActive.Content = "None";

			}
			catch(Exception exC)
			{
                AddInUI.LogEvent("Caught exception",exC.ToString(),EventType.Error);
			}
		}

		private void EditNMEAc_Click(object sender, RoutedEventArgs e)
		{
            var editPage = new EditNMEAcMessagesPage();
            editPage.Closed += subpage_Closed;
            editPage.Show();
		}
		private void subpage_Closed( object sender, EventArgs e ) 
		{ 
			this.updateUI(this, EventArgs.Empty); 
		}

		private void Page_Unloaded(object sender, RoutedEventArgs e)
		{
			if (this.nmeacSub != null)
				this.nmeacSub.typesChanged -= this.nmeacPorts_Changed;
			if( this.oem6 != null )
				this.oem6.Control.Precision.ValueChanged -= this.Precision_ValueChanged;
		}
	}
}
