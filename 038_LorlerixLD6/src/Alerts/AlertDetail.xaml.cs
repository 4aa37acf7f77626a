/*
 * Shows the alerts of one category at a time, where a category is the set of alerts sharing a Desc
 * value. It lets the user step between categories, acknowledge or clear the shown category, and
 * open hints for it. Alert list events and button handlers first call RebuildCategories to
 * recompute the distinct categories and settle currentCategory, then RefreshDisplay, which hands
 * DoRefreshOnUIThread to UI.FireASAP to rebuild the labels, hints and bindings. Subscriptions to
 * the alert list are removed on Unloaded, and the theme subscription on Closing.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using static IXMETRA.Timer;
using Lorlerix.API.Logging;
using Lorlerix.Device.Generic.UI;
using System.ComponentModel;

namespace Lorlerix.LD6.Alerts
{

	/// <summary>
	/// Interaction logic for AlertDetails.xaml
	/// </summary>
	public partial class AlertDetails : StaticLD6LCDWindow, INotifyPropertyChanged
	{

		private AlertEventList alerts = new AlertEventList();
		/// <summary>
		/// Desc value of the alerts on screen. It is null until the first RebuildCategories, and ""
		/// once no alerts remain.
		/// </summary>
		private String currentCategory;
		private List<String> categories = new List<String>();
		private List<String> hints = new List<String>();

		public AlertDetails(AlertEventList alerts)
		{
			InitializeComponent();
			Closing += AlertDetails_Closing;
			ThemeController.Instance.ThemeChanged += ThemeChanged;

			this.alerts = alerts;
			alerts.AlertAcknowledged += OnAlertsUpdated;
			alerts.AlertAdded += OnAlertsUpdated;
			alerts.AlertCleared += OnAlertsUpdated;
		}

		public String AlertSource
		{
			get
			{
				// The prefix is made from the numeric values of the two enums, followed by ".1: ".
				String title = String.Format("{0}.{1}.1: ", (int)Infrastructure.DeviceType.NAV, (int)Infrastructure.Comms.Port.AlertManagement);
				if (alerts.Count == 0)
				{
					return title + "No alerts";
				}
				// IndexOf gives -1 for an unknown category, so the shown position becomes 0; with
				// categories A, B, C and B current the text ends "(2/3)".
				int current = categories.IndexOf(currentCategory) + 1;
				return title + string.Format("{1} ({2}/{3})", alerts[0].Source, currentCategory, current, categories.Count);
			}
		}

		public int CategoryCount { get { return categories.Count; } }
		public int HintsCount { get { return hints.Count; } }

		public override void loadTheme()
		{
			ThemeController.Instance.loadTheme();
		}
		private void ThemeChanged(object sender, EventArgs args)
		{
            // Forces a redraw and rebuilds the labels, so they read their brushes again from the
            // application resources.
            this.InvalidateVisual();

            RefreshDisplay();
		}
		private void AlertDetails_Closing(object sender, CancelEventArgs e)
		{
			ThemeController.Instance.ThemeChanged -= ThemeChanged;
		}
		private List<AlertEvent> GetAlertsInCategory(string category)
		{
			// Uses an exact string match on Desc and keeps the alert list order.
			List<AlertEvent> list = new List<AlertEvent>();
			foreach (AlertEvent alert in alerts)
			{
				if (alert.Desc == category)
				{
					list.Add(alert);
				}
			}
			return list;
		}
		private void RebuildCategories()
		{
			// Remembers the category after the current one, with wraparound, so clearing the
			// current category moves on to the next. With A, B, C and B cleared, keep is C; with C
			// cleared, keep wraps to A.
			string keep = currentCategory;
			if (categories.Count > 0)
			{
				int next = (categories.IndexOf(currentCategory) + 1) % categories.Count;
				keep = categories[next];
			}
			// Categories are rebuilt in order of first appearance in the alert list.
			categories.Clear();
			foreach(AlertEvent alert in alerts)
			{
				if (!categories.Contains(alert.Desc))
				{
					categories.Add(alert.Desc);
				}
			}
			// The current category is kept unchanged while any of its alerts remain.
			if (!categories.Contains(currentCategory))
			{
				if (categories.Contains(keep))
				{
					currentCategory = keep;
				}
				else if (categories.Count > 0)
				{
					currentCategory = categories[0];
				}
				else
				{
					currentCategory = "";
				}
			}
		}
		private void RefreshDisplay()
		{
			UI.FireASAP(DoRefreshOnUIThread);
		}
		private void DoRefreshOnUIThread(object sender, EventArgs args)
		{
			// Setting DataContext to null and back to this at the end makes the bindings read
			// AlertSource, CategoryCount and HintsCount again, since PropertyChanged is not
			// raised.
			DataContext = null;
			details.Items.Clear();
			List<AlertEvent> firsts = new List<AlertEvent>();
			Dictionary<string, int> counts = new Dictionary<string, int>();
			// Collapses duplicate Param texts: firsts keeps the first alert for each text and
			// counts tallies them, so Params X, Y, X give the labels "X (x2)" and "Y".
			foreach (AlertEvent alert in GetAlertsInCategory(currentCategory))
			{
				string line = alert.Param;
				if (counts.ContainsKey(line))
				{
					counts[line]++;
				}
				else
				{
					firsts.Add(alert);
					counts[line] = 1;
				}
			}
			string key = "";
			foreach (AlertEvent alert in firsts)
			{
				string line = alert.Param;
				// The key lists each distinct Param in display order with "__" after each, for
				// example "X__Y__".
				key += line + "__";
				int count = counts[line];
				if (count > 1)
				{
					line += " (x" + count + ")";
				}
				LD6LCDLabel label = new LD6LCDLabel(line);
				// The colour follows the acknowledgement state of the first alert with that text
				// only.
				label.Foreground = AlertForeground(alert);
				details.Items.Add(label);
			}
			// If the category shows nothing, the previous hints list is kept.
			if (key != "")
			{
				hints = AlertHints.FindHints(alerts[0].Source + "__" + currentCategory + "__" + key);
			}
			DataContext = this;
		}
		private Brush AlertForeground(AlertEvent alert)
		{
			if (alerts.IsAcknowledged(alert))
			{
				return (SolidColorBrush)Application.Current.Resources["AcknowledgedBrush"];
			}
			return (SolidColorBrush)Application.Current.Resources["ErrorLevelBrush"];
		}
		private void StaticLD6LCDWindow_Loaded(object sender, RoutedEventArgs e)
		{
			// Runs the first category selection: categories is still empty, so the first category
			// in the list is picked, or "" if there is none.
			RebuildCategories();
			RefreshDisplay();
		}
		private void StaticLD6LCDWindow_Unloaded(object sender, RoutedEventArgs e)
		{
			alerts.AlertAcknowledged -= OnAlertsUpdated;
			alerts.AlertAdded -= OnAlertsUpdated;
			alerts.AlertCleared -= OnAlertsUpdated;
		}
		private void OnAlertsUpdated(object sender, EventArgs e)
		{
			RebuildCategories();
			RefreshDisplay();
		}
		private void acknowledge_Click(object sender, RoutedEventArgs e)
		{
			alerts.AcknowledgeDescriptionMatches(currentCategory);
			RebuildCategories();
			RefreshDisplay();
		}
		private void clear_Click(object sender, RoutedEventArgs e)
		{
			// The window closes once clearing leaves no category to show.
			alerts.ClearDescriptionMatches(currentCategory);
			RebuildCategories();
			if (categories.Count > 0)
			{
				RefreshDisplay();
			}
			else
			{
				Close();
			}
		}
		private void close_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}
		private void next_Click(object sender, RoutedEventArgs e)
		{
			if (categories.Count > 0)
			{
				int next = (categories.IndexOf(currentCategory) + 1) % categories.Count;
				currentCategory = categories[next];
			}
			RefreshDisplay();
		}

		private void prev_Click(object sender, RoutedEventArgs e)
		{
			if (categories.Count > 0)
			{
				// Adding Count keeps the value non-negative before the modulo; with 3 categories,
				// index 0 steps back to (3 + 0 - 1) % 3 = 2.
				int next = (categories.Count + categories.IndexOf(currentCategory) - 1) % categories.Count;
				currentCategory = categories[next];
			}
			RefreshDisplay();
		}

		private void hints_Click(object sender, RoutedEventArgs e)
		{
			// Shows the hints of the last refresh in a modal window.
			AlertHintsViewer window = new AlertHintsViewer(hints);
			window.ShowDialog();
		}

		/// <summary>
		/// Event raised when the property is changed.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raises the PropertyChanged event.
		/// </summary>
		/// <param name="propertyName">The name of the property which changed.</param>
		private void RaisePropertyChanged(string propertyName)
		{
			// Copying the delegate first means a handler removed between the check and the call
			// cannot cause a null invocation.
			var theEvent = this.PropertyChanged;
			if (theEvent != null)
			{
				theEvent(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
