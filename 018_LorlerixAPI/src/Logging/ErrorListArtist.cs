using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using IXMETRA.AppDefn;

namespace Lorlerix.API.Logging
{
	/// <summary>
	/// List of Errors/Warnings etc
	/// </summary>
	public class ErrorListArtist : SimpleArtist
	{
		#region Icons
		/// <summary>
		/// graphic for report
		/// </summary>
		static public Icon DefaultIcon;
		/// <summary>
		/// graphic for report
		/// </summary>
		static public Icon ErrorIcon;
		/// <summary>
		/// graphic for report
		/// </summary>
		static public Icon WarningIcon;
		/// <summary>
		/// graphic for report
		/// </summary>
		static public Icon InformationIcon;
		#endregion
		
		/// <summary>
		/// Index order matters: 0 default, 1 information, 2 warning, 3 error, matching the Add
		/// calls in the static constructor.
		/// </summary>
		static public ImageList SmallList;
		static public ImageList LargeList;

		/// <summary>
		/// enum
		/// </summary>
		public enum DrawingMode
		{
			Standard,
			Simple,
		}

		/// <summary>
		/// setup icons
		/// </summary>
		static ErrorListArtist()
		{
			// Falls back to the system asterisk when the resource icon cannot be read, so index 0
			// is never missing.
			DefaultIcon = IXMETRA.ResxReader.ReadLocalIcon("regular", "Target");
			if (DefaultIcon == null)
			{
				DefaultIcon = SystemIcons.Asterisk;
			}
			WarningIcon = SystemIcons.Exclamation;
			ErrorIcon = SystemIcons.Error;
			InformationIcon = SystemIcons.Information;

			SmallList = new ImageList();
			LargeList = new ImageList();
			// Only the large list gets 32x32; the small list keeps the ImageList default size.
			LargeList.ImageSize = new System.Drawing.Size(32, 32);
			SmallList.Images.Add(DefaultIcon);
			SmallList.Images.Add(InformationIcon);
			SmallList.Images.Add(WarningIcon);
			SmallList.Images.Add(ErrorIcon);
			LargeList.Images.Add(DefaultIcon);
			LargeList.Images.Add(InformationIcon);
			LargeList.Images.Add(WarningIcon);
			LargeList.Images.Add(ErrorIcon);
		}

		//===========================
		#region Data
		/// <summary>
		/// the bit-wise colection of errors, statuses to display
		/// plus other info OSC, application etc
		/// </summary>
		[Flags]
		public enum Mode
		{
			Warning = 0x0001,
			Alarm = 0x0002,
			Good = 0x0004,
			ConfigChange = 0x0008,
			Update = 0x0010,
			Information = 0x0020,
			Exception = 0x0040,
			/// <summary>
			/// Covers the low eight bits, one more than the seven kinds defined, so it also matches
			/// any kind added at 0x0080.
			/// </summary>
			All = 0x00FF,
		}
		ErrorListArtist.Mode ToDisplay { get; set; }
		/// <summary>
		/// merge in a Display mode - used to turn options on
		/// </summary>
		/// <param name="disp"></param>
		public void EnableDisplay(ErrorListArtist.Mode disp)
		{
			ToDisplay |= disp;
		}
		/// <summary>
		/// remove a Display mode - used to turn options off
		/// </summary>
		/// <param name="disp"></param>
		public void DisableDisplay(ErrorListArtist.Mode disp)
		{
			// Clearing a flag that is not set leaves ToDisplay unchanged.
			ToDisplay &= ~disp;
		}
		private bool ShowWarning() { return (ToDisplay & ErrorListArtist.Mode.Warning) == ErrorListArtist.Mode.Warning; }
		private bool ShowAlarm() { return (ToDisplay & ErrorListArtist.Mode.Alarm) == ErrorListArtist.Mode.Alarm; }
		private bool ShowGood() { return (ToDisplay & ErrorListArtist.Mode.Good) == ErrorListArtist.Mode.Good; }
		private bool ShowConfigChange() { return (ToDisplay & ErrorListArtist.Mode.ConfigChange) == ErrorListArtist.Mode.ConfigChange; }
		private bool ShowUpdate() { return (ToDisplay & ErrorListArtist.Mode.Update) == ErrorListArtist.Mode.Update; }
		private bool ShowInformation() { return (ToDisplay & ErrorListArtist.Mode.Information) == ErrorListArtist.Mode.Information; }
		private bool ShowException() { return (ToDisplay & ErrorListArtist.Mode.Exception) == ErrorListArtist.Mode.Exception; }

		/// <summary>
		/// do we want to see all the events in the event log
		/// or should we cull the info a bit?
		/// </summary>
		public bool ShowAllEvents { get; set; }

