/*
 * Holds one VTG course-and-speed reading and converts it in both directions between telegram items
 * and properties. Builder.Construct reads numbers at items 0, 2, 4 and 6 and fills the message;
 * each property setter also raises its has-flag, so a field counts as present only once something
 * assigns it. CreateTelegram writes eight items back, leaving an item empty where its flag is
 * clear, and appends the mode only when one is set. COGDP and SpeedDP carry the decimal places
 * taken from the received items into the written text.
 */
using System;
using System.Globalization;
using System.Text;

namespace IXMETRA.IO.NMEA
{
   /// <summary>
   /// VTG sentence: course over ground (true and magnetic, degrees) and speed over ground (knots
   /// and km/h), with the optional mode letter. Each part has a has-flag.
   /// </summary>
   public class VTGMessage : IMessage
   {
      public static string Name = "VTG";

      public int COGDP = 1;
      public int SpeedDP = 2;

      string talker;
      bool hasCOG;
      double cog;
      bool hasMagnetic;
      double magnetic;
      bool hasKnots;
      double knots;
      bool hasKMH;
      double kmh;
      bool hasMode;
      string mode;

      public VTGMessage()
      {
         Reset();
      }

      public VTGMessage(VTGMessage message)
      {
         Copy(message);
      }

      public VTGMessage Clone()
      {
         return new VTGMessage(this);
      }

      public void Reset()
      {
         talker = string.Empty;
         // Reset also restores COGDP and SpeedDP to 1 and 2, because they are public and Copy or
         // Construct may have changed them.
         hasCOG = hasMagnetic = hasKnots = hasKMH = hasMode = false;
         cog = magnetic = knots = kmh = 0;
         mode = string.Empty;
         COGDP = 1;
         SpeedDP = 2;
      }

      public void Copy(VTGMessage vtg)
      {
         talker = vtg.talker;
         hasCOG = vtg.hasCOG; cog = vtg.cog;
         hasMagnetic = vtg.hasMagnetic; magnetic = vtg.magnetic;
         hasKnots = vtg.hasKnots; knots = vtg.knots;
         hasKMH = vtg.hasKMH; kmh = vtg.kmh;
         hasMode = vtg.hasMode; mode = vtg.mode;
         COGDP = vtg.COGDP; SpeedDP = vtg.SpeedDP;
      }

      public virtual string Talker
      {
         get { return talker; }
         set { talker = value; }
      }

      public virtual string Type
      {
         get { return Name; }
      }

      /// <summary>
      /// True course over ground, degrees.
      /// </summary>
      public bool HasCOG { get { return hasCOG; } }
      public double COG { get { return cog; } set { cog = value; hasCOG = true; } }

      public bool HasMagnetic { get { return hasMagnetic; } }
      public double Magnetic { get { return magnetic; } set { magnetic = value; hasMagnetic = true; } }

      public bool HasKnots { get { return hasKnots; } }
      public double Knots { get { return knots; } set { knots = value; hasKnots = true; } }

      public bool HasKMH { get { return hasKMH; } }
      public double KMH { get { return kmh; } set { kmh = value; hasKMH = true; } }

      public bool HasMode { get { return hasMode; } }
      public string Mode { get { return mode; } set { mode = value; hasMode = true; } }

      public override string ToString()
      {
         var bob = new StringBuilder();
         // Only true course and the two speeds appear here, and each is skipped when its flag is
         // clear.
         if (hasCOG)
            bob.Append(string.Format(CultureInfo.InvariantCulture, "{0}°T ", cog));
         if (hasKnots)
            bob.Append(string.Format(CultureInfo.InvariantCulture, "{0}kn ", knots));
         if (hasKMH)
            bob.Append(string.Format(CultureInfo.InvariantCulture, "{0}km/h ", kmh));
         return bob.ToString().Trim();
      }

      static string Fixed(double value, int dp)
      {
         // A negative dp is clamped to zero, so Fixed(5.6, -1) gives "6" and Fixed(5, 2) gives
         // "5.00".
         return value.ToString("F" + Math.Max(0, dp), CultureInfo.InvariantCulture);
      }

      public virtual Telegram CreateTelegram()
      {
         var telegram = new Telegram(Type, Talker, string.Empty);

         // The magnetic course is also written with COGDP, and km/h with SpeedDP.
         if (hasCOG) telegram.AddItem(Fixed(cog, COGDP)); else telegram.AddEmptyItem();
         telegram.AddItem("T");
         if (hasMagnetic) telegram.AddItem(Fixed(magnetic, COGDP)); else telegram.AddEmptyItem();
         telegram.AddItem("M");
         if (hasKnots) telegram.AddItem(Fixed(knots, SpeedDP)); else telegram.AddEmptyItem();
         telegram.AddItem("N");
         if (hasKMH) telegram.AddItem(Fixed(kmh, SpeedDP)); else telegram.AddEmptyItem();
         telegram.AddItem("K");
         if (hasMode) telegram.AddItem(mode);

         return telegram;
      }

      public class Builder : IMessageBuilder
      {
         public Builder()
         {
         }

         public virtual bool Accepts(string type)
         {
            // The third argument makes the compare ignore case, so "vtg" is accepted as well.
            return 0 == string.Compare(type, VTGMessage.Name, true);
         }

         /// <summary>
         /// Reads the NMEA 2.3 layout (value and unit letter pairs, then the optional mode). A
         /// speed given in only one unit is converted to the other (1 kn = 1.852 km/h).
         /// </summary>
         public virtual IMessage Construct(Telegram telegram)
         {
            // With fewer than eight items, null makes the parser fall back to a plain Message that
            // keeps the telegram.
            if (telegram.NmrItem < 8)
               return null;

            VTGMessage vtg = new VTGMessage();
            vtg.Talker = telegram.Talker;

            // An empty item leaves the flag clear, but any other non-numeric text rejects the
            // whole sentence. The unit letters at items 1, 3, 5 and 7 are not checked.
            if (telegram.OKForNumber(0))
            {
               vtg.COG = telegram.GetNumber(0);
               vtg.COGDP = telegram[0].DP;
            }
            else if (!telegram.IsEmpty(0))
               return null;

            if (telegram.OKForNumber(2))
               vtg.Magnetic = telegram.GetNumber(2);
            else if (!telegram.IsEmpty(2))
               return null;

            if (telegram.OKForNumber(4))
            {
               vtg.Knots = telegram.GetNumber(4);
               vtg.SpeedDP = telegram[4].DP;
            }
            else if (!telegram.IsEmpty(4))
               return null;

            if (telegram.OKForNumber(6))
               vtg.KMH = telegram.GetNumber(6);
            else if (!telegram.IsEmpty(6))
               return null;

            // This runs only when exactly one speed was given. For example, 10 knots yields 18.52
            // km/h. When both speeds are present, neither is changed, even if they disagree.
            if (vtg.HasKnots && !vtg.HasKMH)
               vtg.KMH = vtg.Knots * 1.852;
            else if (vtg.HasKMH && !vtg.HasKnots)
               vtg.Knots = vtg.KMH / 1.852;

            // The mode is read only when a ninth item exists and passes OKForText.
            if (telegram.OKForText(8))
               vtg.Mode = telegram.GetText(8);

            return vtg;
         }
      }
   }
}
