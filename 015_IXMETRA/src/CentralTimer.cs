using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.IO;

namespace IXMETRA
{
  /// <summary>
  /// Producer of timing information to a Timer thgat performs software interpolation over samples.
  /// </summary>
  public class CentralTimer : ITimeSource
  {
    /// <summary>
    /// Amount of epoch history to keep
    /// </summary>
    private const int MaxEpoch = 101;

    /// <summary>
    /// Spacing between validating samples in the first epoch.
    /// </summary>
    private const int EpochSep = 10 * 1000;

    public static bool WithDiagnostics = false;

    public interface IAdjust
    {
      double Adjust(double msAge);
    }

    public struct CalcResult
    {
      double percent;
      int nEpoch;
      double interval;
      double drift;
      double offset;

      double rms;
      double minR;
      double maxR;


      public CalcResult(double _percent, int _nEpoch, double _interval, double _drift, double _offset, double _rms, double _minR, double _maxR)
      {
        this.percent = _percent;
        this.nEpoch = _nEpoch;
        this.interval = _interval;
        this.drift = _drift;
        this.offset = _offset;
        this.rms = _rms;
        this.minR = _minR;
        this.maxR = _maxR;
      }

      public bool IsComplete { get { return this.percent == 100; } }

      public double Percent { get { return this.percent; } }
      public int NmrEpoch { get { return this.nEpoch; } }
      public double Interval { get { return this.interval; } }

      public double Drift { get { return this.drift; } }
      public double Offset { get { return this.offset; } }

      public double RMS { get { return this.rms; } }
      public double MinR { get { return this.minR; } }
      public double MaxR { get { return this.maxR; } }

      public override string ToString()
      {
        string fmt = @"{7}% {0}-{3}s {1:f8} {2:f5} : {4:f2}[{5}->{6}]";

        return String.Format(fmt, this.nEpoch, this.drift, this.offset, this.interval, this.rms, this.minR, this.maxR, this.percent);
      }
    }

    #region Epoch Class

    /// <summary>
    /// Container for true age versus a validated timer value.  Epochs are kept in a list and, as
    /// they age, are mixed with newer epochs to generate an updated offset and drift.
    /// </summary>
    public class Epoch
    {
      double ageMS;
      double timerMS;
      DateTime when;


      public Epoch(double _ageMS, DateTime _when)
      {
        Set(_ageMS, _when);
      }

      public void Set(double _ageMS, DateTime _when)
      {
        ageMS = _ageMS;
        when = _when;

        timerMS = Math.Round((when - Timer.StartTime).TotalMilliseconds, MidpointRounding.AwayFromZero);
      }

      /// <summary>
      /// The age of the epoch in milliseconds 
      /// </summary>
      public double AgeMS { get { return this.ageMS; } }

      /// <summary>
      /// The number of milliseconds the timer thinks has elapsed.
      /// </summary>
      public double TimerMS { get { return this.timerMS; } }

      /// <summary>
      /// The time under which the epoch was graded.
      /// </summary>
      public DateTime When { get { return this.when; } }
    }

    #endregion

    #region LinearAdjuster Class

    public class LinearAdjuster : IAdjust
    {
      double drift;
      double offset;

      public LinearAdjuster()
      {
        drift = 1.0;
        offset = 0;
      }

      public void Set(double _drift, double _offset)
      {
        this.drift = _drift;
        this.offset = _offset;
      }

      public double Adjust(double msAge)
      {
        return Math.Round(drift * msAge + offset, MidpointRounding.AwayFromZero);
      }
    }
    #endregion

    #region TransitionAdjuster Class
    public class TransitionAdjuster : IAdjust
    {
      double msBefore;
      double msAfter;
      IAdjust before;
      IAdjust after;

      public TransitionAdjuster(IAdjust _before, IAdjust _after)
      {
        before = _before;
        after = _after;
      }

      public void SetTiming(double _msBefore, double msDuration)
      {
        msBefore = _msBefore;
        msAfter = msBefore + msDuration;
      }

      /// <summary>
      /// Perform an adjustment between 'before' and 'after' timer
      /// </summary>
      public double Adjust(double msAge)
      {
        if (msAge <= msBefore)
          return before.Adjust(msAge);

        if (msAge >= msAfter)
          return after.Adjust(msAge);

        double msBeforeVal = before.Adjust(msAge);
        double msAfterVal = after.Adjust(msAge);

        double spendInAfter = (msAge - msBefore) / (msAfter - msBefore);

        // Weighted average
        return Math.Round((1 - spendInAfter) * msBeforeVal + spendInAfter * msAfterVal, MidpointRounding.AwayFromZero);
      }
    }
    #endregion