		/// <summary>
		/// the mode we want to draw at:
		///		i.e simple - one line for testing or full en user service
		/// </summary>
		public DrawingMode TheDrawingMode { get; set; }

		/// <summary>
		/// ratio of font to height = font = calc'd height*1/fontRatio
		/// </summary>
		private double fontRatio = 1;
		/// <summary>
		/// ratio of font to height = font = calc'd height*1/fontRatio
		/// </summary>
		public double FontRatio
		{
			get { return fontRatio; }
			set
			{
				if (fontRatio != value)
				{
					fontRatio = value;
					NeedsCalculation = true;
				}
			}
		}

		#region List Classes
		private ListView listView;
		private bool listViewInit;
		private int height = 0;
		private int width = 0;
		private ErrorListView parent;
		private int drawStartX;
		private int textWidth;
		#endregion
		#region Event log;
		/// <summary>
		/// Event Logger
		/// </summary>
		private IEventLog eventLogger;
		string lastEvent = "";
		#endregion
		#endregion

		/// <summary>
		/// default c'tor
		/// construct a simple ErrorListArtist, that is just draws a 
		/// scrolling error view
		/// </summary>
		public ErrorListArtist()
		{
			parent = null;
			TheDrawingMode = DrawingMode.Simple;
			Init();
			listViewInit = false;
		}
		/// <summary>
		/// parametric c'tor
		/// </summary>
		/// <param name="_parent"></param>
		public ErrorListArtist(ErrorListView _parent)
		{
			parent = _parent;
			TheDrawingMode = DrawingMode.Standard;
			Init();
			listView = new ListView();
			listViewInit = false;
		}
		private void Init()
		{
			Thumbnail = false;
			ShowAllEvents = true;
			fontRatio = 1;
			height = 0;
			width = 0;
			// Warnings and alarms are on by default; the other kinds stay off until enabled.
			EnableDisplay(Mode.Warning | Mode.Alarm);
			IXMETRA.DayNightColour.Application.ColoursChanged += new EventHandler(OnColourModeChange);
			// Runs every 100 ms until the parent view is disposed; an artist without a parent
			// keeps it for its whole lifetime.
			IXMETRA.Timer.Current.AddRepeat(100, new EventHandler(Cycle));
			if (parent != null)
			{
				parent.Disposed += new EventHandler(OnParentDisposed);
			}
		}
		/// <summary>
		/// Releases the colour event and the timer, which would otherwise keep this artist and its
		/// closed view alive and cycling.
		/// </summary>
		private void OnParentDisposed(object sender, EventArgs args)
		{
			IXMETRA.DayNightColour.Application.ColoursChanged -= new EventHandler(OnColourModeChange);
			IXMETRA.Timer.Current.Remove(new EventHandler(Cycle));
		}
		#region Simple Artist stuff - scrolling line
		/// <param name="sender"></param>
		/// <param name="args"></param>
		public void Cycle(object sender, EventArgs args)
		{
			if (this.TheDrawingMode != DrawingMode.Simple)
			{
				return;
			}
			// The 20 is the gap between the end of one copy of the text and the start of the next.
			int totalWidth = textWidth + 20;
			if (totalWidth == 0)
			{
				return;
			}
			// Scrolls at 0.03 px per ms, so 30 px per second; after 10 s, moved = 300, and with
			// textWidth 480 the start is -(300 % 500) = -300.
			int moved = IXMETRA.Number.ClosestInt(IXMETRA.Timer.AgeMS * 0.03);
			drawStartX = -(moved % totalWidth);
		}
		#endregion
		/// <summary>
		/// implementation
		/// </summary>
		/// <param name="g"></param>
		/// <param name="available"></param>
		/// <returns></returns>
        public override Size SimpleCalculate(Graphics g, Size available)
		{
			ViewSize = available;
			height = available.Height;
			width = available.Width;
			// Font size is 70% of the height divided by fontRatio; a height of 40 with ratio 1
			// gives a 28 px font.
			if(TheFont==null || TheFont.Size!=(int)(0.7*height/fontRatio))
			{
				int size=(int)(0.7*height/fontRatio);
				// A very small height would round the size to zero, which Font rejects, so it is
				// clamped to 1.
				if(size<1)
				{
					size=1;
				}
				TheFont = new Font(BaseFont.Name,size,BaseFont.Style,GraphicsUnit.Pixel);
				NeedsCalculation = false;
            }
			// The table is built on the first layout pass, once width and height are known,
			// because the column widths depend on them.
			if (!listViewInit)
			{
				InitTable();
			}
			listView.SuspendLayout();
			listView.Location = new System.Drawing.Point(0, 0);
			listView.Size = new Size(width - 1, height-1);
			NeedsCalculation = false;
			listView.ResumeLayout();
			return available;
		}
		/// <summary>
		/// draw function
		/// </summary>
		public override void Draw(Graphics g)
		{
			if (TheDrawingMode == DrawingMode.Standard)
			{
				base.Draw(g);
			}
			else if (TheDrawingMode == DrawingMode.Simple)
			{
				DrawSimple(g);
			}
			else
			{
				LorlerixView.DrawCenteredText(g, "Unknown Mode", TheFont, LorlerixColours.TheColours.Foreground.Brush, ViewSize.Width, (int)(0.4 * ViewSize.Height));
			}
		}
		private void DrawSimple(Graphics g)
		{
			#region just a line of scrolling info only
			if (eventLogger != null)
			{
				IXMETRA.IColour fore = LorlerixColours.TheColours.Foreground;
				// textWidth is measured while drawing, so Cycle uses the width of the text from
				// the previous paint.
				textWidth = (int)g.MeasureString(lastEvent, TheFont).Width;
				if (Thumbnail)
				{
					g.DrawString(lastEvent, TheFont, fore.Brush,
						new System.Drawing.RectangleF(2, 2, width, TheFont.Height));
				}
				else
				{
					if (textWidth > width)
					{
						//the string is wider than the view, we'll need to scroll
						g.DrawString(lastEvent, TheFont, fore.Brush, new System.Drawing.PointF(drawStartX, 5));
						//draw the 2nd part of the string after the first
						int extra;
						// The second copy goes after the first while it slides left, giving a
						// seamless wrap-around loop.
						if (drawStartX < 0)
						{
							extra = textWidth + 20;
						}
						else
						{
							extra = -textWidth - 20;
						}
						g.DrawString(lastEvent, TheFont, fore.Brush, new System.Drawing.PointF(drawStartX + extra, 5));
					}
					else
					{
						//the string is narrower than the view, just display it
						g.DrawString(lastEvent, TheFont, fore.Brush, new System.Drawing.PointF(5, 5));
					}
				}
			}
			#endregion //just a line of scrolling info only
		}
		/// <summary>
		/// update the table, we are in Standard mode.
		/// </summary>
		public void UpdateTable()
		{
			// eventLogger is not null-checked, so a logger must be set before Standard mode
			// refreshes the table.
			if ((listView == null) || (TheDrawingMode != DrawingMode.Standard))
			{
				return;
			}
			listView.SuspendLayout();
			listView.Items.Clear();
			int count = eventLogger.Count;
			for (int i = 0; i < count; i++)
			{
				IEventReport report = eventLogger[i];
				// App names are lower-cased before lookup, so BlockedApps must hold lower-case
				// entries.
				if (!AlertManager.BlockedApps.Contains(report.App.ToLower()))
				{
					bool show = true;
					if (!ShowAllEvents)
					{
						show = ShowEventType(report.Type);
					}
					if (show)
					{
						//all the logs apart from mine
						EventRecord er = report as EventRecord;
						// Reports that are not already EventRecords get wrapped, with Source, Desc
						// and Param merged into one description.
						if (er == null)
						{
							string desc = GetFullDesc(report);
							er = new EventRecord(report.When, desc, report.Type);
						}
						ListViewItem lvi = er.Item;
						listView.Items.Add(lvi);
					}
				}
			}
			listView.ResumeLayout();
		}

