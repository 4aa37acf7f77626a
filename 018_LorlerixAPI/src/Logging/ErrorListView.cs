/*
 * Hosts an ErrorListArtist in a view and tracks whether the log is hidden, visible or full. New
 * events from the artist arrive in OnNewEvent, which marks the table stale and can reveal a hidden
 * view on an alarm. Cycle later rebuilds the table through the artist. Mode changes and font-ratio
 * changes both ask for a redraw.
 */
using System;

using System.Drawing;
using System.Windows.Forms;

using IXMETRA.AppDefn;

namespace Lorlerix.API.Logging
{
	/// <summary>
	/// place to put the error list artist so it can be added for other applications
	/// </summary>
	public class ErrorListView : LorlerixView
	{
		private ErrorListArtist errorListArtist;
		public enum ViewMode
		{
			Hidden = 0,
			Visible = 1,
			Full = 2,
		}
		private ViewMode viewMode;


		/// <param name="threadID"></param>
		public ErrorListView(int threadID)
			: base(threadID, "Error Log")
		{
			// The artist gets this view as its parent, so it can add its list control here and
			// pass each new event back to OnNewEvent.
			errorListArtist = new ErrorListArtist(this);
			errorListArtist.BaseFont = Font;
			Artist = errorListArtist;
			viewMode = ViewMode.Visible;
			updateTable = false;
		}

		public ErrorListArtist Artist
		{
			get
			{
				return errorListArtist;
			}
			set
			{
				errorListArtist = value;
			}
		}
		public override double FontRatio
		{
			set
			{
				// The value is compared with the artist's ratio, so setting the same value again
				// causes no redraw.
				if (errorListArtist.FontRatio == value)
				{
					return;
				}
				base.FontRatio = value;
				errorListArtist.FontRatio = value;
				SetRedraw();
			}
		}
		public override void Cycle()
		{
			if (updateTable)
			{
				// Each new event restarts the 100 ms wait, so a burst of events at 40 ms spacing
				// leads to a single UpdateTable after the last one.
				if ((IXMETRA.Timer.AgeMS - updateTableAge) > 100)
				{
					errorListArtist.UpdateTable();
					updateTable = false;
				}
			}
		}

		/// <param name="g"></param>
		/// <param name="available"></param>
		/// <returns></returns>
		public override Size Calculate(Graphics g, Size available)
		{
			errorListArtist.Calculate(g, available);
			return available;
		}

		public void SetVisible()
		{
			Mode = ViewMode.Visible;
		}
		public void SetFull()
		{
			Mode = ViewMode.Full;
		}
		public void SetHidden()
		{
			Mode = ViewMode.Hidden;
		}
		public bool IsVisible
		{
			get { return viewMode == ViewMode.Visible; }
		}
		public bool IsFull
		{
			get { return viewMode == ViewMode.Full; }
		}
		public bool IsHidden
		{
			get { return viewMode == ViewMode.Hidden; }
		}
		public ViewMode Mode
		{
			get
			{
				return viewMode;
			}
			set
			{
				viewMode = value;
				SetRedraw();
			}
		}
		/// <returns></returns>
		public string GetLogViewModeText()
		{
			switch (viewMode)
			{
				case ViewMode.Hidden:
					return "Show";
				case ViewMode.Visible:
					return "Hide";
				default:
					return "Hide";
			}
		}
		/// <param name="sender"></param>
		/// <param name="args"></param>
		public void OnLogView(object sender, EventArgs args)
		{
			// Toggles only between Hidden and Visible; a Full view is left as it is.
			switch (viewMode)
			{
				case ViewMode.Hidden:
					viewMode = ViewMode.Visible;
					SetRedraw();
					break;
				case ViewMode.Visible:
					viewMode = ViewMode.Hidden;
					SetRedraw();
					break;
			}
		}
		/// <param name="report"></param>
		public void OnNewEvent(IEventReport report)
		{
			updateTableAge = IXMETRA.Timer.AgeMS;
			updateTable = true;
			if (viewMode == ViewMode.Hidden)
			{
				// Only an alarm reveals a hidden log; other event types just mark the table for a
				// refresh.
				switch (report.Type)
				{
					case EventType.Alarm:
						viewMode = ViewMode.Visible;
						SetRedraw();
						break;
				}
			}
		}
		public IEventLog EventLogger
		{
			get { return errorListArtist.EventLogger; }
			set { errorListArtist.EventLogger = value; }
		}

		private double updateTableAge = 0;
		private bool updateTable;
	}
}
