/*
 * Windows Forms window placed on a given screen. It covers that screen without a border or, when a
 * marker file exists, opens as a normal 640 by 480 window at the screen's top-left corner.
 */
namespace Lorlerix.Device.Generic.UI
{
	using System.Windows.Forms;
	using Lorlerix.LD6.Infrastructure;

	public partial class StaticLD6LCDForm : Form
	{
		protected bool canShrinkWindow = false;

		public StaticLD6LCDForm() :
			this(LD6Screens.LD6)
		{ }

		public StaticLD6LCDForm (Screen screen)
		{
			this.InitializeComponent();

            // A marker file enables a smaller window for form testing, so that it doesn't fill the entire screen.
            canShrinkWindow = System.IO.File.Exists(@"c:\Lorlerix.UnlikelyToBeGuessed");
            
            this.Left = screen.Bounds.Left;	
			this.Top = screen.Bounds.Top;
			this.StartPosition = FormStartPosition.Manual;			

            // In the full-screen branch, WindowState stays Maximized, as InitializeComponent set
            // it, alongside the explicit screen-sized bounds.
            if (canShrinkWindow)
			{
			    this.WindowState = FormWindowState.Normal;
			    
			    this.Width = 640;
		        this.Height = 480;
			}
			else
			{
                this.FormBorderStyle = FormBorderStyle.None;
                this.Width = screen.Bounds.Width;
                this.Height = screen.Bounds.Height;
			}
		}
	}
}
