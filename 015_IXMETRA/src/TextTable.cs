/*
 * Lays out and draws a grid of text cells with GDI+: a title row above numbered data rows, with
 * columns sized from sample strings. After columns are added, Calculate measures the font's space
 * width and line height and gives each column its width and left offset. Only then do
 * DrawBackground, DrawTitle, Draw and GetRectangle place things correctly. A font change needs
 * Calculate again, since all sizes were measured with the old font.
 */
using System;
using System.Drawing;
using System.Collections.Generic;

namespace IXMETRA
{
	public class TextTable
	{
		public enum Align { Left, Right, Centre, Decimal, Point }

		/// <summary>
		/// Width is the wider of Title and the Sizeor sample, and the data anchor is placed as if
		/// Sizeor itself were drawn.
		/// </summary>
		public class Column
		{
			public string Title;
			public string Sizeor;
			public string Format;
			public Align  Alignment;
			public double Width;
			/// <summary>
			/// TitleOffset is the title's x position. DataOffset is the x of the alignment anchor
			/// (left edge, right edge, centre or point), and Draw shifts each value from it.
			/// </summary>
			public double TitleOffset;
			public double DataOffset;

			private double offset;
			/// <summary>
			/// margin is a percentage of Width taken off the left of the data area before the
			/// sample is centred in the rest.
			/// </summary>
			private double margin;

			public Column(string _title, string _sizeor, string _format, Align _align, double _margin)
			{
				Title = _title; Sizeor = _sizeor;
				Format = _format;
				Alignment = _align; offset = 0.00; margin = _margin;
				Width = 0.00;
			}

			public void Calculate(Graphics g, Font font)
			{
				double sizeTitle = g.MeasureString(Title,  font).Width;
				double sizeSizeor  = g.MeasureString(Sizeor, font).Width;
				Width = (sizeTitle>sizeSizeor) ? sizeTitle : sizeSizeor;

				double margins = Width * margin * 0.01;
				double inner   = Width - margins;
				TitleOffset = 0.50 * (Width - sizeTitle);
				// Example: Width 100, margin 10 and a sample 60 wide give margins 10 and inner 90,
				// so the sample's left edge sits at 10 + 15 = 25. Right alignment moves the anchor
				// to its right edge at 85.
				DataOffset  = margins + 0.50 * (inner - sizeSizeor);
				switch (Alignment)
				{
					case Align.Right:   DataOffset += sizeSizeor;           break;
					case Align.Centre:  DataOffset += 0.50*sizeSizeor;      break;
					case Align.Decimal:
					case Align.Point:   DataOffset += PointOffset(Sizeor, g, font);  break;
					default: break;
				}
			}

			public void Draw(Graphics g, Font font, Brush brush, double y, object _object)
			{
				// Subtracting the value's width, half-width or width up to its point puts that
				// part on the anchor. With Right alignment, a 40-wide value at anchor 85 is drawn
				// from 45.
				string text = String.Format(Format, _object);
				double shift = 0;
				switch (Alignment)
				{
					case Align.Right:   SizeF size = g.MeasureString(text, font);
										 shift = -size.Width;                break;
					case Align.Centre:  shift = -0.5 * g.MeasureString(text, font).Width;  break;
					case Align.Decimal:
					case Align.Point:   shift = -PointOffset(text, g, font); break;
					default: break;
				}
				g.DrawString(text, font, brush, (float)(DataOffset+shift), (float)y);
			}

			/// <summary>
			/// The setter adds to both offsets rather than replacing them, so it must be set once
			/// after each Column.Calculate, which rewrites them. The getter returns only the last
			/// value set.
			/// </summary>
			public double Offset { set { offset = value; TitleOffset += offset; DataOffset += offset; } get { return offset; } }
			public float  TitleOffsetF { get { return (float)TitleOffset; } }
			public float  OffsetF      { get { return (float)Offset;      } }
		}


		private float            fontSize;
		private string           fontFace;
		private GraphicsUnit     fontUnit;
		private Font             font;

		private List<Column> columns;
		private double width, height, textDrop, gap;
		private IColour foreColour, backColour, gridColour;


		/// <summary>
		/// fontSize and fontUnit are set before FontFace because assigning FontFace builds the Font
		/// from them; until then font is null.
		/// </summary>
		public TextTable()
		{
			columns = new List<Column>();
			fontSize    = 12.0f;
			fontUnit    = GraphicsUnit.Point;
			FontFace    = "Arial";
			foreColour  = Colour.Black;
			backColour  = Colour.White;
			gridColour  = Colour.Black;
			width = height = gap = textDrop = 0.00;
		}

