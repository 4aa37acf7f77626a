/*
 * Edits a channel's frequency and bitrate, with modeButton switching between a decimal editor and
 * a bitrate wheel. The editor shows the stored frequency multiplied by EditFrequencyScale. Values
 * are divided by the same scale before being compared with originalFrequency or written back.
 * Update sends a StdChannel copy through device.UpdateChannel and waits for ChannelChanged to
 * adopt the new channel and make the edited values the new baseline. A null channel leaves the
 * editing controls disabled.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using Lorlerix.API;
using Lorlerix.API.CorrectionDevice;
using System.ComponentModel;
using System.Globalization;

namespace Lorlerix.Device.Generic.UI
{
	public partial class ManualChannelEditPage : StaticLD6LCDWindow, INotifyPropertyChanged
	{
		IChannelCollectionConfig device;
		IChannel originalChannel = null;
		/// <summary>
		/// Set just before UpdateChannel; device_ChannelChanged ignores notifications until then.
		/// </summary>
		bool settingProperty = false;
		/// <summary>
		/// Baseline for change detection, kept in stored, unscaled units.
		/// </summary>
		decimal originalFrequency;
		int originalBitrate;
		private string pageTitle = "Set Frequency";
		/// <summary>
		/// The constructor always formats with this default of 1, because DecimalPlaces can only be
		/// set afterwards; Window_Loaded reformats with the final value.
		/// </summary>
		private int decimalPlaces = 1;

		public ManualChannelEditPage(IChannelCollectionConfig device, int channelIndex, IEnumerable<int> bitrateValues)
			: this(device, device.GetChannel(channelIndex), bitrateValues)
		{
		}

		public ManualChannelEditPage(IChannelCollectionConfig device, IChannel original, IEnumerable<int> bitrateValues)
		{
			InitializeComponent();
			this.device = device;
			this.originalChannel = original;
            this.EditFrequencyScale = 1;
			if (original != null)
			{
				ObservableCollection<TextWheelItem> items = new ObservableCollection<TextWheelItem>();
				foreach (int item in bitrateValues)
				{
					items.Add(new TextWheelItem(item.ToString(), item));
				}
				// A channel without a positive frequency preselects the entry named "1200" instead
				// of its own rate.
				if(originalChannel.Frequency > 0)
				{
					this.rateEdit.loadList(items, originalChannel.TransmissionRate.ToString());
				}
				else
				{
					this.rateEdit.loadList(items, "1200");
				}
				originalFrequency = (decimal)original.Frequency;
				originalBitrate = original.TransmissionRate;

				// Invariant culture keeps a dot as the separator. The scale is still 1 here, so
				// the unscaled value shows until Window_Loaded reformats it.
				frequencyEdit.Number = originalFrequency.ToString("F" + decimalPlaces, CultureInfo.InvariantCulture); ;
				frequencyEdit.NumberValid += new Lorlerix.Device.Generic.UI.EditDecimal.NumberValidHandler(frequencyEdit_NumberValid);

				// Runs the validity handler once to set the initial Update button state.
				frequencyEdit_NumberValid(true);
			}
			else
			{
				frequencyEdit.IsEnabled = false;
				modeButton.IsEnabled = false;
				updateButton.IsEnabled = false;
			}
			if (original != null)
			{
				CheckUpdateButtonState();
			}

			DataContext = this;
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// Loaded runs after the caller has set scale, decimal places and limits. A frequency
			// at or below MinValue, such as 0, is shown as MinValue instead.
			if (this.Frequency > this.frequencyEdit.MinValue)
			{
				this.frequencyEdit.Number = this.Frequency.ToString("F" + this.decimalPlaces, CultureInfo.InvariantCulture);
			}
			else
			{
				this.frequencyEdit.Number = this.frequencyEdit.MinValue.ToString("F" + this.decimalPlaces, CultureInfo.InvariantCulture);
			}
			
			this.device.ChannelChanged += new IndexedDataUpdateHandler(device_ChannelChanged);
		}

		private void Window_Unloaded(object sender, RoutedEventArgs e)
		{
			// A new delegate for the same method and target compares equal, so this removes the
			// handler added on load.
			this.device.ChannelChanged -= new IndexedDataUpdateHandler(device_ChannelChanged);
		}

		public decimal MaxValue
		{
			get { return frequencyEdit.MaxValue; }
			set { frequencyEdit.MaxValue = value; }
		}

		public decimal MinValue
		{
			get { return frequencyEdit.MinValue; }
			set { frequencyEdit.MinValue = value; }
		}
		
		public int DecimalPlaces
		{
			set { decimalPlaces = value; }
		}

		public bool DecimalRestriction
		{
			set { frequencyEdit.DecimalRestriction = value; }
		}
		
		public decimal EditFrequencyScale
		{
			get;
			set;
			
		}

		public string FrequencyUnits 
		{
			get { return frequencyEdit.Units; }
			set
			{
				frequencyEdit.Units = value;
				RaisePropertyChanged("FrequencyUnits");
			}
		}

		public string DisplayFrequency
		{
			get
			{
				decimal scaled = this.Frequency;
  				// Formatted with the current culture, unlike the editor text.
  				return scaled.ToString("F" + this.decimalPlaces);
			}
		}

		public decimal Frequency
		{
			get
			{
				// Example: a stored 1.5 with scale 1000 gives 1500, which the editor shows as
				// 1500.0 at one decimal place.
				return EditFrequencyScale * (decimal)this.originalChannel.Frequency;
			}
		}

		System.Windows.Visibility showBitrate = System.Windows.Visibility.Visible;
		public System.Windows.Visibility ShowBitrate
		{
			get { return showBitrate; }
			set { showBitrate = value; }
		}

		public int Bitrate
		{
			get { return originalChannel.TransmissionRate; }
		}

		public string PageTitle
		{
			get
			{
				return PageIndex + "-E: " + pageTitle;
			}
			set
			{
				this.pageTitle = value;
				RaisePropertyChanged("PageTitle");
			}
		}

		private void CheckUpdateButtonState()
		{
			// Converts the editor value back to stored units, so 1500.0 with scale 1000 becomes
			// 1.5 and matches the baseline.
			decimal editValue = this.frequencyEdit.Decimal / this.EditFrequencyScale;
				
			int txRate = (int)this.rateEdit.SelectedItem.Value;
			bool hasChanged = txRate != originalBitrate || editValue != originalFrequency;
			// Enabled only when the number is valid and either the frequency or the selected rate
			// differs from the baseline.
			updateButton.IsEnabled = (this.frequencyEdit.NumberIsValid && hasChanged);
		}

		private void modeButton_Click(object sender, RoutedEventArgs e)
		{
			// The mode label always names the editor the button will switch to.
			if (frequencyEdit.Visibility == Visibility.Visible)
			{
				this.PageTitle = "Set Bitrate";
				frequencyEdit.Visibility = System.Windows.Visibility.Collapsed;
				rateEdit.Visibility = System.Windows.Visibility.Visible;
				modeLabel.Content = "Freq.";
			}
			else
			{
				this.PageTitle = "Set Frequency";
				frequencyEdit.Visibility = System.Windows.Visibility.Visible;
				rateEdit.Visibility = System.Windows.Visibility.Collapsed;
				modeLabel.Content = "Bitrate";
			}
		}

		private void updateButton_Click(object sender, RoutedEventArgs e)
		{
			this.freqLabel.IsUpdating = true;
			this.rateLabel.IsUpdating = true;

			// modified so it does not update the channel object directly so it wont
			// be propogated up the tree structure
			var channel = new StdChannel(originalChannel);
			
			updateButton.IsEnabled = false;
			
			double v = (double)(this.frequencyEdit.Decimal / this.EditFrequencyScale);
			
			channel.Frequency = v;
			
			// Parses the selected entry's text, which the constructor built from the same integer
			// it stored as Value.
			int transmissionRate = Int32.Parse(rateEdit.SelectedItem.Name);
			
			channel.TransmissionRate = transmissionRate;
			// Set before UpdateChannel so a notification raised during that call is handled.
			this.settingProperty = true;
			device.UpdateChannel(channel);
		}

		private void device_ChannelChanged(int index)
		{
			if (this.settingProperty)
			{
				IChannel updatedChannel = device.GetChannel(index);
				// Matched by ChannelID rather than by index, so notifications for other channels
				// are ignored.
				if (updatedChannel.ChannelID == this.originalChannel.ChannelID)
				{
					this.originalChannel = updatedChannel;
					this.freqLabel.IsUpdating = false;
					this.rateLabel.IsUpdating = false;
					// The new baseline comes from the editors, not from the device's channel, so
					// the following check normally finds no change and disables Update.
					this.originalBitrate = (int)this.rateEdit.SelectedItem.Value;
					this.originalFrequency = this.frequencyEdit.Decimal / EditFrequencyScale;
					RaisePropertyChanged("Frequency");
					RaisePropertyChanged("DisplayFrequency");
					RaisePropertyChanged("Bitrate");

					CheckUpdateButtonState();
				}
			}
		}

		private void frequencyEdit_NumberValid(bool isValid)
		{
			if (!isValid)
			{
				this.updateButton.IsEnabled = false;
			}
			else
			{
				CheckUpdateButtonState();
			}
		}

		private void rateEdit_SelectionChanged(object sender, RoutedEventArgs e)
		{
			CheckUpdateButtonState();
		}

		private void closeButton_Click(object sender, RoutedEventArgs e)
		{
			Window.GetWindow(this).Close();
		}

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;

		private void RaisePropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}


		#endregion
	}
}
