using System;
using System.Diagnostics;

namespace IXMETRA
{
  /// <summary>
  /// Represents an Stopwatch controlling a timer.
  /// </summary>
  public class WatchTimer : ITimeSource
  {
    Stopwatch watch;
    double msOffset;


    public WatchTimer()
    {
      watch = new Stopwatch();

      // Now mark our start time

      watch.Start();

      // At this time, the stopwatch says ...
      TimeSpan ms = DateTime.Now - Timer.StartTime;

      this.msOffset = Math.Round(ms.TotalMilliseconds, MidpointRounding.AwayFromZero);
    }

    /// <summary>
    /// Install our timer
    /// </summary>
    public static void Install()
    {
      WatchTimer time = new WatchTimer();

      Timer.SetTimeSource(time);
    }



    #region ITimeSource Members

    /// <summary>
    /// Returns the number of milliseconds since the operating system last powered on.
    /// </summary>
    public double AgeMS { get { return this.msOffset + watch.ElapsedMilliseconds; } }


    public DateTime Now
    {
      get { return ConvertToDateTime(AgeMS); }
    }


    /// <summary>
    /// Convert milliseconds since operating system started to DateTime.
    /// </summary>
    public DateTime ConvertToDateTime(double ageMS)
    {
      return Timer.StartTime + TimeSpan.FromMilliseconds(ageMS);
    }

    /// <summary>
    /// Convert a local time to milliseconds since the operating system last started.
    /// </summary>
    public double ConvertToMS(DateTime when)
    {
      return Math.Round((when - Timer.StartTime).TotalMilliseconds, MidpointRounding.AwayFromZero);
    }


    /// <summary>
    /// This source never performs a fit, so diagnostics subscribers are ignored.
    /// </summary>
    public event EventHandler CalcInfo
    {
      add {  }
      remove{  } 
    }

    #endregion
  }


}
