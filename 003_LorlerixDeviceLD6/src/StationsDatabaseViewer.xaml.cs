/*
 * Lists stations of one type at a time on the LCD window and cycles through the database's station
 * types, with HF left out of the cycle. Next and previous change currentType, then Update swaps
 * the change handler onto the new type's collection. Update also raises CurrentType for binding
 * and rebuilds the viewer columns through FullRefresh. Changes to station IDs redraw only the
 * nearby list.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Lorlerix.API;
using Lorlerix.API.CorrectionDevice;
using Lorlerix.Device.Generic.UI;
using System.ComponentModel;

namespace Lorlerix.Device.LD6
{
	/// <summary>
	/// Interaction logic for StationsDatabaseViewer.xaml
	/// </summary>
	public partial class StationsDatabaseViewer : StaticLD6LCDWindow, INotifyPropertyChanged
	{
		private String currentType = "";
		private IStationInfo stations;
		/// <summary>
		/// Shared station database taken from the add-in UI singleton.
		/// </summary>
		private StdStationDatabase db = AddInUI.Instance.DB;
		private List<String> stationTypes;

		public StationsDatabaseViewer()
		{
			InitializeComponent();
			this.stations = this.db.GetStationInfo("RTCM");
			this.DataContext = this;
			this.currentType = "RTCM";
			this.stationTypes = new List<string>(this.db.StationTypes);
			this.stationTypes.Remove("HF");
		}

		public String CurrentType
		{
			get { return this.currentType; }
		}

		private void StaticLD6LCDWindow_Loaded(Object sender, RoutedEventArgs e)
		{
			// Prefixes the XAML title with the window's page index.
			this.title.Content = this.PageIndex + ": " + this.title.Content;
			// Update moves the change handler to the new collection when it swaps
			// this.stations.
			this.stations.AllStationIDsChanged += new DataUpdateHandler(AllStationIDsChanged);
			this.viewer.Loaded += new RoutedEventHandler(viewer_Loaded);
		}

		private void StaticLD6LCDWindow_Unloaded(Object sender, RoutedEventArgs e)
		{
			this.stations.AllStationIDsChanged -= new DataUpdateHandler(AllStationIDsChanged);
			this.viewer.Loaded -= new RoutedEventHandler(viewer_Loaded);
		}

		private void viewer_Loaded(Object sender, RoutedEventArgs e)
		{
			this.Update();
		}
		
		private void FullRefresh()
		{
			// RTCM shows ID, name, latitude, longitude and distance; other types add a frequency
			// column, and HF a second one.
			var parameterNames = new List<String>();
			parameterNames.Add("stationid");
			parameterNames.Add("stationname");
			if (this.currentType != "RTCM")
			{
				parameterNames.Add("frequency");
				if (this.currentType == "HF")
				{
					parameterNames.Add("frequency2");
				}
			}
			parameterNames.Add("latitude");
			parameterNames.Add("longitude");
			parameterNames.Add("distance");

			var units = new Dictionary<String, String>();
			units["distance"] = "km";

			// Reset on every refresh so only UHF keeps the 0.001 scale alongside its MHz unit.
			this.viewer.FrequencyScale = 1.0;
			if (this.currentType == "RTCM")
			{
				units["frequency"] = "Hz";
				units["frequency2"] = "Hz";
			}
			else if (this.currentType == "UHF")
			{
				units["frequency"] = "MHz";
				units["frequency2"] = "MHz";
				this.viewer.FrequencyScale = 0.001;
			}
			else
			{
				units["frequency"] = "kHz";
				units["frequency2"] = "kHz";
			}

			var titles = new Dictionary<String, String>();
			titles["stationid"] = "ID";
			titles["stationname"] = "Name";
			titles["frequency"] = "Freq";
			titles["frequency2"] = "Freq2";
			titles["bitrate"] = "Rate";
			titles["latitude"] = "Lat";
			titles["longitude"] = "Long.";
			titles["distance"] = "Dist";

			// Each entry maps a column to a number pattern; "0.000" keeps three decimals.
			var widths = new Dictionary<String, String>();
			widths["latitude"] = "0.000";
			widths["longitude"] = "0.000";
			widths["distance"] = "0.00";

			if (this.currentType == "UHF")
			{
				widths["frequency"] = "0.000";
			}

			this.viewer.LoadConfiguration(this.stations, parameterNames, titles, units, widths);
			this.viewer.DisplayStations(stations.NearbyStationIDs, "");
		}

		private void AllStationIDsChanged()
		{
			this.viewer.DisplayStations(stations.NearbyStationIDs, "");
		}

		/// <summary>
		/// With three types and the current one at index 0, next is 1 and previous is (3 + 0 - 1) %
		/// 3 = 2.
		/// </summary>
		private void Update()
		{
			var currentIndex = this.stationTypes.IndexOf(this.currentType);
			var nextIndex = (currentIndex + 1) % this.stationTypes.Count;
			var prevIndex = (this.stationTypes.Count + currentIndex - 1) % this.stationTypes.Count;

			this.nextLabel.Content = this.stationTypes[nextIndex];
			this.prevLabel.Content = this.stationTypes[prevIndex];

			// The handler leaves the old collection before the swap so it listens to only one
			// collection at a time.
			this.stations.AllStationIDsChanged -= new DataUpdateHandler(AllStationIDsChanged);
			this.stations = this.db.GetCollection(this.currentType);
			this.stations.AllStationIDsChanged += new DataUpdateHandler(AllStationIDsChanged);
			this.RaisePropertyChanged("CurrentType");
			this.FullRefresh();
		}

		private void next_Click(Object sender, RoutedEventArgs e)
		{
			// Adding one and taking the remainder wraps from the last type back to the first.
			var nextIndex = (this.stationTypes.IndexOf(this.currentType) + 1) % this.stationTypes.Count;
			this.currentType = this.stationTypes[nextIndex];
			this.Update();
		}

		private void previous_Click(Object sender, RoutedEventArgs e)
		{
			var nextIndex = (this.stationTypes.Count + this.stationTypes.IndexOf(this.currentType) - 1) % this.stationTypes.Count;
			this.currentType = this.stationTypes[nextIndex];
			this.Update();
		}

		/// <summary>
		/// The empty delegate lets RaisePropertyChanged invoke the event without a null check.
		/// </summary>
		public new event PropertyChangedEventHandler PropertyChanged = delegate { };

		private void RaisePropertyChanged(String propertyName)
		{
			this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		private void close_Click(Object sender, RoutedEventArgs e)
		{
			this.Close();
		}
	}
}
