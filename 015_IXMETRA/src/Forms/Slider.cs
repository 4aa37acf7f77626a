using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace IXMETRA.Forms
{
	/// <summary>
	/// Skinned TrackBar that draws itself and handles its own thumb drag, bar click-and-hold
	/// stepping and key stepping.
	/// </summary>
	public class Slider: TrackBar
	{
		public PaintEventHandler DrawBackground;
		EventHandler resetToZero;
		
		// scroll to zero if true
		public bool AutoReset{get{return autoReset;}set{autoReset=value;}}
		bool autoReset;
		
		// bar through middle of control
		Rectangle barRect;
		
		Rectangle thumbRect;
		
		// True while thumb is being dragged
		bool dragging;

		// Mouse X when dragging was initiated
		int dragMouseX; 

		// Slider's X head where drag was initiated
		int dragThumbX;

		// Slider's value when drag was initiated
		int dragValue; 

		bool inBar; // Mouse enters bar increasing the slider's value
		int barMouseX; // Mouse X when bar was clicked
		int pixelXShift; // store pixel shift movement for reset
		
		// use up and down keys to step up and down in small units for accuracy's sake
		public bool HandleKeyPresses{get;set;}
		
		bool keyPressed;

		// Value before reset to zero
		public int ValueBeforeReset{get;set;}

		public event EventHandler ResetToZero{
			// Lock-free subscribe: if another thread changed resetToZero between the read and the swap,
			// CompareExchange returns that newer list and the loop retries the combine on it.
			// Unsubscribe below works the same way.
			add{EventHandler prev=resetToZero;EventHandler h;do{h=prev;EventHandler c=(EventHandler)Delegate.Combine(h,value);prev=System.Threading.Interlocked.CompareExchange(ref resetToZero,c,h);}while(prev!=h);}
			remove{EventHandler prev=resetToZero;EventHandler h;do{h=prev;EventHandler c=(EventHandler)Delegate.Remove(h,value);prev=System.Threading.Interlocked.CompareExchange(ref resetToZero,c,h);}while(prev!=h);}
		}
		
		public Slider()
		{
			Init();
		}
		
		public Slider(int min,int max)
		{
			Minimum=min;
			Maximum=max;
			// LargeChange is 8% and SmallChange 1% of the range, e.g. 0..200 gives 16 and 2.
			// Ranges under 50 round SmallChange to 0, so it is raised to 1.
			LargeChange=Number.ClosestInt(0.08*(Maximum-Minimum));
			SmallChange=Number.ClosestInt(0.01*(Maximum-Minimum));
			if(SmallChange<1){
				SmallChange=1;
			}
			Init();
		}
		
		private void Init()
		{
			AdjustForLargeSize=false;
			UseSmallChangeOnClick=false;
			HandleKeyPresses=true;
			
			SetStyle(ControlStyles.SupportsTransparentBackColor,true);
			initialised=false;
			
			slider=ResxReader.ReadLocalBitmap("Regular","slider");
			left=ResxReader.ReadLocalBitmap("Regular","track_left");
			center=ResxReader.ReadLocalBitmap("Regular","track_centre");
			right=ResxReader.ReadLocalBitmap("Regular","track_right");
			
			SetStyle(ControlStyles.UserPaint,true);
			SetStyle(ControlStyles.AllPaintingInWmPaint,true);
			Timer timer=Timer.UI;
			if(timer!=null){
				// Repeating callback that drives click-and-hold stepping along the bar. Without a
				// UI timer, holding on the bar never steps.
				timer.AddRepeat(0,100,BarScroll);
			}
			
			dragging=false;
			inBar=false;
			keyPressed=false;
			AutoSize=false;
			DoubleBuffered=true;
			ValueChanged+=HandleValueChange;
		}

		protected override void OnResize(EventArgs args)
		{
			Graphics g=CreateGraphics();
			DoResize(g);
			base.OnResize(args);
			Invalidate();
		}
		
		/// <summary>
		/// Sets the bar and thumb rectangles from the client size and the loaded images. Theme or
		/// fixed sizes are used when an image is missing.
		/// </summary>
		public void DoResize(Graphics g)
		{
			initialised=true;
			
			Size thumbSize;
			int barHeight;
			
			Size clientSize=ClientSize;
			int height=clientSize.Height;
			int width=ClientSize.Width;
			if(slider!=null&&center!=null&&right!=null&&left!=null)
			{
				thumbSize=slider.Size;
				barHeight=height;
				// The thumb image is scaled by its height relative to the track image and by the
				// control height relative to the track image.
				double mult=((double)slider.Height)/center.Height;
				double hmult=((double)height)/center.Height;
				thumbSize.Width=Number.ClosestInt(thumbSize.Width*mult*hmult);
				thumbSize.Height=Number.ClosestInt(thumbSize.Height*mult*hmult);
			}
			else if(TrackBarRenderer.IsSupported)
			{
				// conditional expressions not allowed to return multiple different types so cannot use below on Thumb  :-(
				thumbSize=TrackBarRenderer.GetBottomPointingThumbSize(g,System.Windows.Forms.VisualStyles.TrackBarThumbState.Normal);
				barHeight=thumbSize.Height/3;
			}
			else
			{
				thumbSize=new Size(11,21);
				barHeight=thumbSize.Height/3;
			}
			// Centre the thumb vertically in the control.
			int thumbY=Number.ClosestInt((height-thumbSize.Height)/2d);
			// center vertically
			barRect.Y=(height-barHeight)/2;
			barRect.Height=barHeight;
			
			if(right!=null&&left!=null)
			{
				// keep left edge of bar to left end point of slider
				double mult2=((double)barRect.Height)/left.Height;
				// The bar starts after the left cap scaled to the bar height, so the cap is drawn
				// to the left of barRect.
				barRect.X=Number.ClosestInt(left.Width*mult2);
				if(AdjustForLargeSize)
				{
					barRect.Width=width-Number.ClosestInt(0.85*(left.Width+right.Width));
				}
				else
				{
					barRect.Width=width-Number.ClosestInt(0.65*(left.Width+right.Width));
				}
			}
			else
			{
				// just adjust X so that thumbTip is at end of bar
				barRect.X=thumbSize.Width;
				// Leave one thumb width free at each end so the thumb tip can reach both ends of
				// the bar.
				barRect.Width=width-2*thumbSize.Width;
			}
			// calculate vertex of triangle to indicate current value			
			double ratio=((double)(Value-Minimum))/(Maximum-Minimum);
			int centreX=barRect.X+Number.ClosestInt(ratio*barRect.Width);
			thumbRect=new Rectangle(centreX-(thumbSize.Width)/2,thumbY,thumbSize.Width,thumbSize.Height);
		}

		protected override void OnMouseDown(MouseEventArgs args)
		{
			// A press that arrives mid-drag must not reset the drag anchors.
			if(dragging){return;} // user moving mouse with left button already down
			
			bool mouseDown=(0!=(args.Button&MouseButtons.Left));
			if(!mouseDown)
			{
				dragging=false;
				return;
			}
			// Dragging starts only with mouse capture held. WndProc sets Capture before forwarding
			// a left-button press here.
			dragging=this.Capture&&thumbRect.Contains(args.Location);
			if(dragging)
			{
				inBar=false;
				dragValue=Value;
				dragMouseX=args.X;
				dragThumbX=thumbRect.X+(thumbRect.Width/2);
				Invalidate();
				return;
			}
			if(left==null){return;}
			double mult2=((double)barRect.Height)/left.Height;
			double barExtension=left.Width*mult2;
			// The hit area is widened on both sides by the scaled end-cap width, so clicks on the
			// drawn caps also count as bar clicks.
			RectangleF barArea=new RectangleF((float)(barRect.X-barExtension),barRect.Y,(float)(barExtension+barRect.Width+barExtension),barRect.Height);
			inBar=this.Capture&&barArea.Contains(args.Location);
			if(inBar)
			{
				barMouseX=args.X;
			}
		}
		
		protected override void OnMouseUp(MouseEventArgs args)
		{
			bool mouseDown=(0!=(args.Button&MouseButtons.Left));
			if(mouseDown)
			{
				// Reset only applies when this press started a drag or a bar hold.
				if(dragging||inBar)
				{
					Invalidate();
					if(autoReset){
						ResetValue(false);	
					}	
				}
				dragging=false;
				inBar=false;
			}
		}
		
		protected override void OnKeyDown(KeyEventArgs args)
		{
			if(!HandleKeyPresses){return;}
			keyPressed=true;
			// Only the listed key codes step Value, by SmallChange clamped to the range.
			char c=(char)(args.KeyValue);
			bool pressedDecrement=(c=='(' || c=='"' || c=='%');
			bool pressedIncrement=(c=='&' || c=='!' || c=='\'');
			if(pressedDecrement){
				int val=Value-SmallChange;
				if(val<Minimum){
					val=Minimum;
				}
				Value=val;
				OnScroll(EventArgs.Empty);
			}
			if(pressedIncrement){
				int val=Value+SmallChange;
				if(val>Maximum){
					val=Maximum;
				}
				Value=val;
				OnScroll(EventArgs.Empty);
			}	
		}
		
		protected override void OnKeyUp(KeyEventArgs args)
		{
			if(!HandleKeyPresses){return;}
			// Releasing a stepping key triggers the optional reset to zero.
			keyPressed=false;
			char c=(char)(args.KeyValue);
			bool pressedDecrement=(c=='(' || c=='"' || c=='%');
			bool pressedIncrement=(c=='&' || c=='!' || c=='\'');
			if(pressedDecrement||pressedIncrement)
			{
				if(autoReset){
					ResetValue(true);	
				}	
			}
			Invalidate();
		}
		
		protected override bool ProcessKeyEventArgs(ref Message m)
		{
			if(HandleKeyPresses)
			{
				base.ProcessKeyEventArgs(ref m);
				// Returning true marks the key as handled here, which keeps focus on the control.
				return true; // do not defocus
			}
			return false;
		}
		
		protected override void WndProc(ref Message m)
		{
			if(!HandleKeyPresses){
				base.WndProc(ref m);
				return;
			}
			if(m.Msg==0x0201/*WM_LBUTTONDOWN*/)
			{
				// grab control (that is, don't let mouse leave control - throw it back to control when ouside)
				Capture=true;
				// grab focus
				Focus();
				IntPtr val=m.LParam;
				// client-area x 
				int caX=(val.ToInt32()) & 0xFFFF;
				// client-area y (see bit manipulation): 
				int caY = (val.ToInt32() >> 16) & 0xFFFF;
				// state keys
				int ks=(int)m.WParam;
				MouseEventArgs args = new MouseEventArgs(MouseButtons.Left,ks,caX,caY,0);
				OnMouseDown(args);
			}
			else
			{
				base.WndProc(ref m);
			}
		}

		protected override void OnGotFocus(EventArgs e) {
	        // Invoke the event handler *after* the default processing.
	        base.OnGotFocus(e);
	    }

		protected override void OnLostFocus(EventArgs e) {
	        // Invoke the event handler *after* the default processing.
	        base.OnLostFocus(e);
	    }
		
		public void HandleValueChange(object sender,EventArgs args)
		{
			Invalidate();
		}
		
		protected override void OnPaint(PaintEventArgs args)
		{
			// override to get control area and slider's bar area first time only
			OnDrawBackground(args);
			Graphics g=args.Graphics;
			{
				// The first paint can come before any resize, so the layout is computed here once.
				if(!initialised){DoResize(g);}
				DrawTrack(g);
				double ratio=((double)(Value-Minimum))/(Maximum-Minimum);
				int thumbCenterX=barRect.X+Number.ClosestInt(ratio*barRect.Width);
				// Only X follows Value. Y and size stay as set by DoResize.
				thumbRect.X=thumbCenterX-thumbRect.Width/2;
				System.Windows.Forms.VisualStyles.TrackBarThumbState thumbState=(keyPressed||dragging||inBar)?
					System.Windows.Forms.VisualStyles.TrackBarThumbState.Hot
					:System.Windows.Forms.VisualStyles.TrackBarThumbState.Normal;
				if(slider!=null)
				{
					g.DrawImage(slider,thumbRect);
				}
				else if(TrackBarRenderer.IsSupported)
				{
					TrackBarRenderer.DrawBottomPointingThumb(g,thumbRect,thumbState);
				}
				else
				{
					g.FillRectangle(Colour.White.Brush,thumbRect);
					g.DrawRectangle(Colour.Black.Pen,thumbRect);
				}
			}
		}

		protected override void OnMouseMove(MouseEventArgs args)
		{
			// While held on the bar, only the pointer X is tracked. BarScroll does the stepping.
			if(inBar){barMouseX=args.X;return;}
			if(!dragging){return;}
			
			// slider value to be incremented() is in units - corresponding pixel shift is (pixels/unit) * increment;
			pixelXShift=args.X-dragMouseX; // mouse pixel shift from drag point
			// The thumb's new centre is its start centre plus the mouse shift, as a fraction of
			// the bar. It is clamped to 0..1 so Value stays between Minimum and Maximum.
			double ratio=((double)(dragThumbX+pixelXShift-barRect.X))/barRect.Width;
			if(ratio<0.0){ratio=0.0;}
			else if(ratio>1.0){ratio=1.0;}
			int value=Minimum+Number.ClosestInt(ratio*(Maximum-Minimum));
			// Skip unchanged values so Scroll fires only on a real move.
			if(value==Value){return;}
			Value=value;
			OnScroll(EventArgs.Empty);
		}
		
		/// <summary> Lets the owner draw the control's background.
		/// </summary>
		public virtual void OnDrawBackground(PaintEventArgs args)
		{
			// Copy the delegate first so a handler removed meanwhile cannot null it between the
			// check and the call.
			PaintEventHandler handler=DrawBackground;
			if(handler!=null){
				handler(this,args);
			}
		}
		
		private void ResetValue(bool fromKeyPress)
		{
			// Value units per bar pixel, e.g. Minimum 0, Maximum 100 and a 200 px bar give 0.5, so
			// a 40 px drag records 20.
			double mult=((double)(Maximum-Minimum))/barRect.Width;
			int dragDiff;
			if(fromKeyPress)
			{
				// Key stepping changes Value directly, so the current Value is what gets recorded.
				dragDiff=Value;
			}
			else if(dragging)
			{ 
				// track dragging distance from where it was
				dragDiff=Number.ClosestInt(mult*pixelXShift);
			}
			else
			{
				// click somewhere in bar area, so we go there,
				dragDiff=Minimum+Number.ClosestInt(mult*(barMouseX-barRect.X));
			}
			// ValueBeforeReset is set before Value goes to zero so ResetToZero handlers can read
			// the value that was reached.
			ValueBeforeReset=dragDiff;
			Value=0;
			EventHandler handler=resetToZero;
			if(handler!=null)
			{
				EventArgs args=EventArgs.Empty;
				handler(this,args);
			}
		}
		
		public bool UseSmallChangeOnClick{get;set;}

		public bool AdjustForLargeSize{get;set;}
		
		// image which slides left to right, pulled by mouse, positioned over the slider's track image
		private Image slider;
		
		private void BarScroll(object sender,EventArgs args)
		{
			BarScroll();
		}

		private void BarScroll()
		{
			if(!inBar){return;}
			double mult=((double)(Maximum-Minimum))/barRect.Width;
			// current value will be decremented or incremented up to a maximum of LargeChange.
			// a click to the right of centre will increment the LargeChange up to a translated maximum
			// a click to the left of centre will decrement the LargeChange down to a translated minimum
			int prevVal=Value;
			int value=Minimum+Number.ClosestInt(mult*(barMouseX-barRect.X));
			if(value<Minimum){value=Minimum;}
			else if(value>Maximum){value=Maximum;}
			// this is all you need to do to get a click to the left or right of the thumb to move a larger portion in that direction
			int nudge=value-prevVal;
			int maxNudge=LargeChange;
			if(UseSmallChangeOnClick)
			{
				maxNudge=SmallChange;
			}
			if(nudge>maxNudge)
			{
				nudge=maxNudge;
			}
			else if(nudge<-maxNudge)
			{
				nudge=-maxNudge;
			}
			if(nudge!=0)
			{
				Value=prevVal+nudge;
				OnScroll(EventArgs.Empty);
			}
		}

		/* This code draws the left,center,right triple as follows: -
		 * center tiled :  Draws the center content until the "bar" length is completed
		 * just draws the center constant level rectangle, which it tiles through the length of track required
		 * 
		 * left : Draws the graduated increasing levels at the left side of center's region
		 * 
		 * right : Draws the graduated increasing levels at the right side of center's region
		 * 
		 */
		private void DrawTrack(Graphics g)
		{
			// A zero-height bar means layout gave no room, so nothing is drawn.
			if(barRect.Height==0){return;}
			if(left==null||center==null||right==null)
			{
				if(TrackBarRenderer.IsSupported)
				{
					TrackBarRenderer.DrawHorizontalTrack(g,barRect);
				}
				else
				{
					g.FillRectangle(Colour.White.Brush,barRect);
					g.DrawRectangle(Colour.Black.Pen,barRect);
				}
				return;
			}
			int trackX=barRect.X;
			int trackY=barRect.Y;
			double mult=((double)barRect.Height)/left.Height;
			g.DrawImage(left,new RectangleF((float)(trackX-left.Width*mult),trackY,(float)(left.Width*mult),barRect.Height));
			// The right cap starts one pixel inside the bar end so no gap shows between cap and
			// centre.
			g.DrawImage(right,new RectangleF((float)(trackX+barRect.Width-1),trackY,(float)(right.Width*mult),barRect.Height));
			
			// for speed, draw the centre with nearest neighbour interpolation clipped to the bar
			System.Drawing.Drawing2D.InterpolationMode prev=g.InterpolationMode;
			g.InterpolationMode=System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
			// The centre image is stretched past the bar width and clipped, so only the barRect
			// part shows.
			g.Clip=new Region(barRect);
			g.DrawImage(center,new Rectangle(trackX,trackY,2*barRect.Width+1,barRect.Height));
			// Clears the clip back to an unbounded region so later drawing is not confined to the
			// bar.
			g.Clip=new Region();
			// Restores the caller's interpolation for any drawing after the track.
			g.InterpolationMode=prev;
		}
		
		// true once bar and thumb areas have been calculated
		private bool initialised;
			
		// Centre image which spans the middle or null if couldn't load image file
		private Image center;
		
		// Right image or null if couldn't load image file
		private Image right;
		// Resource images: 
		// Left image or null if couldn't load image file
		private Image left;
	}
}
