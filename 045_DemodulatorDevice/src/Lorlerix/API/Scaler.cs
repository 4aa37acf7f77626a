using System;
using System.Drawing;

namespace Lorlerix.API
{
	/// <summary>
	/// The font scaling algorithm for the Global Control Panel, Base Station Control Panel, and Navigation Display Form.
	/// </summary>
	public class Scaler
	{
		#region Interface
		/// <summary>
		/// Refer to these fonts.
		/// </summary>
		public Font ButtonFont
		{
			get				{ return buttonFont; }
		}
		public Font ControlFont
		{
			get				{ return controlFont; }
		}
		public Font OverrideFont
		{
			get { return overrideFont; }
		}
		public float OverrideFontSize
		{
			// Throws if OverrideFontSize is read before it has been set once, since overrideFont
			// starts null.
			get { return overrideFont.SizeInPoints; }
			set
			{
				if (overrideFont == null)
				{
					overrideFont = new Font("Trebuchet", value, FontStyle.Regular, GraphicsUnit.Pixel);
					return;
				}
				// The font is built in pixels but compared to SizeInPoints, so the same value need
				// not match and may rebuild the font.
				if ( value == overrideFont.SizeInPoints )
					return;
				overrideFont = new Font("Trebuchet", value, FontStyle.Regular, GraphicsUnit.Pixel);
			}
		}

		/// <summary>
		/// Set the navigation control font size.
		/// </summary>
		public double NavigationDistance
		{
			set
			{
				if ( navDistance == value )
					return;
				navDistance = value;
				UpdateFont();
			}
		}
		/// <summary>
		/// Set the ui control font size.
		/// </summary>
		public double ControlDistance
		{
			set
			{
				if ( ctrlDistance == value )
					return;
				ctrlDistance = value;
				UpdateFont();
			}
		}

		/// <summary>
		/// Set this value equal to the value indicated by the 'Display Type' selector, previously known as the 'fontSel.value'.
		/// </summary>
		public int TheValue
		{
			set
			{
				if ( theValue == value )
					return;
				theValue=value;
				UpdateFont();
			}
			get
			{
				return theValue;
			}
		}
		/// <summary>
		/// These two members are the only statics. In dynamic instances, set 'Standard.TheValue=1' (or whatever value makes sense)
		/// </summary>
		public static Scaler Standard = new Scaler();

		/// <summary>
		/// Create a 'Standard' object.
		/// </summary>
		public Scaler()
		{
			// Zero differs from every value TheValue is set to below except zero, so the setter
			// normally runs UpdateFont and builds the fonts.
			theValue=0;
			navDistance = 1.0;
			ctrlDistance = 2.0;
			TheValue=12;
		}
		public Scaler(int _value)
		{
			theValue=0;
			navDistance = 1.0;
			ctrlDistance = 2.0;
			TheValue=_value;
		}
		public Scaler(int _value, int _navDistance,int _ctrlDistance)
		{
			theValue=0;
			navDistance = _navDistance;
			ctrlDistance = _ctrlDistance;
			TheValue=_value;
		}
		#endregion


		#region Private parts

		static Scaler()
		{
			if (Standard == null)
				Standard=new Scaler();
		}

		private int theValue;
		private double navDistance;
		private double ctrlDistance;
		
		private Font buttonFont;
		private Font controlFont;
		private Font overrideFont;
		
		private void UpdateFont()
		{
			// The navigation control panel button fonts:
			float navSizeMM	= (float)(1.25 * (navDistance * 3.5));
			// Example: ctrlDistance 2.0 gives 1.25 * 7.0 = 8.75 mm; navDistance 1.0 gives 4.375
			// mm.
			float ctrlSizeMM	= (float)(1.25 * (ctrlDistance * 3.5));
			Font navFont		= new Font("Trebuchet",navSizeMM,FontStyle.Regular, GraphicsUnit.Millimeter);
			
			// Integer division truncates: TheValue 12 gives 8, but TheValue 1 gives 0 and falls
			// back to the millimetre font.
			int	fntSz		= (2*TheValue) / 3;
			
			if (fntSz==0)
			{
				buttonFont	= navFont;
			}
			else
			{
				Font cursFont	= new Font("Trebuchet",fntSz,FontStyle.Regular, GraphicsUnit.Pixel);

				// The control panel button fonts, normalized in pixels:
				if ( cursFont.Height > navFont.Height )
					buttonFont = cursFont;
				else
					buttonFont = navFont;
			}

			// The pixel height of the em square in this font family at this style...
			FontFamily	fontFam	= ButtonFont.FontFamily;
			// The em height and cell ascent are in font design units, so their ratio is the
			// fraction of the em taken by the ascent.
			int			emHt	= fontFam.GetEmHeight(FontStyle.Regular);
			int			ascent	= fontFam.GetCellAscent(FontStyle.Regular);
			double		fract	= (double)ascent/(double)emHt;
			

			// Now, set the control font:
			float ctrlSizeP	= (float)(ctrlSizeMM / fract);
			controlFont		= new Font(fontFam,ctrlSizeP,ButtonFont.Style,GraphicsUnit.Millimeter);
		}

		#endregion
    }
}
