using System;

namespace IXMETRA
{
   /// <summary>
   /// A point on the millisecond tick clock (Environment.TickCount). A new tick holds now. Ages
   /// and differences are in whole milliseconds and survive the counter wrapping round.
   /// </summary>
   public class ClockTick
   {
      private int tick;

      public ClockTick()
      {
         tick = Environment.TickCount;
      }

      /// <summary>The tick value held; moving it forward moves the reference point.</summary>
      public int Tick
      {
         get { return tick; }
         set { tick = value; }
      }

      /// <summary>Milliseconds from the held tick to now.</summary>
      public int AgeMS
      {
         get { return unchecked(Environment.TickCount - tick); }
      }

      /// <summary>True once the clock has reached the held tick.</summary>
      public bool HasExpired
      {
         get { return AgeMS >= 0; }
      }

      /// <summary>Sets the held tick, e.g. a tick in the future to expire at.</summary>
      public void Init(int _tick)
      {
         tick = _tick;
      }

      /// <summary>Milliseconds from the second tick to the first.</summary>
      public static int operator -(ClockTick one, ClockTick two)
      {
         return unchecked(one.tick - two.tick);
      }
   }
}
