using System.Diagnostics;

namespace Lorlerix.API.Tools
{
  /// <summary>
  /// Holds process-wide performance counters in the "Lorlerix" category, one instance per process
  /// name.
  /// </summary>
  public class Counters
  {
    /// <summary>
    /// Counts per-version file clean-up operations
    /// </summary>
    public static PerformanceCounter FileCleanups
    {
      get
      {
        if (fileCleanups == null)
        {
          // Created lazily and writable, with the instance named after the process; the raw value
          // is reset to 0 on first use.
          fileCleanups = new PerformanceCounter("Lorlerix", "FileCleanups", Process.GetCurrentProcess().ProcessName, false);
          fileCleanups.RawValue = 0;
        }
        return fileCleanups;
      }
    }

    /// <summary>
    /// Creating a category usually needs administrative rights; this runs before the first use of
    /// any counter.
    /// </summary>
    static Counters()
    {
      // define LORLERIX categories for our performance monitoring
      if (!PerformanceCounterCategory.Exists("Lorlerix"))
      {
        CounterCreationDataCollection counters = new CounterCreationDataCollection();

        // add a counter for counting our file clean-up operations
        CounterCreationData fileCleanupsCounter = new CounterCreationData();
        fileCleanupsCounter.CounterType = PerformanceCounterType.NumberOfItems32;
        fileCleanupsCounter.CounterName = "FileCleanups";
        fileCleanupsCounter.CounterHelp = "Tracks number of file cleanup operations";
        counters.Add(fileCleanupsCounter);

        // create the category
        PerformanceCounterCategory.Create("Lorlerix", "Tracks number of file cleanup operations",
          PerformanceCounterCategoryType.MultiInstance, counters);
      }

    }

    private static PerformanceCounter fileCleanups;
  }
}
