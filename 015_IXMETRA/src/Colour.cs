/*
 * Provides named colours that make their GDI+ pens and brush on first request and then keep
 * reusing them. PenList caches one pen per thickness under a lock, and each Colour hands out its
 * solid pen, dotted pen, brush and a PenList of thick pens. Static standard colours plus
 * ColourList let callers look a colour up by ARGB value and get the shared named instance back.
 * ColourPointer forwards every colour member to a Reference that can be swapped, which redirects
 * all its users at once.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace IXMETRA
{
   /// <summary>
   /// Pens of one colour by thickness in pixels, made when first asked for.
   /// </summary>
   public class PenList : IPenList
   {
      private readonly Color colour;
      /// <summary>
      /// Keyed by pixel thickness; each pen, once made, is kept and returned again for the same
      /// thickness.
      /// </summary>
      private readonly Dictionary<int, Pen> pens = new Dictionary<int, Pen>();

      public PenList(Color _colour)
      {
         colour = _colour;
      }

      public Pen this[int thickness]
      {
         get
         {
            // The lock makes lookup-and-add one step, so two threads asking for the same thickness
            // cannot both call Add, which would throw on the duplicate key.
            lock (pens)
            {
               Pen pen;
               if (!pens.TryGetValue(thickness, out pen))
               {
                  // The thickness becomes the pen width, e.g. this[3] gives a 3-pixel pen.
                  pen = new Pen(colour, thickness);
                  pens.Add(thickness, pen);
               }
               return pen;
            }
         }
      }
   }

   /// <summary>
   /// A named colour with its pens and brush.
   /// </summary>
   public class Colour : IColour
   {
      private readonly string name;
      private readonly Color colour;
      private Pen pen;
      private Pen dottedPen;
      private Brush brush;
      private PenList thickPen;

      public Colour(string _name, Color _colour)
      {
         name = _name;
         colour = _colour;
      }

      /// <summary>
      /// A plain Colour always reports 0; non-zero idents come only from ColourPointer.
      /// </summary>
      public int Ident { get { return 0; } }
      public string Name { get { return name; } }
      public Color TheColour { get { return colour; } }

      public Pen Pen
      {
         get
         {
            // The pen is made on first use and the same object is returned afterwards.
            if (pen == null) pen = new Pen(colour);
            return pen;
         }
      }

      public Pen DottedPen
      {
         get
         {
            if (dottedPen == null)
            {
               dottedPen = new Pen(colour);
               dottedPen.DashStyle = DashStyle.Dot;
            }
            return dottedPen;
         }
      }

      public Brush Brush
      {
         get
         {
            if (brush == null) brush = new SolidBrush(colour);
            return brush;
         }
      }

      /// <summary>The RGB complement.</summary>
      public IColour Inverse
      {
         // Alpha and name are kept and each RGB channel is complemented, e.g. (255, 200, 0)
         // becomes (0, 55, 255).
         get { return new Colour(name, Color.FromArgb(colour.A, 255 - colour.R, 255 - colour.G, 255 - colour.B)); }
      }

      /// <summary>Black or white, whichever shows better against this colour.</summary>
      public IColour StandOut
      {
         // GetBrightness is HSL lightness from 0 to 1. Yellow (255, 255, 0) gives exactly 0.5,
         // which is not above 0.5, so it gets White.
         get { return colour.GetBrightness() > 0.5f ? Black : White; }
      }

      public IPenList ThickPen
      {
         get
         {
            if (thickPen == null) thickPen = new PenList(colour);
            return thickPen;
         }
      }

      public bool IsTheSameAs(IColour other)
      {
         // Compares ARGB integers, so names are ignored and alpha must match too; null gives
         // false.
         return other != null && other.TheColour.ToArgb() == colour.ToArgb();
      }

      public override string ToString() { return name; }

      /// <summary>
      /// A blend of two colours: fraction 0 gives the first, 1 the second.
      /// </summary>
      public static IColour Mix(IColour one, IColour two, double fraction)
      {
         Color a = one.TheColour;
         Color b = two.TheColour;
         // Linear blend per channel, rounded with Math.Round's round-half-to-even. For example, 0
         // and 255 at fraction 0.5 give 127.5, which rounds to 128. A fraction outside 0 to 1 can
         // push a channel out of range, and FromArgb then throws.
         Func<int, int, int> blend = (x, y) => (int)Math.Round(x + (y - x) * fraction);
         Color mixed = Color.FromArgb(blend(a.A, b.A), blend(a.R, b.R), blend(a.G, b.G), blend(a.B, b.B));
         // The new name joins both names, e.g. "Black/White".
         return new Colour(one.Name + "/" + two.Name, mixed);
      }

      /// <summary>The standard colour of that value, or a new unnamed one.</summary>
      public static IColour ObtainColour(Color colour)
      {
         // A value that matches a standard colour returns that shared instance, with its
         // already-made pens.
         int index = Standard.Find(colour);
         if (index >= 0) return Standard[index];
         // Unmatched values get an empty name.
         return new Colour(string.Empty, colour);
      }

      /// <summary>
      /// Static readonly fields initialise in textual order, so these must stay above Standard, or
      /// Standard would capture nulls.
      /// </summary>
      public static readonly IColour Black = new Colour("Black", Color.Black);
      public static readonly IColour White = new Colour("White", Color.White);
      public static readonly IColour Red = new Colour("Red", Color.Red);
      public static readonly IColour Green = new Colour("Green", Color.Green);
      public static readonly IColour Yellow = new Colour("Yellow", Color.Yellow);
      public static readonly IColour Grey = new Colour("Grey", Color.Gray);
      public static readonly IColour Maroon = new Colour("Maroon", Color.Maroon);
      /// <summary>
      /// Control is not in Standard, so ObtainColour never returns this instance.
      /// </summary>
      public static readonly IColour Control = new Colour("Control", SystemColors.Control);

      /// <summary>The named standard colours.</summary>
      public static readonly ColourList Standard = new ColourList(Black, White, Red, Green, Yellow, Grey, Maroon);

      /// <summary>A fixed list of colours, searchable by colour value.</summary>
      public class ColourList
      {
         private readonly IColour[] colours;

         public ColourList(params IColour[] _colours)
         {
            colours = _colours;
         }

         public IColour this[int index] { get { return colours[index]; } }

         /// <summary>Index of the entry with that colour value, or -1.</summary>
         public int Find(Color colour)
         {
            for (int i = 0; i < colours.Length; i++)
            {
               // The first entry whose ARGB value matches wins.
               if (colours[i].TheColour.ToArgb() == colour.ToArgb()) return i;
            }
            return -1;
         }
      }
   }

   /// <summary>
   /// A named colour that stands for another: every colour property reads through Reference,
   /// which a subclass may change (day and night colours).
   /// </summary>
   public abstract class ColourPointer : IColour
   {
      private readonly int ident;
      private readonly string name;
      /// <summary>
      /// Not readonly: changing it through Reference redirects every member below at once.
      /// </summary>
      private IColour reference;

      protected ColourPointer(int _ident, string _name, IColour _reference)
      {
         ident = _ident;
         name = _name;
         reference = _reference;
      }

      public IColour Reference
      {
         get { return reference; }
         set { reference = value; }
      }

      public int Ident { get { return ident; } }
      public string Name { get { return name; } }
      /// <summary>
      /// Each member reads reference at call time, so it must not be null.
      /// </summary>
      public Color TheColour { get { return reference.TheColour; } }
      public Pen Pen { get { return reference.Pen; } }
      public Pen DottedPen { get { return reference.DottedPen; } }
      public Brush Brush { get { return reference.Brush; } }
      public IColour Inverse { get { return reference.Inverse; } }
      public IColour StandOut { get { return reference.StandOut; } }
      public IPenList ThickPen { get { return reference.ThickPen; } }

      public bool IsTheSameAs(IColour other)
      {
         // Compares against the colour currently referenced, not one fixed when this pointer was
         // made.
         return reference.IsTheSameAs(other);
      }

      /// <summary>
      /// Returns this pointer's own name, not the name of the colour it refers to.
      /// </summary>
      public override string ToString() { return name; }
   }
}