    #region Class definition

    Stopwatch watch;

    List<Epoch> epochs;

    int nLinear;
    LinearAdjuster linearOne;
    LinearAdjuster linearTwo;
    LinearAdjuster linearThree;
    TransitionAdjuster transOne;
    TransitionAdjuster transTwo;
    TransitionAdjuster transThree;
    IAdjust adjuster;

    EventHandler calcInfo;


    public CentralTimer()
    {
      epochs = new List<Epoch>();
      epochs.Capacity = MaxEpoch;

      // Now mark our start time

      watch = new Stopwatch();
      watch.Start();

      Epoch epoch = new Epoch(0, GetNow());

      epochs.Add(epoch);


      linearOne = new LinearAdjuster();
      // Initially the drift is 1 and the offset maps stopwatch age 0 onto the wall-clock time
      // since Timer.StartTime.
      linearOne.Set(1.0, epoch.TimerMS - epoch.AgeMS);

      linearTwo = new LinearAdjuster();
      linearTwo.Set(1.0, epoch.TimerMS - epoch.AgeMS);

      linearThree = new LinearAdjuster();
      linearThree.Set(1.0, epoch.TimerMS - epoch.AgeMS);

      transOne = new TransitionAdjuster(linearThree, linearOne);
      transTwo = new TransitionAdjuster(linearOne, linearTwo);
      transThree = new TransitionAdjuster(linearTwo, linearThree);

      nLinear = 1;
      // All three linear adjusters start identical, so the first transition yields the same value.
      adjuster = transOne;
    }

    private DateTime GetNow()
    {
      return DateTime.Now;
    }


    /// <summary>
    /// Install a central timer into an entity timer.
    /// </summary>
    /// <param name="timer">The entity timer</param>
    public static void Install(Timer timer)
    {
      CentralTimer timeSource = new CentralTimer();

      timer.AddCycle(new EventHandler(timeSource.Cycle));

      Timer.SetTimeSource(timeSource);
    }

    #region ITimeSource Members

    /// <summary>
    /// Returns the number of milliseconds since the operating system last powered on.
    /// </summary>
    public double AgeMS
    {
      get
      {
        return CalcAgeMS();
      }
    }