		private bool ShowEventType(EventType eventType)
		{
			switch (eventType)
			{
				case EventType.Alarm:
					if (ShowAlarm())
					{
						return true;
					}
					break;
				case EventType.ConfigChange:
					if (ShowConfigChange())
					{
						return true;
					}
					break;
				case EventType.Exception:
					if (ShowException())
					{
						return true;
					}
					break;
				case EventType.Good:
					if (ShowGood())
					{
						return true;
					}
					break;
				case EventType.Information:
					if (ShowInformation())
					{
						return true;
					}
					break;
				case EventType.Update:
					if (ShowUpdate())
					{
						return true;
					}
					break;
				case EventType.Warning:
					if (ShowWarning())
					{
						return true;
					}
					break;
				default:
					return false;
			}
			return false;
		}

		private string GetFullDesc(IEventReport report)
		{
			string desc = "";
			// Builds "Source: Desc Param", dropping the prefix or suffix when it is null or empty.
			if (!string.IsNullOrEmpty(report.Source))
			{
				desc = report.Source + ": ";
			}
			desc += report.Desc;
			if (!string.IsNullOrEmpty(report.Param))
			{
				desc += " " + report.Param;
			}
			return desc;
		}

		private bool IsSNRReport(IEventReport report)
		{
			if (report.Desc.Length < 3)
			{
				return false;
			}
			string s = report.Desc.Substring(0, 3);
			if (string.Compare(s, "SNR", true) != 0)
			{
				return false;
			}
			return true;
		}

