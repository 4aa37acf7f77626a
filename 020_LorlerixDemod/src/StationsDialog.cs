/*
 * A Windows Forms dialog that lays out stations as a grid of up to eight per row. Setting Stations
 * copies the collection, rebuilds the text table with one column per station plus a blank column
 * before each group of eight, and repaints. OnPaint measures the table, then for each row draws a
 * label column (Name, Selected, UID, DataItems and each data key) and under it each station's
 * values in the same order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Lorlerix.API.CorrectionDevice;
using Lorlerix.API;

namespace Lorlerix.Demod
{
	using System.Windows.Forms;

	/// <summary>
	/// Description of FormStations.
	/// </summary>
	public class StationsDialog : Form
	{
		/// <summary>
		/// Creates a new StationsDialog
		/// </summary>
		public StationsDialog()
		{
			InitializeComponent();
			Font = new Font(FontFamily.GenericSansSerif, 7, FontStyle.Regular);

			stations = new List<IStation>();
			stationsDisplay = new IXMETRA.TextTable();
			buttons = new List<Button>();

		}

		/// <summary>
		/// Gets/sets the list of stations to display
		/// </summary>
		public ICollection<IStation> Stations
		{
			get { return stations; }
			set { SetStations(value); }
		}

		private void SetStations(ICollection<IStation> value)
		{
			// Ensure the stations table is reset
			stationsDisplay = new IXMETRA.TextTable();
			

			// Ensure font is correct size
			stationsDisplay.SetFontSize(7);

			if (value == null)
				return;

			// Copies the items into the dialog's own list, so later changes to the caller's
			// collection do not alter what is drawn.
			stations.Clear();
			foreach (IStation station in value)
				stations.Add(station);

			foreach(IStation station in stations)
			{
				// Positions 0, 8, 16 and so on each get an extra blank column before the station's
				// own column.
				if (stations.IndexOf(station) % NmrStationsWidth == 0)
					stationsDisplay.AddColumn("", Sizeor, IXMETRA.TextTable.Align.Centre);
				stationsDisplay.AddColumn(station.StationID.ToString(), Sizeor, IXMETRA.TextTable.Align.Centre);
			}
				
			Invalidate();
		}

		private static int NmrStationsWidth = 8;
		private static string Sizeor = "xxxxxxxxxxxxxx";

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);

			if (stations == null)
				return;

			Graphics graphics = e.Graphics;

			stationsDisplay.Calculate(graphics);

			// Constants used while drawing the response
			float originX = 20;
			float originY = 20;
			float rowHeight = 150;
			int num = 0;

			int numberOfStations = stations.Count;
			for (int i = 0; i < numberOfStations; i++)
			{
				IStation station = stations[i];
				// Starts a new row: x goes back to 20, and every row after the first moves down
				// 150 pixels.
				if (i % NmrStationsWidth == 0)
				{
					int line = 0;
					originX = 20;
					if (num > 0)
					{
						originY = originY + rowHeight;
					}
					graphics.TranslateTransform((originX-stationsDisplay[i].OffsetF), originY);
					stationsDisplay.Draw(graphics, line++, i, "Name:");
					stationsDisplay.Draw(graphics, line++, i, "Selected:");
					stationsDisplay.Draw(graphics, line++, i, "UID:");					
					stationsDisplay.Draw(graphics, line++, i, "DataItems:");
					// Labels follow the key order of this first station in the row, matching the
					// value loop below.
					foreach (string key in station.DataItems.Keys)
					{
						stationsDisplay.Draw(graphics, line++, i, string.Format("{0}:", key));
					}
					// TranslateTransform adds to the current transform, so it is reset before the
					// next row or station is drawn.
					graphics.ResetTransform();
					num++;
				}
				int temp = 0;
				// For the second row, num is 2, so the drawing is shifted left by eight times the
				// column width plus five gaps.
				graphics.TranslateTransform(-(float)(((num-1) * NmrStationsWidth) * (stationsDisplay[i].Width + stationsDisplay.Gap*5)), originY);
				// i+num skips the blank columns inserted before each group; station 8, for
				// example, uses column 10.
				stationsDisplay.Draw(graphics, temp++, i+num, string.Format("{0}", station.Name));
				stationsDisplay.Draw(graphics, temp++, i+num, string.Format("{0}", station.Selected));
				stationsDisplay.Draw(graphics, temp++, i+num, string.Format("{0}", station.UID));
				int nmrDataItem = station.DataItems.Keys.Count;
				stationsDisplay.Draw(graphics, temp++, i+num, string.Format("{0}", nmrDataItem));
				foreach (string key in station.DataItems.Keys)
				{
					stationsDisplay.Draw(graphics, temp++, i+num, string.Format("{0}", station.DataItems[key]));
				}
				graphics.ResetTransform();
			}
		}
		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			// Owned components are released only on an explicit dispose, not from a finalizer.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		IXMETRA.TextTable stationsDisplay;
		List<IStation> stations;
		List<Button> buttons;

		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Initialise the component of the station dialog box
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Text = "StationsDialog";
		}
	}
}
