/*
 * A Windows Forms control that hands node management to a Component.Implementation, and layout and
 * painting to an optional IArtist. SetRedraw marks layout as stale and invalidates the control.
 * The next OnPaint then calls Calculate before Draw and clears the flag. Cycle polls the artist
 * and requests a redraw when the artist reports it needs calculation, at most once per 50 of
 * Timer.AgeMS.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

using SD = System.Drawing;

namespace IXMETRA.AppDefn
{
	/// <summary>
	/// Summary description for ControlComponent.
	/// </summary>
	public class ControlComponent : 
		Control,
		IComponent,
		IArtist
	{
		#region Data
		/// <summary>
		/// The Timer.AgeMS value when Cycle last requested a redraw; it starts at zero.
		/// </summary>
		double lastRedrawCycleTime;
		bool needsCalc;

		Component.Implementation compImpl;
		IArtist artist;
		#endregion

		#region Construction
		public ControlComponent( int threadID )
		{
			needsCalc = true;
			compImpl = new Component.Implementation( threadID );
		}
		#endregion

		#region Node Methods
		public Node<T> AddNode<T>( NodeMode mode )
		{
			return compImpl.AddNode<T>( mode, this );
		}

		public virtual void AddINode( INode node )
		{
			compImpl.AddINode( node );
		}

		public virtual void RemoveNode( INode node )
		{
			compImpl.RemoveNode( node );
		}

		public virtual void RemoveAllNodes()
		{
			compImpl.RemoveAllNodes();
		}

		public virtual int ThreadID
		{
			get { return compImpl.ThreadID; }
		}
		#endregion

		#region Event Handling
		protected override void OnPaint( PaintEventArgs e )
		{
			base.OnPaint ( e );

			Graphics g = e.Graphics;
			g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

			if ( NeedsCalculation )
			{ 
				// The returned size is discarded; only the layout work done for ClientSize matters
				// here.
				Calculate( g, ClientSize );
				// Only the local flag is cleared, so NeedsCalculation stays true while the artist
				// still reports it, and the next paint calculates again.
				needsCalc = false;
			}

			Draw( g );
		}

		protected override void OnResize( EventArgs e )
		{
			SetRedraw();
			base.OnResize (e);
		}
		#endregion

		#region State
		public virtual bool NeedsCalculation
		{
			get 
			{ 
				return needsCalc ||
					((artist != null) && artist.NeedsCalculation); 
			}
			set { needsCalc = value; }
		}

		public virtual Size ViewSize
		{
			get { return ClientSize; }
		}
		#endregion
 
		#region Callbacks
		public virtual Size Calculate( Graphics g, Size available )
		{
			if ( artist != null )
			{
				Size size = artist.Calculate( g, available );

				return size;
			}
			 
			// Without an artist, the whole available size is reported as used.
			return available;
		}

		public virtual void Draw( Graphics g )
		{
			if ( artist != null )
				artist.Draw( g );
		}

		public virtual void DrawThumbnail( Graphics g, Rectangle rect )
		{
			if ( artist != null )
				artist.DrawThumbnail( g, rect );
		}

		public virtual void SetRedraw()
		{
			needsCalc = true;

			// A hidden control only has the flag set; it lays out on its first paint after
			// becoming visible.
			if ( Visible )
				Invalidate();
		}

		public virtual void Cycle()
		{
			// Example: with lastRedrawCycleTime 1000 and Timer.AgeMS 1030, the difference of 30 is
			// below 50 and Cycle returns; at 1050 it proceeds.
			if ( (Timer.AgeMS - lastRedrawCycleTime) < 50.0 )
				return;

			if (  (artist != null) && (artist.NeedsCalculation) )
			{
				// The timestamp moves only when a redraw is requested, so an idle artist is
				// checked again on every call.
				lastRedrawCycleTime = Timer.AgeMS;
				SetRedraw();
			}
		}
		#endregion

		#region Artist Support
		public IArtist Artist
		{
			set { artist = value; }
			get { return artist; }
		}
		#endregion
	}
}