		/// <param name="sender"></param>
		/// <param name="args"></param>
		public void OnColourModeChange(object sender, EventArgs args)
		{
			if ((listView != null) && (TheDrawingMode == DrawingMode.Standard))
			{
				listView.SuspendLayout();
				listView.BackColor = LorlerixColours.TheColours.Background.TheColour;
				listView.ForeColor = LorlerixColours.TheColours.Foreground.TheColour;
				listView.ResumeLayout();
			}
		}
		private void InitTable()
		{
			if (listView == null)
			{
				listView = new ListView();
			}
			listViewInit = true;

			if (parent != null)
			{
				parent.Controls.Add(listView);
			}
			listView.SuspendLayout();
			// One percent of the width; time gets 17.28%, mode 35.5%, and description gets the
			// rest less 21 px. At 1000 px that is 173, 355 and 451.
			double pixel = 0.01 * width;
			listView.Location = new System.Drawing.Point(0, 0);
			listView.Size = new Size(width, height);
			listView.View = View.Details;
			// Both the small and large images use the 32x32 list, so Details rows show large
			// icons.
			listView.SmallImageList = LargeList;
			listView.LargeImageList = LargeList;
			int levelWidth = IXMETRA.Number.ClosestInt(pixel * 35.5);
			int timeWidth = IXMETRA.Number.ClosestInt(pixel * 17.28);
			int descWidth = width - levelWidth - timeWidth - 21;
			listView.Columns.Add("Time", timeWidth, HorizontalAlignment.Left);
			listView.Columns.Add("Description", descWidth, HorizontalAlignment.Left);
			listView.Columns.Add("Mode", levelWidth, HorizontalAlignment.Left);
			listView.ResumeLayout();
			// Applies the current day or night colours to the newly built table.
			OnColourModeChange(this, EventArgs.Empty);
		}
		public void OnNewEvent()
		{
			// The parent is notified before the line filter runs, so it sees every event,
			// including kinds hidden from the line.
			if (parent != null)
			{
				if (eventLogger != null)
				{
					if (eventLogger.Count > 0)
					{
						parent.OnNewEvent(eventLogger[0]);
					}
				}
			}
			#region just a line of scrolling info only
			// There is no null check here, so this assumes a logger is set whenever a NewEvent
			// fires.
			int count = eventLogger.Count;
			if (count < 1)
			{
				return;
			}
			IEventReport report = eventLogger[0];
			// Only the newest entry (index 0) is shown; if its kind is filtered out, the previous
			// line stays.
			switch (report.Type)
			{
				case EventType.Alarm:
					if (ShowAlarm())
					{
						lastEvent = EventToString(report);
					}
					break;
				case EventType.ConfigChange:
					if (ShowConfigChange())
					{
						lastEvent = EventToString(report);
					}
					break;
				case EventType.Exception:
					if (ShowException())
					{
						lastEvent = EventToString(report);
					}
					break;
				case EventType.Good:
					if (ShowGood())
					{
						lastEvent = EventToString(report);
					}
					break;
				case EventType.Information:
					if (ShowInformation())
					{
						lastEvent = EventToString(report);
					}
					break;
				case EventType.Update:
					if (ShowUpdate())
					{
						lastEvent = EventToString(report);
					}
					break;
				case EventType.Warning:
					if (ShowWarning())
					{
						lastEvent = EventToString(report);
					}
					break;
			}
			#endregion //just a line of scrolling info only
		}
		private string EventToString(IEventReport eventReport)
		{
			DateTime when = eventReport.When;
			// The hour, minute and second are labelled UTC as they stand, with no conversion.
			string timeAndDate = string.Format("{0:00}:{1:00}:{2:00} UTC",
				when.Hour, when.Minute, when.Second);
			string desc = GetFullDesc(eventReport);
			return string.Format("{0}  {1}", timeAndDate, desc);
		}
		/// <summary>
		/// handler for 'event added'
		/// </summary>
		/// <param name="report"></param>
		public void OnNewEvent(IEventReport report)
		{
			OnNewEvent();
		}

		#region properties
		public IEventLog EventLogger
		{
			get
			{
				return eventLogger;
			}
			set
			{
				if (eventLogger != null)
				{
					// Detaches from the old logger so it no longer raises events on this artist.
					eventLogger.NewEvent -= new EventReportHandler(OnNewEvent);
				}
				eventLogger = value;
				if (eventLogger != null)
				{
					eventLogger.NewEvent += new EventReportHandler(OnNewEvent);
				}
			}
		}
		/// <summary>
		/// Thumbnail mode is a cut down single char size
		/// </summary>
		public bool Thumbnail { get; set; }
		#endregion
	}
}
