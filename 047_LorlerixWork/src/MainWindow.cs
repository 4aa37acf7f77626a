/*
 * Top-level resizable window that shows one page at a time under a navigation bar. It scales fonts
 * from the window height and logs start and stop events. The constructor runs the virtual hooks in
 * a fixed order: Init, then InitComponents, then the nav bar and the initial size, then InitPages.
 * It then registers a repeating tick that calls the virtual OnTick. Subclasses supply the title,
 * the pages, the start size and the per-tick work by overriding these hooks.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using IXMETRA.AppDefn;
using Lorlerix.API;
using Lorlerix.API.Logging;

namespace Lorlerix.Work
{
public class MainWindow : ViewComponent, IPageChanger
{
  private Page page;
  private double scaleRatio;
  private int buttonWidth;
  private int buttonHeight;
  private NavBar navBar;

  /// <summary>
  /// Rethrows the thread exception from inside the handler instead of handling it here.
  /// </summary>
  public static void HandleThreadException(object sender, System.Threading.ThreadExceptionEventArgs t)
  {
    throw t.Exception;
  }

  public MainWindow(int threadID)
  : base(threadID)
  {
    // ok stays false if any step throws, so the finally block disposes the partly built window
    // while the exception still propagates.
    bool ok=false;
    try
    {
      // Init runs first so that Text is already set when the start event is logged with it.
      Init();

      EventLogger.TheEventLog.ReportEvent(Text+" Started",EventType.DeviceDriver);

      Paint += LorlerixColours.DrawBackground;
      InitComponents();

      buttonWidth=0;
      buttonHeight=0;
      // For example, a client height of 600 pixels makes OnResize set the scaler value to 30.
      scaleRatio=0.05;	// 5% of the window's height
      Scaler.Standard.NavigationDistance=1.5;		// Important
      Scaler.Standard.ControlDistance=2;		// Ditto

      // The nav bar is created before Size is assigned, so a resize raised by that assignment can
      // also update its font.
      navBar=new NavBar(ThreadID);

      // Set the size
      Size initialSize=GetInitialSize();
      Size=initialSize;

      // Creat the pages for the popup menu etc
      InitPages();

      ShowInTaskbar=true;
      Icon=IXMETRA.ResxReader.ReadLocalIcon("Regular","Target");

      // Set up border characteristics
      if (true)
      {
        FormBorderStyle=FormBorderStyle.Sizable;
        ControlBox=true;
        MinimizeBox=true;
        MaximizeBox=true;
      }
      else
      {
        FormBorderStyle=FormBorderStyle.None;
        ControlBox=false;
        MinimizeBox=false;
        MaximizeBox=false;
        WindowState=FormWindowState.Maximized;
      }

      // Registers OnTick to repeat on this window with an interval of 100, which drives the
      // virtual OnTick hook.
      IXMETRA.Timer.UI.RepeatOnWindow(this,100,new EventHandler(OnTick));

      ok=true;
    }
    finally
    {
      if (!ok)
        base.Dispose(true);
    }
  }

  private void ReportStopped()
  {
    EventLogger.TheEventLog.ReportEvent(Text+" Stopped",EventType.DeviceDriver);
  }

  protected virtual void OnTick()
  {
  }

  public void OnTick(object sender,EventArgs args)
  {
    OnTick();
  }



  protected override void OnResize(System.EventArgs e)
  {
    int height=ClientSize.Height;

    // The shared scaler follows the client height. Fonts on the registry and the nav bar are then
    // refreshed and a redraw is requested before the base raises Resize.
    Scaler.Standard.TheValue=(int)(scaleRatio*height);
    UpdateFont();
    SetRedraw();
    base.OnResize(e);
  }

  // ----------------------------------------------
  // The ViewComponent's Graphic Events
  // ----------------------------------------------
  /// <summary>
  /// This function is called to draw the component.
  /// </summary>
  public override void Draw(Graphics g)
  {
  }

  public override Size Calculate(Graphics g, Size available)
  {
    // Converts dots per inch to dots per millimetre. At 96 DPI this is about 3.78, so a 15 mm
    // button is 57 pixels.
    double dpix=g.DpiX/25.4;
    double dpiy=g.DpiY/25.4;

    int newButtonWidth=IXMETRA.Number.ClosestInt(15*dpix);	// 15 mm
    int newButtonHeight=IXMETRA.Number.ClosestInt(15*dpiy);	// 15 mm
    if (buttonWidth != newButtonWidth || buttonHeight != newButtonHeight)
    {
      buttonWidth=newButtonWidth;
      buttonHeight=newButtonHeight;
    }

    UpdateNavBarPosn();

    if (navBar.NeedsCalculation)
      navBar.Calculate(g,available);

    // The page sits at the origin and fills the client area, so the nav bar, also placed at the
    // origin, covers its top strip.
    if (CurrentPage != null)
    {
      // Set the location of the control
      Point posn=new Point(0,0);
      CurrentPage.Location=posn;
      // Set the size of the control
      Size showingSize=ClientSize;
      Size bounds=ClientSize;
      Size size=new Size(bounds.Width,showingSize.Height);		// Do not subject to overall scrolling
      CurrentPage.Size=size;
    }
    return available;
  }

  /// <summary>
  /// Does nothing if the page is already current. Otherwise the old page is told it is exiting and
  /// the new page is sized and calculated. The controls are then rebuilt and Entering is called,
  /// all within one suspended layout.
  /// </summary>
  public virtual void ChangePageTo(Page page)
  {
    if (object.ReferenceEquals(CurrentPage,page))
      return;
    if (CurrentPage != null)
      CurrentPage.Exiting();
    SuspendLayout();
    CurrentPage=page;
    {
      Point posn=new Point(0,0);
      CurrentPage.Location=posn;
      // Set the size of the control
      Size showingSize=ClientSize;
      Size bounds=ClientSize;
      Size size=new Size(bounds.Width,showingSize.Height);		// Do not subject to overall scrolling
      CurrentPage.Size=size;
    }
    Size givenSize=CurrentPage.Size;
    Size actualSize=CurrentPage.Calculate(CurrentPage.CreateGraphics(),givenSize);
    // Clearing removes the previous page. Because the nav bar is added first, it is at the front
    // of the z-order and draws over the page.
    Controls.Clear();
    Controls.Add(navBar);
    Controls.Add(CurrentPage);
    CurrentPage.UpdateNavBarBase();
    CurrentPage.Entering();
    ResumeLayout();
  }

  public Page CurrentPage
  {
    get {return page;}
    set {page=value;}
  }

  /// <summary>
  /// Override to set Text and any other state that must exist before the start event is logged.
  /// </summary>
  protected virtual void Init()
  {
    Text="Lorlerix Application";
  }

  protected virtual void InitPages()
  {}

  protected virtual void InitComponents()
  {}

  protected virtual Size GetInitialSize()
  {
    return new Size(800,800);
  }

  /// <summary>
  /// buttonHeight stays zero until Calculate has run, so before then the bar has zero height. With
  /// 57 pixels, the bar is 57 high and its menu position is (171, 57).
  /// </summary>
  protected virtual void UpdateNavBarPosn()
  {
    if (navBar == null)
      return;
    Size nbs=new Size(ClientRectangle.Width,buttonHeight);
    navBar.Size=nbs;
    Point nbp=new Point(0,0);
    navBar.Location=nbp;
    navBar.SetMenuPosn(buttonHeight*3,buttonHeight);
  }

  protected NavBar TheNavBar
  {
    get{return navBar;}
  }

  private void UpdateFont()
  {
    // The nav bar may still be null while the constructor runs, hence the check below.
    Page.Registry.UpdateFont();
    if (navBar != null)
      navBar.UpdateFont();
  }

  protected override void Dispose(bool disposing)
  {
    // On explicit disposal the stop event is logged first, and the finally block makes sure base
    // disposal still runs if logging throws. The finalizer path skips logging.
    if (disposing)
    {
      try
      {
        ReportStopped();
      }
      finally
      {
        base.Dispose(disposing);
      }
      return;
    }
    base.Dispose(disposing);
  }
}
}
