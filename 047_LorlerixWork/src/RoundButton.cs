using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Diagnostics;

using Lorlerix.API;

namespace Lorlerix.Work
  {
  /// <summary>
  /// Button drawn from resource images, with day/night and disabled
  /// variants of each image.
  /// </summary>
  public class RoundButton : Button
    {
    /// <summary>
    /// Enum for how the state of the button is swapped
    /// between the two images.
    /// </summary>
    public enum SwapMode
      {
      /// <summary>
      /// When the mouse enters and leaves the button.
      /// </summary>
      OnEnter,
      /// <summary>
      /// When the mouse presses and releases the button.
      /// </summary>
      OnDown,
      /// <summary>
      /// The image does not change.
      /// </summary>
      NoSwap  
      }

    const int REBOUND_MS = 20;

    IXMETRA.Colour colour;
    SwapMode mode;
    string upImage;
    string downImage;
    Image image;
    int age;
    bool mouseDown;
    bool pressed;
    bool canToggle;

    /// <summary>
    /// Creates a new instance of RoundButton with the given image.  The image is 
    /// not swapped with mouse input.
    /// </summary>
    /// <param name="image">
    /// The image to use for the button.
    /// </param>
    public RoundButton(string image)
      {
      // On failure the partly built control is disposed before the exception is passed on.
      try
        {
        Init( image, image, SwapMode.NoSwap );
        }
      catch
        {
        Dispose(true);
        throw;
        }
      }

    /// <summary>
    /// Creates a new instance of RoundButton with the given up and down images.
    /// </summary>
    /// <param name="upImage">
    /// The image to use when the button is not pressed.
    /// </param>
    /// <param name="downImage">
    /// The image to use when the button is pressed
    /// </param>
    /// <param name="mode">
    /// How image is changed.
    /// </param>
    public RoundButton( string upImage, string downImage, SwapMode mode )
      {
      // On failure the partly built control is disposed before the exception is passed on.
      try
        {
        Init( upImage, downImage, mode );
        }
      catch
        {
        Dispose(true);
        throw;
        }
      }

    /// <summary>
    /// Sets the images for the button and swaps the image when the mouse
    /// enters and leaves the button.
    /// </summary>
    /// <param name="upImage">
    /// The image to use when the button is not pressed.
    /// </param>
    /// <param name="downImage">
    /// The image to use when the button is pressed
    /// </param>
    public RoundButton( string upImage, string downImage )
      {
      // On failure the partly built control is disposed before the exception is passed on.
      try
        {
        Init( upImage, downImage, SwapMode.OnEnter );
        }
      catch
        {
        Dispose(true);
        throw;
        }
      }

    /// <summary>
    /// Updates the current images.
    /// </summary>
    public void Update()
      {
      // A pressed toggle always shows the down image, whatever the mouse is doing.
      string name = mouseDown ? downImage : upImage;

      if( pressed )
        name = downImage;

      // With no image name nothing is loaded and the image already shown stays in place.
      if( name == string.Empty )
        return;

      // The suffixes are added in a fixed order, night before disabled, so "Ok" becomes
      // "Ok_Night_Disabled" at night when disabled. Resources must be named to match.
      if( ( (IXMETRA.DayNightColourSet)LorlerixColours.TheColours ).IsNight )
        name += "_Night";

      if( !Enabled )
        name += "_Disabled";

      try
        {
        // The bitmap is scaled to the current size, so every size change must call Update again.
        // The Size setter and OnResize do this.
        using( Image bitmap = IXMETRA.ResxReader.ReadBitmap( "Regular", name ) )
          {
          Image old = image;
          image = bitmap.GetThumbnailImage( Size.Width, Size.Height, dummyCallBack, IntPtr.Zero );
          if( old != null )
            old.Dispose();
          }
        Invalidate();
        }
      catch( Exception exception )
        {
        // A missing resource is only logged, and the previous image stays on screen.
        Debug.WriteLine( exception.Message );
        }
      }

    /// <summary>
    /// Updates the current images.
    /// </summary>
    /// <param name="image">
    /// The image to use.
    /// </param>
    public void Update( string image )
      {
      Update( image, image, SwapMode.NoSwap );
      }

    /// <summary>
    /// Updates the current images of the button.
    /// </summary>
    /// <param name="upImage">
    /// The image to use when the button is not pressed.
    /// </param>
    /// <param name="downImage">
    /// The image to use when the button is pressed
    /// </param>
    public void Update( string upImage, string downImage )
      {
      Update( upImage, downImage, Mode );
      }

    /// <summary>
    /// Update the current images.
    /// </summary>
    /// <param name="upImage">
    /// The image to use when the button is not pressed.
    /// </param>
    /// <param name="downImage">
    /// The image to use when the button is pressed
    /// </param>
    /// <param name="mode">
    /// How image is changed.
    /// </param>
    public void Update( string upImage, string downImage, SwapMode mode )
      {
      Mode = mode;
      this.upImage = upImage;
      this.downImage = downImage;
      // Setting new images always clears the pressed state.
      pressed = false;
      ShowUp();
      }

    /// <summary>
    /// The preferred size is always the current size of the button.
    /// </summary>
    /// <param name="szProposed">
    /// Proposed size.
    /// </param>
    public override Size GetPreferredSize( Size szProposed )
      {
      // Layout never resizes the button, because its preferred size is whatever it already is.
      return Size;
      }

    /// <summary>
    /// Gets or sets the size of the button.
    /// </summary>
    public new Size Size
      {
      get
        {
        return base.Size;
        }
      set
        {
        // Reloads the image at the new size, keeping the current up or down state.
        base.Size = value;

        if( mouseDown )
          ShowDown();
        else
          ShowUp();
        }
      }
    
    /// <summary>
    /// Gets or sets the image of the button.
    /// </summary>
    public new Image Image
      {
      get
        {
        return base.Image;
        }
      set
        {
        if( mouseDown )
          ShowDown();
        else
          ShowUp();
        }
      }

    /// <summary>
    /// Gets/sets the colour of the button's text.
    /// </summary>
    public IXMETRA.Colour Colour
      {
      get
        {
        return colour;
        }
      set
        {
        colour = value;
        }
      }

    /// <summary>
    /// Gets or sets the mode for swapping the image.
    /// </summary>
    public SwapMode Mode
      {
      get
        {
        return mode;
        }
      set
        {
        mode = value;
        }
      }

    /// <summary>
    /// Gets or sets the pressed state of the button.
    /// </summary>
    public bool Pressed
      {
      get
        {
        return pressed;
        }
      set
        {
        // Setting the same value does not reload the image.
        if( pressed == value )
          return;

        pressed = value;

        Update();
        }
      }

    /// <summary>
    /// Gets or sets whether the button can toggle.
    /// </summary>
    public bool CanToggle
      {
      get
        {
        return canToggle;
        }
      set
        {
        // Setting the same value does not reload the image.
        if( canToggle == value )
          return;

        canToggle = value;

        Update();
        }
      }

    /// <summary>
    /// Callback required when creating thumbnail images.
    /// </summary>
    public Image.GetThumbnailImageAbort dummyCallBack;

    /// <summary>
    /// Thumbnail callback; never aborts.
    /// </summary>
    public bool ThumbnailCallback()
      {
      return false;
      }

    /// <summary>
    /// Also used for mouse leaving the button.
    /// </summary>
    /// <param name="args">
    /// EventArgs.
    /// </param>
    void ShowUp( object sender, EventArgs args )
      {
      ShowUp();
      }

    /// <summary>
    /// Also used for mouse leaving the button.
    /// </summary>
    void ShowUp()
      {
      mouseDown = false;

      Update();
      }

    void ShowDown( object sender, EventArgs args )
      {
      ShowDown();
      }

    void ShowDown()
      {
      mouseDown = true;

      Update();
      }

    /// <summary>
    /// Handler for any size change of the button.
    /// </summary>
    /// <param name="args">
    /// EventArgs.
    /// </param>
    protected override void OnResize( EventArgs args )
      {
      base.OnResize( args );

      // The clip region is the full client rectangle and is rebuilt on every resize to match the
      // new size.
      GraphicsPath graphicsPath = new GraphicsPath();
      graphicsPath.AddRectangle( ClientRectangle );
      Region = new Region( graphicsPath );

      Update();
      }//	protected override void OnResize( System.EventArgs e )

    /// <summary>
    /// Handler for mouse pressing the button.
    /// </summary>
    /// <param name="args">
    /// MouseEventArgs.
    /// </param>
    protected override void OnMouseDown( MouseEventArgs args )
      {
      if( !Enabled )
        return;

      // A button that is pressed but cannot toggle ignores mouse input and stays down.
      if( !canToggle && pressed )
        return;

      if( mode == SwapMode.OnDown )
        {
        // The start time is kept as an int, and OnMouseUp or OnMouseLeave measures the elapsed
        // time against it.
        age = (int)IXMETRA.Timer.AgeMS;
        ShowDown();
        }

      base.OnMouseDown( args );
      }

    /// <summary>
    /// Handler for the mouse releasing the button.
    /// </summary>
    /// <param name="args">
    /// MouseEventArgs.
    /// </param>
    protected override void OnMouseUp( MouseEventArgs args )
      {
      if( !Enabled )
        return;

      if( !canToggle && pressed )
        return;

      if( mode == SwapMode.OnDown )
        {
        // The press time is taken from the stored age. For example, a press at 1000 ms and a
        // release at 1012 ms gives a delay of 12. That is not over REBOUND_MS, so the up image is
        // restored through a timed wait rather than at once. The down image is then visible for a
        // moment even on a very quick click.
        int delay = (int)( IXMETRA.Timer.AgeMS - age );

        if( delay > REBOUND_MS )
          {
          mouseDown = false;
          ShowUp();
          }
        else
          IXMETRA.Timer.UI.AddWait( delay, new EventHandler( ShowUp ) );
        }

      base.OnMouseUp( args );
      }

    /// <summary>
    /// Handler for mouse entering the button.
    /// </summary>
    /// <param name="args">
    /// EventArgs.
    /// </param>
    protected override void OnMouseEnter( EventArgs args )
      {
      if( !Enabled )
        return;

      if( canToggle && pressed )
        return;

      if( mode == SwapMode.OnEnter )
        {
        age = (int)IXMETRA.Timer.AgeMS;
        ShowDown();
        }

      base.OnMouseEnter( args );
      }

    /// <summary>
    /// Handler for the mouse leaving the button.
    /// </summary>
    /// <param name="args">
    /// EventArgs.
    /// </param>
    protected override void OnMouseLeave( EventArgs args )
      {
      if( !Enabled )
        return;

      if( !canToggle && pressed )
        return;

      if( mode == SwapMode.OnEnter )
        {
        // Same debounce as OnMouseUp. A leave within REBOUND_MS of the enter defers ShowUp through
        // the UI timer.
        int delay = (int)( IXMETRA.Timer.AgeMS - age );

        if( delay > REBOUND_MS )
          {
          mouseDown = false;
          ShowUp();
          }
        else
          IXMETRA.Timer.UI.AddWait( delay, new EventHandler( ShowUp ) );
        }

      base.OnMouseLeave( args );
      }//	protected override void OnMouseLeave( System.EventArgs e )



    /// <summary>
    /// Event handler for colour mode changes.
    /// </summary>
    /// <param name="sender">
    /// Sender object.
    /// </param>
    /// <param name="args">
    /// Arguments.
    /// </param>
    public void OnColourModeChange( object sender, EventArgs args )
      {
      Update();
      }

    /// <summary>
    /// The background is painted in OnPaint.
    /// </summary>
    /// <param name="args">
    /// Event arguments.
    /// </param>
    protected override void OnPaintBackground( PaintEventArgs args )
      {
      }

    /// <summary>
    /// Paints the background, the current image and the centred text.
    /// </summary>
    /// <param name="args">
    /// Event arguments.
    /// </param>
    protected override void OnPaint( PaintEventArgs args )
      {
      Graphics graphics = args.Graphics;
      graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
      // The background is painted here because OnPaintBackground does nothing. Together with
      // AllPaintingInWmPaint this keeps all drawing in one pass.
      LorlerixColours.TheColours.PaintBackground( this, args.Graphics, this.ClientRectangle );

      if( image != null )
        {
          // The image is stretched to the whole button from the top-left corner.
          RectangleF rectangle = new System.Drawing.RectangleF(0, 0,
            Size.Width, Size.Height);
          
        graphics.DrawImage( image, rectangle );
        }

      // With no text only the background and image are drawn.
      if( String.IsNullOrEmpty( Text ) )
        return;

      SizeF size = IXMETRA.Utility.MeasureString( graphics, Text, Font );

      // Half the text size is rounded to whole pixels before centring. For example, a button 80
      // wide with text 30 wide gives x = 40 - 15 = 25.
      double x = 0.5 * Size.Width - IXMETRA.Number.ClosestInt( 0.5 * size.Width );
      double y = 0.5 * Size.Height - IXMETRA.Number.ClosestInt( 0.5 * size.Height );
      
      // The shadow is drawn first, one pixel right and down in the inverse colour, so that the
      // main text lands on top of it.
      IXMETRA.Utility.DrawString( graphics, Text, Font,
        Colour.Inverse.Brush,
        x + 1, y + 1 );

      IXMETRA.Utility.DrawString( graphics, Text, Font,
        Colour.Brush, 
        x, y );
      }

    /// <summary>
    /// Shows the pressed image while the captured mouse is over the button.
    /// </summary>
    /// <param name="args">
    /// Event arguments.
    /// </param>
    protected override void OnMouseMove( MouseEventArgs args )
      {
      if( !canToggle && pressed )
        return;

      // The image follows the pointer only while the left button is held. It shows down while the
      // mouse is captured and inside the button, and up when dragged outside.
      if( ( MouseButtons & MouseButtons.Left ) != 0 )
        {
        if( Capture && ClientRectangle.Contains( PointToClient( MousePosition ) ) )
          ShowDown();
        else
          ShowUp();
        }

      base.OnMouseMove( args );
      }

    #region Private Methods

    private void Init( string upImage, string downImage, SwapMode mode )
      {
      // Buttons start as non-toggling, and CanToggle must be set after construction.
      canToggle = false;

      // UserPaint lets OnPaint draw the whole button.
      SetStyle( ControlStyles.UserPaint, true );
      SetStyle( ControlStyles.AllPaintingInWmPaint, true );
      
      // Colour mode changes reload the image so the night variant follows the application setting.
      IXMETRA.DayNightColour.Application.ColoursChanged += 
        OnColourModeChange;

      // This must be set before the Update call below, because Update passes it to
      // GetThumbnailImage.
      dummyCallBack = new Image.GetThumbnailImageAbort( ThumbnailCallback );

      Update( upImage, downImage, mode );
      }

    #endregion

    }//	public class RoundButton : System.Windows.Forms.Button



  }//namespace
