/*
 * Base control for the application's pages. Each page adds itself to a shared PageRegistry when
 * constructed, places its NavBar at (0,0), and hands page switches to an IPageChanger given by its
 * creator. Font and colour changes are pushed onto the page's direct child controls by type.
 * CheckSize derives a button size from the display DPI and, when that size changes, asks
 * subclasses through UpdateImages to reload images built by GetImage. Empty virtual hooks are left
 * for subclasses.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using IXMETRA;
using IXMETRA.AppDefn;

using Lorlerix.API;
using Lorlerix.APISupport;

using Font = System.Drawing.Font;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;

namespace Lorlerix.Work {
	public class Page : ControlComponent, IPageChanger {
		/// <summary>
		/// Shared by all pages: the constructor adds each new page, so registry-wide calls such as
		/// Cycle, UpdateFont and OnDataEvent reach it until Unregister removes it.
		/// </summary>
		public static PageRegistry Registry = new PageRegistry();

		public NavBar TheNavBar;

		private int splitterActual;
		private EventHandler splitterLimitChanged;
		private int buttonWidth;
		private int buttonHeight;
		private IPageChanger pageChanger;
		private int splitterLimit;
		private Image.GetThumbnailImageAbort dummyCallBack;

		public int SplitterActual {
			get {
				return splitterActual;
			}
			set {
				splitterActual = value;
			}
		}
		/// <summary>
		/// The setter fires SplitterLimitChanged only when the value differs, so assigning the same
		/// limit again raises nothing.
		/// </summary>
		public virtual int SplitterLimit {
			get {
				return splitterLimit;
			}
			set {
				bool flag1 = this.splitterLimit == value;
				if (flag1) {
					return;
				}
				this.splitterLimit = value;
				EventHandler eventHandler = this.SplitterLimitChanged;
				if (eventHandler != null) {
					eventHandler(this, EventArgs.Empty);
				}
			}
		}
		/// <summary>
		/// A plain delegate property, not an event: assigning it replaces any handler set before,
		/// and while it is null, SplitterLimit changes notify no one.
		/// </summary>
		public EventHandler SplitterLimitChanged {
			get {
				return splitterLimitChanged;
			}
			set {
				splitterLimitChanged = value;
			}
		}
		public int ButtonWidth {
			get {
				return buttonWidth;
			}
			set {
				buttonWidth = value;
			}
		}
		public int ButtonHeight {
			get {
				return buttonHeight;
			}
			set {
				buttonHeight = value;
			}
		}
		public IPageChanger PageChanger {
			get {
				return pageChanger;
			}
			set {
				pageChanger = value;
			}
		}
		/// <summary>
		/// Both layout values are read from the NavBar each time, so they follow its current
		/// BaseLine and StandardX.
		/// </summary>
		public int TopLine {
			get {
				return TheNavBar.BaseLine;
			}
		}
		public int StandardX {
			get {
				return TheNavBar.StandardX;
			}
		}

		/// <summary>
		/// If any step throws, the finally block disposes the half-built control before the
		/// exception propagates.
		/// </summary>
		public Page(int threadID, IPageChanger changer, NavBar navBar) : base(threadID) {
			bool flag = false;
			try {
				this.Register();
				this.SuspendLayout();
				// Assigned to the field directly, bypassing the change notification.
				splitterLimit = -1;
				this.SplitterActual = -1;
				this.DoubleBuffered = true;
				SetStyle(ControlStyles.SupportsTransparentBackColor, true);
				this.BackColor = Color.Transparent;
				TheNavBar = navBar;
				Point point = new Point(0, 0);
				TheNavBar.Location = point;
				// Stays 0 by 0 until CheckSize sets it from the display DPI; the one-argument
				// GetImage uses these values.
				this.ButtonWidth = 0;
				this.ButtonHeight = 0;
				dummyCallBack = new Image.GetThumbnailImageAbort(this.ThumbnailCallback);
				this.PageChanger = changer;
				this.ResumeLayout();
				flag = true;
			}
			finally {
				if (!flag) {
					base.Dispose(true);
				}
			}
		}
		/// <summary>
		/// Sets Scaler.Standard.ButtonFont only on direct children that are buttons, radio buttons,
		/// labels, track bars, text boxes or combo boxes. Layout is suspended so all the changes
		/// cause one relayout.
		/// </summary>
		public virtual void UpdateFont() {
			this.SuspendLayout();
			Font font = Scaler.Standard.ButtonFont;
			IEnumerator enumerator = this.Controls.GetEnumerator();
			try {
				while (enumerator.MoveNext()) {
					Object item = enumerator.Current;
					Button buttonBase = item as Button;
					if (buttonBase != null) {
						buttonBase.Font = font;
					}
					RadioButton radioButton = item as RadioButton;
					if (radioButton != null) {
						radioButton.Font = font;
					}
					Label label = item as Label;
					if (label != null) {
						label.Font = font;
					}
					TrackBar trackBar = item as TrackBar;
					if (trackBar != null) {
						trackBar.Font = font;
					}
					TextBox textBox = item as TextBox;
					if (textBox != null) {
						textBox.Font = font;
					}
					ComboBox comboBox = item as ComboBox;
					if (comboBox == null) {
						continue;
					}
					comboBox.Font = font;
				}
			}
			finally {
				IDisposable disposable = enumerator as IDisposable;
				if (disposable != null) {
					disposable.Dispose();
				}
			}
			this.ResumeLayout();
		}
		public override Size Calculate(Graphics g, Size available) {
			return available;
		}
		/// <summary>
		/// The brush runs from one pixel above and left of the rectangle to its far corner, giving
		/// a diagonal gradient from leftCol to rightCol. For left 10, top 20, width 100, height 50
		/// it spans (9,19) to (110,70) and fills 100 by 50 at (10,20).
		/// </summary>
		public void FillRectangle(Graphics g, IColour leftCol, IColour rightCol, double left, double top, double width, double height) {
			Point point = new Point((int)(left - 1), (int)(top - 1));
			Point point1 = new Point((int)(left + width), (int)(top + height));
			Color colour = rightCol.TheColour;
			Color color = leftCol.TheColour;
			using (LinearGradientBrush linearGradientBrush = new LinearGradientBrush(point, point1, color, colour)) {
				g.FillRectangle(linearGradientBrush, (int)left, (int)top, (int)width, (int)height);
			}
		}
		/// <summary>
		/// Pairs the colour with black: black starts at the top-left unless reverse is true, in
		/// which case the colour starts there and fades to black.
		/// </summary>
		public void FillRectangle(Graphics g, IColour colour, double left, double top, double width, double height, bool reverse) {
			IColour black = Colour.Black;
			if (!reverse) {
				this.FillRectangle(g, black, colour, left, top, width, height);
			}
			else {
				this.FillRectangle(g, colour, black, left, top, width, height);
			}
		}
		public void FillRectangle(Graphics g, IColour colour, double left, double top, double width, double height) {
			this.FillRectangle(g, colour, left, top, width, height, false);
		}
		public virtual void Init() {}

		public override void Cycle() {
			base.Cycle();
		}
		public override void DrawThumbnail(Graphics g, Rectangle rect) {
			g.DrawString("Thumbnail", this.Font, Brushes.Black, (float) rect.X, (float) rect.Y);
		}
		/// <summary>
		/// Rereads LorlerixColours.TheColours for each direct child. Labels get only the foreground
		/// colour, while buttons, radio buttons, text boxes and combo boxes get ButtonFore and
		/// ButtonBack; track bars are left unchanged.
		/// </summary>
		public void ColourModeChange() {
			this.SuspendLayout();
			IEnumerator enumerator = this.Controls.GetEnumerator();
			try {
				while (enumerator.MoveNext()) {
					Object item = enumerator.Current;
					Label foreColor = item as Label;
					if (foreColor != null) {
						Color foreground = LorlerixColours.TheColours.Foreground.TheColour;
						foreColor.ForeColor = foreground;
					}
					Button button = item as Button;
					if (button != null) {
						Color butonFore = LorlerixColours.TheColours.ButtonFore.TheColour;
						button.ForeColor = butonFore;
						Color butonBack = LorlerixColours.TheColours.ButtonBack.TheColour;
						button.BackColor = butonBack;
					}
					RadioButton buttonFore = item as RadioButton;
					if (buttonFore != null) {
						Color color = LorlerixColours.TheColours.ButtonFore.TheColour;
						buttonFore.ForeColor = color;
						Color backColour = LorlerixColours.TheColours.ButtonBack.TheColour;
						buttonFore.BackColor = backColour;
					}
					TextBox fore = item as TextBox;
					if (fore != null) {
						Color fore1 = LorlerixColours.TheColours.ButtonFore.TheColour;
						fore.ForeColor = fore1;
						Color back = LorlerixColours.TheColours.ButtonBack.TheColour;
						fore.BackColor = back;
					}
					ComboBox comboBox = item as ComboBox;
					if (comboBox == null) {
						continue;
					}
					Color foreColour = LorlerixColours.TheColours.ButtonFore.TheColour;
					comboBox.ForeColor = foreColour;
					Color backColour1 = LorlerixColours.TheColours.ButtonBack.TheColour;
					comboBox.BackColor = backColour1;
				}
			}
			finally {
				IDisposable disposable = enumerator as IDisposable;
				if (disposable != null) {
					disposable.Dispose();
				}
			}
			this.ResumeLayout();
		}
		/// <summary>
		/// Colours a status button by its check: Good, Warning or Error; otherwise the plain button colour.
		/// </summary>
		public void UpdateButton(Control button, IErrorLevel level) {
			ErrorLevelMode mode = level.Mode;
			IColour colour = mode == ErrorLevelMode.Error ? LorlerixColours.TheColours.Error
				: mode == ErrorLevelMode.Warning ? LorlerixColours.TheColours.Warning
				: mode == ErrorLevelMode.Good ? LorlerixColours.TheColours.Good : LorlerixColours.TheColours.ButtonBack;
			button.BackColor = colour.TheColour;
		}
		/// <summary>
		/// Lets the subclass fill the NavBar through UpdateNavBar before the NavBar is added as a
		/// child of this page.
		/// </summary>
		public void UpdateNavBarBase() {
			this.UpdateNavBar();
			this.Controls.Add(this.TheNavBar);
		}
		public virtual void UpdateNavBar() {}

		public virtual void Entering() {}
		public virtual void Exiting() {}

		/// <summary>
		/// Matches the EventHandler signature so it can be subscribed to refresh events; Invalidate
		/// only schedules a repaint.
		/// </summary>
		public void OnRefreshDisplay(Object sender, EventArgs args) {
			this.Invalidate();
		}

		public virtual void OnDataEvent(Object data) {}

		public void ChangeToMe() {
			this.ChangePageTo(this);
		}
		/// <summary>
		/// Without a PageChanger the request is dropped silently; subclasses may override this to
		/// intercept page switches.
		/// </summary>
		public virtual void ChangePageTo(Page page) {
			IPageChanger pageChanger = this.PageChanger;
			if (pageChanger != null) {
				pageChanger.ChangePageTo(page);
			}
		}
		/// <summary>
		/// The target button size is 15 mm: DPI divided by 25.4 gives pixels per millimetre, so at
		/// 96 DPI 15 mm is about 56.7 pixels before ClosestInt. Returns true when the size is
		/// unchanged; otherwise it stores the new size and returns what UpdateImages reports.
		/// </summary>
		public bool CheckSize(Graphics g) {
			bool return_;
			double num = (double) g.DpiX / 25.4;
			double num1 = (double) g.DpiY / 25.4;
			int closestInt = Number.ClosestInt(15 * num);
			int closestInt1 = Number.ClosestInt(15 * num1);
			if (this.ButtonWidth != closestInt || this.ButtonHeight != closestInt1) {
				this.ButtonWidth = closestInt;
				this.ButtonHeight = closestInt1;
				return_ = this.UpdateImages();
			}
			else {
				return_ = true;
			}
			return return_;
		}
		/// <summary>
		/// Called by CheckSize after the button size changes; the base version does nothing and
		/// reports false.
		/// </summary>
		public virtual bool UpdateImages() {
			return false;
		}

		/// <summary>
		/// Loads the bitmap from the "Regular" resource set and scales it to w by h with
		/// GetThumbnailImage, which returns a new image on each call.
		/// </summary>
		public Image GetImage(string resource, int w, int h) {
			Image bitmap = ResxReader.ReadBitmap("Regular", resource);
			Image image = bitmap.GetThumbnailImage(w, h, this.DummyCallBack, IntPtr.Zero);
			return image;
		}
		public Image GetImage(string resource) {
			return this.GetImage(resource, this.ButtonWidth, this.ButtonHeight);
		}
		public void Register() {
			Page.Registry.Register(this);
		}
		public void Unregister() {
			Page.Registry.Unregister(this);
		}

		/// <summary>
		/// Returning false tells GetThumbnailImage never to abort.
		/// </summary>
		public bool ThumbnailCallback() {
			return false;
		}
		public Image.GetThumbnailImageAbort DummyCallBack {
			get {
				return dummyCallBack;
			}
		}
	}
}