		// -----------------------------------------------------------------------
		// Managing Columns
		// -----------------------------------------------------------------------

		public void AddColumn(string title, string sizeor)
		{
			AddColumn(title, sizeor, "{0}", Align.Left, 0.0);
		}

		public void AddColumn(string title, string sizeor, Align align)
		{
			AddColumn(title, sizeor, "{0}", align, 0.0);
		}

		public void AddColumn(string title, string sizeor, string format)
		{
			AddColumn(title, sizeor, format, Align.Left, 0.0);
		}

		public void AddColumn(string title, string sizeor, string format, Align align)
		{
			AddColumn(title, sizeor, format, align, 0.0);
		}

		public void AddColumn(string title, string sizeor, string format, Align align, double marginPC)
		{
			columns.Add(new Column(title, sizeor, format, align, marginPC));
		}


		// -----------------------------------------------------------------------
		// Calculations
		// -----------------------------------------------------------------------
		public void Calculate(Graphics g)
		{
			// The space width becomes the gap on each side of a column, and the row height is the
			// line height plus textDrop.
			SizeF sa = g.MeasureString(" ", font);
			textDrop = 2.0;
			gap      = sa.Width;
			height   = sa.Height + textDrop;
			foreach(Column column in columns) column.Calculate(g, font);
			// Add the gap before and after each Column (yes, "after" != gap*(count-1)
			width = 0.0;
			// Each column gets a gap on both sides, so neighbours are 2*gap apart. Example: widths
			// 50 and 30 with gap 4 give offsets 4 and 62 and a total width of 96.
			int k = columns.Count;
			for(int n=0; n<k; n++)
			{
				Column column = columns[n];
				width += gap;
				column.Offset = width;
				width += column.Width;
				width += gap;
			}
		}

		// -----------------------------------------------------------------------
		// Drawing
		// -----------------------------------------------------------------------
		public void DrawBackground(Graphics g, int nRow)
		{
			DrawBackground(g, nRow, true);
		}

		public void DrawBackground(Graphics g, int nRow, bool andFill)
		{
			// Covers the title row plus nRow data rows.
			float fh = (float)( (nRow+1)*height );
			float fw = (float)width;
			if(andFill)
			{
				g.FillRectangle(backColour.Brush, 0, 0, fw, fh);
			}

			int  w = fw.ClosestInt();
			foreach(Column col in columns)
			{
				// Vertical lines sit at each column's left band edge, Offset minus gap; the right
				// border is drawn separately at the full width.
				float offset = (float)(col.Offset - gap);
				g.DrawLine(foreColour.Pen, offset.ClosestInt(), 0, offset.ClosestInt(), fh.ClosestInt());
			}
			g.DrawLine(foreColour.Pen, fw, 0f, w, fh);

			// nRow+2 horizontal lines: the top edge, one under the title and one under each data
			// row.
			for(int i=0; i<=nRow+1; i++)
			{
				double y = i*height;
				g.DrawLine(foreColour.Pen, 0, y.ClosestInt(), w, y.ClosestInt());
			}
		}

		public void DrawTitle(Graphics g)
		{
			foreach(Column col in columns)
			{
				g.DrawString(col.Title, font, foreColour.Brush, col.TitleOffsetF, (float)textDrop);
			}
		}


		/// <summary>
		/// row 0 is the first data row, one row below the title; textDrop lowers the text from the
		/// line above.
		/// </summary>
		public void Draw(Graphics g, int row, int col, object _object)
		{
			float y = (float)((row+1)*height + textDrop);
			columns[col].Draw(g, font, foreColour.Brush, y, _object);
		}

		public void Draw(Graphics g, int row, int col, object _object, IColour fore, IColour back)
		{
			// The fill uses GetRectangle, which stays inside the grid lines; a null fore falls
			// back to the table's colour.
			if(back!=null)
			{
				Rectangle r = GetRectangle(row, col);
				g.FillRectangle(back.Brush, r);
			}
			IColour c = (fore==null) ? foreColour : fore;
			float y = (float)((row+1)*height + textDrop);
			columns[col].Draw(g, font, c.Brush, y, _object);
		}

		public IColour ForeColour { set { foreColour = value; } get { return foreColour; } }
		public IColour BackColour { set { backColour = value; } get { return backColour; } }
		public IColour GridColour { set { gridColour = value; } get { return gridColour; } }