    /// <summary>
    /// The entity's current time.
    /// </summary>
    public DateTime Now
    {
      get { return ConvertToDateTime(CalcAgeMS()); }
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
    /// Used for diagnostics, returns information on the timer offset. 
    /// </summary>
    public event EventHandler CalcInfo
    {
      add { this.calcInfo += value; }
      remove { this.calcInfo -= value; }
    }

    #endregion


    /// <summary>
    /// Applies the correct method depending on our position in the lifeline.
    /// </summary>
    private double CalcAgeMS()
    {
      // Age is the stopwatch elapsed time corrected by the current drift/offset fit.
      return this.adjuster.Adjust(watch.ElapsedMilliseconds);
    }

    /// <summary>
    /// Called by our Timer to build our data so we can interpolate
    /// </summary>
    public void Cycle(object sender, EventArgs args)
    {
      // How long the system has been active.
      long ms = watch.ElapsedMilliseconds;

      int nEpoch = epochs.Count;

      //================= CONTROLS HOW OFTEN AGE/TIMER POINTS ARE GENERATED ==================

      int mgnMS = EpochSep;

      bool buildUp = false;

      if (nEpoch < MaxEpoch)
      {
        mgnMS /= 10;
        buildUp = true;
      }

      // Epochs are kept newest-first, so index 0 is the latest sample and the last index is the
      // oldest.
      Epoch latest = this.epochs[0];

      if (ms - latest.AgeMS < mgnMS)
        return;

      DateTime when = GetNow();


      Epoch epoch;

      if (buildUp)
      {
        epoch = new Epoch(ms, when);

      }
      else
      {
        // Once the history is full, the oldest epoch object is reused for the new sample instead
        // of allocating a new one.
        int index = nEpoch - 1;

        epoch = this.epochs[index];
        epoch.Set(ms, when);

        this.epochs.RemoveAt(index);
      }

      this.epochs.Insert(0, epoch);

      // While history is building up, the fit is recomputed every tenth sample. After that it is
      // recomputed on every new sample.
      if (!buildUp || (nEpoch % 10 == 0))
        CalcOffsets();
    }

    private void CalcOffsets()
    {

      // Step 1 : Work out the denominators for the linear regression equation in pieces.

      double sumX = 0;
      double sumXX = 0;
      double sumY = 0;
      double sumXY = 0;

      Epoch zero = epochs[0];

      // Using 10 second epochs for working out drift and offset seems
      // to give overly-smooth results.

      double scale = 0.0001;

      int n = epochs.Count;

      double dx;
      double dy;

      //============= LINEAR REGRESSION OVER EPOCHS =================================

      foreach (CentralTimer.Epoch e in this.epochs)
      {
        dx = scale * (e.AgeMS - zero.AgeMS);
        dy = scale * (e.TimerMS - zero.TimerMS);


        sumX += dx;
        sumXX += dx * dx;
        sumY += dy;
        sumXY += dy * dx;
      }

      // Least-squares slope and intercept of timer time against stopwatch age. D is zero when all
      // ages are equal.
      double D = (sumXX * n - sumX * sumX);
      double m = (n * sumXY - sumX * sumY) / D;
      double c = (sumXX * sumY - sumX * sumXY) / D;

      double M = m;
      // The scaled intercept is restored and shifted back from the newest-epoch origin to absolute
      // ages.
      double C = c * 10000 + zero.TimerMS - m * zero.AgeMS;

      LinearAdjuster fixOne = null;
      TransitionAdjuster transOne = null;

      int b = this.nLinear;

      // Three adjusters rotate. The fit is written into the linear one not currently active, and
      // the transition from the active one to it becomes the adjuster. Time therefore blends
      // toward the new fit and does not jump.
      switch (b)
      {
        case 1:
          fixOne = this.linearTwo;
          transOne = this.transTwo;
          break;

        case 2:
          fixOne = this.linearThree;
          transOne = this.transThree;
          break;

        case 3:
          fixOne = this.linearOne;
          transOne = this.transOne;
          break;
      }

      fixOne.Set(M, C);

      //========= RESIDUAL DIAGNOSTICS - FOR VALIDATION AND DEBUGGING ============

      Epoch last = this.epochs[n - 1];

      double interval = zero.AgeMS - last.AgeMS;
      double rms = 0;
      double rmsx;
      double rmsy;

      double maxR = 0;
      double minR = 0;

      //=========== GENERATE RMS DEVIATIONS ==============

      foreach (Epoch e in this.epochs)
      {
        // Residuals are measured against linearOne specifically, not against the freshly fitted
        // adjuster.
        rmsx = linearOne.Adjust(e.AgeMS);

        rmsy = e.TimerMS - rmsx;

        if (rmsy > maxR) maxR = rmsy;

        if (rmsy < minR) minR = rmsy;

        rms += (rmsy * rmsy);
      }

      // The sum is divided by n - 2 because two parameters were fitted.
      rms = Number.Root(rms / (n - 2));
      //==========================================


      // We want a five-second transition between the two ..
      transOne.SetTiming(zero.AgeMS, 5000);

      this.adjuster = transOne;

      this.nLinear = (this.nLinear % 3) + 1;

      EventHandler ch = this.calcInfo;

      if (ch != null)
      {
        // The percentage reaches 100 when the sampled history spans 10^6 ms.
        double percent = 100.0 * interval / (1000 * 1000);  // 10^6 ms

        CalcResult res = new CalcResult(percent, n, interval / 1000, M, C, rms, minR, maxR);

        ch(this, new ValueArgs<CalcResult>(res));
      }

      if (WithDiagnostics && rms > 10.0)
      {
        // Dump diagnostics
        StringBuilder sb = new StringBuilder();
        sb.Capacity = 10 * 1000;

        sb.AppendFormat("Result: {0:f8} {1:f5} ({2}s)\r\n", M, C, interval / 1000);
        sb.AppendFormat("Stats: RMS {0:f2} [{1}, {2}]\r\n\r\n", rms, minR, maxR);


        foreach (Epoch e in this.epochs)
        {
          rmsx = linearOne.Adjust(e.AgeMS);

          rmsy = e.TimerMS - rmsx;


          sb.AppendFormat("{0}\t{1}\t{2}\t{3}\r\n", e.AgeMS, e.TimerMS, rmsy, e.When);
        }

        Epoch first = epochs[0];
        DateTime firstTime = first.When;

        string file = String.Format("Timer{0:00}{1:00}{2:00}.txt", firstTime.Hour, firstTime.Minute, firstTime.Second);

        File.WriteAllText(@"C:\MDL\" + file, sb.ToString());
      }

    }

    #endregion

  }

}
