using System;

namespace Dravonix.Work
{
  /// <summary>
  /// Manages the time synchronisation of the program, presenting a synchronised application time.
  /// </summary>
  public static class TimeManager
  {
    /// <summary>
    /// The current offset between the system clock and GPS time.
    /// </summary>
    private static TimeSpan offset;

    /// <summary>
    /// Initializes this instance.
    /// </summary>
    public static void Initialise()
    {
      offset = TimeSpan.FromSeconds(0);
    }

    /// <summary>
    /// Updates the clock from a given time.
    /// </summary>
    /// <param name="time">The time provided by GPS.</param>
    public static void Update(DateTime time)
    {
      // Offset is system time minus GPS time; for example a system clock 2 s ahead gives +2 s, and
      // UTCNow subtracts it.
      offset = DateTime.UtcNow - time;
    }

    /// <summary>
    /// Gets the current application time, in UTC.
    /// </summary>
    /// <remarks>Although the result is in UTC, the first GPS value has implicitly changed
    /// the timezone of the clock.</remarks>
    /// <value>The current application time.</value>
    public static DateTime UTCNow
    {
      get
      {
        // Before any Update, the offset is zero and this equals the system clock.
        return DateTime.UtcNow - offset;
      }
    }

  }
}