		/// <summary>
		/// Each font setter rebuilds the Font only when the value actually changes.
		/// </summary>
		public void SetFontUnit(System.Drawing.GraphicsUnit _fontUnit)
		{
			if(fontUnit==_fontUnit) return;
			fontUnit = _fontUnit;
			font = new Font(fontFace, fontSize, FontStyle.Regular, fontUnit);
		}

		public void SetFontSize(float _fontSize)
		{
			// Sizes below 1 are raised to 1.
			if(_fontSize<1.0f) _fontSize = 1.0f;
			if(fontSize==_fontSize) return;
			fontSize = _fontSize;
			font = new Font(fontFace, fontSize, FontStyle.Regular, fontUnit);
		}

		public void SetFontFace(string _fontFace)
		{
			if(fontFace==_fontFace) return;
			fontFace = _fontFace;
			font = new Font(fontFace, fontSize, FontStyle.Regular, fontUnit);
		}

		/// <summary>
		/// Returns 0.8 of the font size scaled by the family's ascent over its em height.
		/// SetCharacterHeight applies the inverse with 1.25 = 1/0.8, so setting then reading gives
		/// the value back. Example: with ascent/em 0.9, a value of 9 gives font size 12.5, and
		/// 12.5*0.8*0.9 = 9.
		/// </summary>
		private double GetCharacterHeight()
		{
			// http://stackoverflow.com/questions/1806993/why-does-graphics-measurestring-return-a-higher-than-expected-height-value?lq=1
			FontFamily family = font.FontFamily;
			int lineSpacing   = family.GetEmHeight(FontStyle.Regular);
			int ascent        = family.GetCellAscent(FontStyle.Regular);
			double percentage = 0.8 * ascent / lineSpacing;
			double height     = fontSize * percentage;
			return height;
		}

		private void SetCharacterHeight(double value)
		{
			FontFamily family = font.FontFamily;
			int lineSpacing   = family.GetEmHeight(FontStyle.Regular);
			int ascent        = family.GetCellAscent(FontStyle.Regular);
			double percentage = ((double)ascent) / ((double)lineSpacing);
			double height     = 1.25 * value / percentage;
			SetFontSize((float)height);
		}

		/// <summary>
		/// An out-of-range column gives an empty rectangle, and any negative row means the title
		/// row. The band spans the column plus a gap on each side. It starts one pixel inside the
		/// top and left grid lines and is one pixel smaller, so a fill leaves those lines visible.
		/// </summary>
		public Rectangle GetRectangle(int row, int col)
		{
			if(col<0 || col>=columns.Count) return new Rectangle();
			if(row < 0) row = -1;
			Column column = columns[col];
			double l = column.Offset-gap;
			double r = l + column.Width + 2*gap;
			int x          = l.ClosestInt();
			int width      = r.ClosestInt() - x;
			int yb         = ((row+1)*height).ClosestInt();
			int h          = ((row+2)*height).ClosestInt() - yb;
			return new Rectangle(x+1, yb+1, width-1, h-1);
		}

		/// <summary>
		/// Height of the title row and nRow data rows, plus textDrop.
		/// </summary>
		public double FullHeight(int nRow) { return (nRow+1)*height + textDrop; }

		public float FontSize     { get { return fontSize;     } set { SetFontSize(value); } }
		public string FontFace    { get { return fontFace; } set { SetFontFace(value); } }
		public GraphicsUnit FontUnit { get { return fontUnit; } set { SetFontUnit(value); } }
		public Font Font { get { return font; } }
		public double CharacterHeight { get { return GetCharacterHeight(); } set { SetCharacterHeight(value); } }
		public int Count { get { return columns.Count; } }
		public Column this[int i] { get { return columns[i]; } }
		public double  Width   { get { return width;  } }
		public double  Height  { get { return height; } }
		public float   WidthF  { get { return (float)width; } }
		public float   HeightF { get { return (float)height; } }
		public double  Gap { get { return gap; } }

		/// <summary>
		/// Measures the text up to its last '.', or if there is none, up to just after its last
		/// digit. So '12.5' measures '12' and '42 kg' measures '42'; with neither, the whole text
		/// is measured. Decimal and Point alignment share this.
		/// </summary>
		private static double PointOffset(string text, Graphics g, Font font)
		{
			string temp = text;
			int cutoffDot = text.LastIndexOf('.');
			if (cutoffDot<0)
			{
				char[] numbers = new char[10] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };
				int cutoffNumber = text.LastIndexOfAny(numbers);
				if (cutoffNumber>=0) cutoffDot = cutoffNumber+1;
			}
			if (cutoffDot >0) temp = text.Substring(0, cutoffDot);
			return g.MeasureString(temp, font).Width;
		}

	}
}
