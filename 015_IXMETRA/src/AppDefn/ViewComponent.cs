/*
 * The form counterpart of ControlComponent: it hands node management to a
 * Component.Implementation, and layout and drawing to an optional IArtist. Unlike the control,
 * NeedsCalculation reflects only this form's own flag and not the artist's. SetRedraw always
 * invalidates the child controls as well. Cycle does nothing.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace IXMETRA.AppDefn
{
	/// <summary>
	/// Summary description for ViewComponent.
	/// </summary>
	public class ViewComponent :
		Form,
		IComponent,
		IArtist
	{
		#region Data
		bool needsCalc;
		Component.Implementation compImpl;
		IArtist artist;
		#endregion

		#region Construction
		public ViewComponent( int threadID )
		{
			compImpl = new Component.Implementation( threadID );
			needsCalc = true;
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

			System.Drawing.Graphics g = e.Graphics;

			if( NeedsCalculation )
				Calculate( g, this.ClientSize );
			// Cleared outside the if, so after any paint the flag is false whether or not
			// Calculate ran.
			needsCalc = false;

			Draw( g );
		}

		protected override void OnResize( EventArgs e )
		{
			// SetRedraw runs before the base handler, so layout is already marked stale when
			// Resize subscribers run.
			SetRedraw();
			base.OnResize (e);
		}
		#endregion

		#region State
		public virtual bool NeedsCalculation
		{
			get { return needsCalc; }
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
			// Without an artist the whole available size is reported; OnPaint ignores the result
			// either way.
			return artist != null ? artist.Calculate( g, available ) : available;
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

			// Passing true also invalidates child controls, and there is no Visible check as in
			// the control version.
			Invalidate( true );
		}

		public virtual void Cycle()
		{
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
