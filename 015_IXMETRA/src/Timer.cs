using System;
using System.IO;
using System.Threading;
using System.Diagnostics;
using System.Collections.Generic;
using System.Windows.Forms;
using WFTimer = System.Windows.Forms.Timer;
using WPFTimer = System.Windows.Threading.DispatcherTimer;

namespace IXMETRA
{
   /// <summary>
   /// Schedules event handlers to be called on each cycle, after a delay,
   /// periodically, or at a given time.  The timer is driven by calls to
   /// <c>OnTick</c> or <c>Cycle</c> on the thread that owns it.
   /// </summary>
   public class Timer
   {
      /// <summary>
      /// Initializes the timer with empty event lists, owned by the
      /// calling thread.
      /// </summary>
      public Timer()
      {
         events = new List<Event>();
         windows = new List<WindowManager>();
         threadAdd = new List<Event>();
         threadRemove = new List<EventHandler>();
         threadID = Thread.CurrentThread.ManagedThreadId;
      }
   /// <summary>
   /// Function to handle future event scheduling.
   /// </summary>
   /// <param name="msWait">
   /// Waiting delay in milliseconds before the supplied function is called.
   /// </param>
   /// <param name="handler">
   /// Function to which control will be passed at the time period following
   /// specified waiting delay time.
   /// </param>
   public void AddWait(int msWait, EventHandler handler)
   {
      // A wait is a one-shot whose period is the wait. A negative wait gives a negative period,
      // which fires on the next cycle.
      AddRepeat(-1, msWait, 1, handler, null);
   }

   /// <summary>
   /// Function to handle periodic event scheduling.
   /// </summary>
   /// <param name="handler">
   /// Function to which control will be transfered to every cycle iteration.
   /// </param>
   public void AddCycle(EventHandler handler)
   {
      // Period -1 fires every cycle. Count -1 never reaches 0, so it runs until removed.
      AddRepeat(-1, -1, -1, handler, null);
   }
      
   /// <summary>
   /// Function to handle repeated event scheduling.
   /// </summary>
   /// <param name="msPeriod">
   /// Period in milliseconds between calls.</param>
   /// <param name="handler">
   /// Function to which control will be passed at a period specified
   /// by the msPeriod argument.
   /// </param>
   public void AddRepeat(int msPeriod, EventHandler handler)
   {
      // With no wait given, the first call comes one period after registration.
      AddRepeat(-1, msPeriod, -1, handler, null);
   }

   /// <summary>
   /// Function to register an event handler with scheduling to commence
   /// after a waiting delay.
   /// </summary>
   /// <param name="msWait">
   /// Waiting delay in milliseconds before the supplied function is called.
   /// </param>
   /// <param name="msPeriod">
   /// Period in milliseconds between calls.
   /// </param>
   /// <param name="handler">
   /// Function to which control will be passed at each period.
   /// </param>
   public void AddRepeat(int msWait, int msPeriod, EventHandler handler)
   {
      AddRepeat(msWait, msPeriod, -1, handler, null);
   }

   /// <summary>
   /// Function to register an event handler with scheduling to commence and
   /// cease after a precise number of cycles.
   /// </summary>
   /// <param name="msWait">
   /// Waiting delay in milliseconds before the supplied function is called.
   /// </param>
   /// <param name="msPeriod">
   /// Period in milliseconds between calls.
   /// </param>
   /// <param name="nCount">
   /// Number of cycles for which this function will be maintained in the 
   /// timer's event registry.
   /// </param>
   /// <param name="handler">
   /// Function to which control will be passed at each period.
   /// </param>
   public void AddRepeat(int msWait,int msPeriod,int nCount,
                                  EventHandler handler)
   {
      AddRepeat(msWait, msPeriod, nCount, handler, null);
   }

   /// <summary>
   /// Function to register an event handler with scheduling that is
   /// nullified should a given handle be invalidated.
   /// </summary>
   /// <param name="ctrl">
   /// The validating <c>Control</c> handle.
   /// </param>
   /// <param name="msWait">
   /// Waiting delay in milliseconds before the supplied function is called.
   /// </param>
   /// <param name="handler">
   /// Function to which control will be passed after the specified waiting
   /// time, or until the window handle control is destroyed.
   /// </param>
   public void WaitOnWindow(Control ctrl, int msWait, EventHandler handler)
   {
      AddRepeat(-1, msWait, 1, handler, ctrl);
   }

   /// <summary>
   /// Function to register an event handler with scheduling that is
   /// nullified should a given handle be invalidated.
   /// </summary>
   /// <param name="ctrl">
   /// The validating <c>Control</c> handle.
   /// </param>
   /// <param name="handler">
   /// Function to which control will be passed every cycle,
   /// until the window handle control is destroyed.
   /// </param>
   public void CycleOnWindow(Control ctrl, EventHandler handler)
   {
      AddRepeat(-1, -1, -1, handler, ctrl);
   }

   /// <summary>
   /// Function to register an event handler with scheduling that is
   /// nullified should a given handle be invalidated.
   /// </summary>
   /// <param name="ctrl">
   /// The validating <c>Control</c> handle.
   /// </param>
   /// <param name="msPeriod">
   /// Period in milliseconds between calls.
   /// </param>
   /// <param name="handler">
   /// Function to which control will be passed after the specified interval,
   /// or until the window handle control is destroyed.
   /// </param>
   public void RepeatOnWindow(Control ctrl, int msPeriod, EventHandler handler)
   {
      AddRepeat(-1, msPeriod, -1, handler, ctrl);
   }

   /// <summary>
   /// Function to register an event handler with scheduling that is
   /// nullified should a given handle be invalidated.
   /// </summary>
   /// <param name="ctrl">
   /// The validating <c>Control</c> handle.
   /// </param>
   /// <param name="msWait">
   /// Waiting delay in milliseconds before the supplied function is called.
   /// </param>
   /// <param name="msPeriod">
   /// Period in milliseconds between calls.
   /// </param>
   /// <param name="handler">
   /// Function to which control will be passed at a period specified
   /// by the msPeriod argument.
   /// </param>
   public void RepeatOnWindow(Control ctrl,int msWait,int msPeriod,
                              EventHandler handler)
   {
      AddRepeat(msWait, msPeriod, -1, handler, ctrl);
   }

   /// <summary>
   /// Function to register an event handler with scheduling that is
   /// nullified should a given handle be invalidated.
   /// </summary>
   /// <param name="ctrl">
   /// The validating <c>Control</c> handle.
   /// </param>
   /// <param name="msWait">
   /// Waiting delay in milliseconds before the supplied function is called.
   /// </param>
   /// <param name="msPeriod">
   /// Period in milliseconds between calls.
   /// </param>
   /// <param name="nCount">
   /// Number of cycles for which this function will be maintained in the 
   /// timer's event registry.
   /// </param>
   /// <param name="handler">
   /// Function to which control will be passed at each period.
   /// </param>
   public void RepeatOnWindow(Control ctrl,int msWait,int msPeriod,int nCount,
                              EventHandler handler)
   {
      AddRepeat(msWait, msPeriod, nCount, handler, ctrl);
   }

   /// <summary>
   /// Function to register an event handler with scheduling that is
   /// nullified should a given handle be invalidated.
   /// </summary>
   /// <param name="msWait">
   /// Waiting delay in milliseconds before the supplied function is called.
   /// </param>
   /// <param name="msPeriod">
   /// Period in milliseconds between calls.
   /// </param>
   /// <param name="nCount">
   /// Number of cycles for which this function will be maintained in the 
   /// timer's event registry.
   /// </param>
   /// <param name="handler">
   /// Function to which control will be passed at each period.
   /// </param>
   /// <param name="ctrl">
   /// The validating window handle control.
   /// </param>
   public void AddRepeat(int msWait,int msPeriod,int nCount,
                         EventHandler handler, Control ctrl)
   {
      AddRepeat(msWait, msPeriod, nCount, handler, ctrl, false);
   }

   /// <summary>
   /// Registers an event handler with the given schedule.
   /// </summary>
   /// <param name="msWait">
   /// Waiting delay in milliseconds before the supplied function is called.
   /// </param>
   /// <param name="msPeriod">
   /// Period in milliseconds between calls.
   /// </param>
   /// <param name="nCount">
   /// Number of cycles for which this function will be maintained in the 
   /// timer's event registry.
   /// </param>
   /// <param name="handler">
   /// Function to which control will be passed at each period.
   /// </param>
   /// <param name="ctrl">
   /// The validating window handle control.
   /// </param>
   /// <param name="isDialog">
   /// Boolean interlock to block recursive calls while executing a
   /// dialog box event.
   /// </param>
   public void AddRepeat(int msWait, int msPeriod, int nCount,
                         EventHandler handler, Control ctrl, bool isDialog)
   {
      Event ev = new Event(handler, msWait, msPeriod, nCount);
      ev.IsDialog = isDialog;
      // With a control, the event reaches the timer only through WindowManager, once the handle
      // exists.
      if (ctrl != null)
      {
         WindowManager wm = new WindowManager(this, ctrl, ev);
         Monitor.Enter(this);
         try {
            windows.Add(wm);
         }
         finally {
            Monitor.Exit(this);
         }
      }
      else
         AddEvent(ev);
   }

   /// <summary>
   /// Schedules the handler to be called once on the next cycle.
   /// </summary>
   /// <param name="handler">
   /// Function to which control will be passed.
   /// </param>
   public void FireNextCycle(EventHandler handler)
   {
      AddRepeat(-1, -1, 1, handler, null, false);
   }

   /// <summary>
   /// Schedules the handler to be called once on the next cycle, blocking
   /// recursive calls while it runs.
   /// </summary>
   /// <param name="handler">
   /// Function to which control will be passed.
   /// </param>
   public void FireDialogNextCycle(EventHandler handler)
   {
      AddRepeat(-1, -1, 1, handler, null, true);
   }

   /// <summary>
   /// Function to schedule an event to fire once at a specific date and 
   /// time in the future.
   /// </summary>
   /// <param name="when">
   /// The time for future event scheduling.
   /// </param>
   /// <param name="handler">
   /// Function to which control will be passed after the specified time.
   /// </param>
   public void FireAt(DateTime when, EventHandler handler)
   {
      // One fire only. The 1000 ms period is used by FireNow's drift check, not for repeats.
      AddEvent(new Event(handler, when, 1, 1000));
   }

   /// <summary>
   /// Function to schedule an event to fire at an aligned period:
   /// The activation occurs at the next time interval determined by
   /// the period.  For example, if the current system clock is 19:27:32
   /// and the period is 5 seconds, then the event will be scheduled to
   /// fire at 19:27:35.
   /// <para>This is useful for conducting events aligned with even hour
   /// schedules.</para>
   /// </summary>
   /// <param name="interval">
   /// The period elapsed before event reactivates.
   /// </param>
   /// <param name="handler">
   /// Function to fire each time the period has elapsed.
   /// </param>
   public void FireEvery(TimeSpan interval, EventHandler handler)
   {
      int periodMS = Number.ClosestInt(interval.TotalMilliseconds);
      DateTime now = Now;
      TimeSpan dayProgress = now.TimeOfDay;

      double valueMod = Number.Modulo(dayProgress.TotalSeconds,
         interval.TotalSeconds);
      // Aligns to multiples of the interval counted from the start of the current day. At 19:27:32
      // with 5 s, the remainder is 2 s, so nearPast is 19:27:30 and the first fire is 19:27:35.
      // Exactly on a boundary, the first fire is one full interval later.
      DateTime nearPast = now - TimeSpan.FromSeconds(valueMod);
      DateTime firstFire = nearPast + interval;

      // Count -1 repeats indefinitely. Because Fire adds the period to the previous fire time,
      // later fires stay on the same grid.
      AddEvent(new Event(handler, firstFire, -1, periodMS));
   }

   /// <summary>
   /// Call the handler to fire as soon as possible.
   /// </summary>
   /// <param name="handler">
   /// The handler function.
   /// </param>
   public void FireASAP(EventHandler handler)
   {
      if (handler == null)
         return;
      
      // Runs synchronously only when this timer is the one registered for the calling thread.
      // Otherwise it is deferred to this timer's next cycle.
      if (IsCurrent)
      {
         handler(this, EventArgs.Empty);
      }
      else
         FireNextCycle(handler);
   }

   /// <summary>
   /// Reports whether this instance is the current timer on
   /// which the thread is executing.
   /// </summary>
   public bool IsCurrent {
      get {
         Timer current = Current;
         return current != null && current.Equals(this);
      }
   }

   /// <summary>
   /// Removes any event registered to the specified function handler.
   /// </summary>
   /// <param name="handler">
   /// The handler with which an event is associated.
   /// </param>
   public void Remove(EventHandler handler)
   {
      RemoveEvent(handler);
   }

   /// <summary>
   /// Resets a scheduled event to fire after the specified time has elapsed.
   /// </summary>
   /// <param name="handler">
   /// Function handler that has an associated event already registered.
   /// </param>
   /// <param name="dt">
   /// The new waiting period before event will occur.
   /// </param>
   public void SetToFireAfter(EventHandler handler, TimeSpan dt)
   {
      bool found = false;

      // Every matching event already in the live list is rescheduled. Events still queued from
      // another thread or waiting for a window handle are not seen, and a new one-shot is added
      // instead.
      foreach (Event ev in events)
      {
         if (ev.Handler == handler)
         {
            // FireAfter also revives a completed event, so a handler that terminated itself
            // earlier in this cycle fires again.
            ev.FireAfter(dt);
            found = true;
         }
      }

      if (!found)
         AddWait((int)dt.TotalMilliseconds, handler);
   }

   /// <summary>
   /// Resets a scheduled event to fire after the specified time has elapsed.
   /// </summary>
   /// <param name="handler">
   /// Function handler that has an associated event already registered.
   /// </param>
   /// <param name="msWait">
   /// The new waiting period before event will occur.
   /// </param>
   public void SetToFireAfter(EventHandler handler, int msWait)
   {
      SetToFireAfter(handler, TimeSpan.FromMilliseconds((double) msWait));
   }

   /// <summary>
   /// Internal event cycle handler, to be called when the system clock
   /// timeout event is raised.
   /// </summary>
   /// <param name="sender">
   /// Object generating the event to be handled.
   /// </param>
   /// <param name="args">
   /// A set of generic event handler arguments.
   /// </param>
   public void OnTick(object sender, EventArgs args)
   {
      double intervalMS, durationMS;
      if (outputTimerStats)
      {
         if (!debugTimer.IsRunning)
            debugTimer.Start() ;
            
         // The stopwatch was restarted at the end of the previous tick, so this interval is the
         // idle gap between cycles, excluding the cycle's own run time.
         stopwatch.Stop() ;
         intervalMS = stopwatch.Elapsed.TotalMilliseconds ;
         intervalStats.Update(intervalMS) ;
         stopwatch.Reset() ;
         stopwatch.Start() ;
      }
      Cycle() ;
      if (outputTimerStats)
      {
         stopwatch.Stop() ;
         durationMS = stopwatch.Elapsed.TotalMilliseconds ;
         durationStats.Update(durationMS) ;
         stopwatch.Reset() ;
         
         // About every five minutes, one CSV line summarising that window is appended, and both
         // statistics are cleared for the next window.
         if (debugTimer.Elapsed > TimeSpan.FromMinutes(5))
         {   
            string rootDirectory = 
               Environment.GetFolderPath(
                       Environment.SpecialFolder.CommonApplicationData) ;
            string debugfile = 
               Path.Combine(rootDirectory, "IXMETRATimerDebug.txt") ;
            // The flag is per instance, so each new timer or process writes the header again into
            // the same file.
            if (!hasStartedDebugOutput)
            {
               QuickFile.WriteLine(debugfile,
                  "Time, IntervalCount, IntMean, IntSD, IntMin, IntMax, " +
                  "DurationCount, DurMean, DurSD, DurMin, DurMax", true) ;
               hasStartedDebugOutput = true ;
            }
                           
            QuickFile.WriteLine(debugfile,
               String.Format("{0}, {1}, {2:F3}, {3:F3}, {4:F3}, {5:F3}, " +
               "{6}, {7:F3}, {8:F3}, {9:F3}, {10:F3}",
               DateTime.UtcNow, intervalStats.Count, intervalStats.Mean,
               intervalStats.SD, intervalStats.Min, intervalStats.Max,
               durationStats.Count, durationStats.Mean,
               durationStats.SD, durationStats.Min, durationStats.Max),
               true) ;
            debugTimer.Reset() ;
            debugTimer.Start() ;
            intervalStats.Zero() ;
            durationStats.Zero() ;
         }
         stopwatch.Start();
      }
   }

   /// <summary>
   /// A static tag to determine whether to output timer statistics to the 
   /// file %CommonApplicationData%\IXMETRATimerDebug.txt
   /// default = false
   /// </summary>
   public static bool OutputTimerStats
   {
      // Static, so the setting applies to every timer. The statistics themselves are kept per
      // instance.
      get { return outputTimerStats; }
      set { outputTimerStats = value; }
   }

   /// <summary>
   /// Runs one cycle: fires every due event, then removes completed
   /// events and expired window registrations.
   /// </summary>
   public void Cycle()
   {
      // Additions and removals queued from other threads are applied first, so they count for this
      // cycle.
      TransferThreadedEvents();

      DateTime now = Now;
      List<Event> hitList = new List<Event>();

      // Due events are collected first and fired in a second pass. A handler that adds an event on
      // the owner thread appends to events directly, which would break an enumeration of events.
      // Events added this way are first checked on the next cycle.
      foreach(Event ev in events) {
         if(ev.FireNow(now)) {
            hitList.Add(ev);
         }
      }

      foreach(Event ev in hitList) {
         ev.Fire(this);
      }

      int m = events.Count;

      // Walks backwards so RemoveAt does not shift entries still to be visited. Events terminated
      // by a handler during this cycle go in the same pass.
      for(int n = m - 1; n >= 0; n -- )
      {
         if(events[n].IsComplete)
         {
            events.RemoveAt(n);
         }
      }

      Monitor.Enter(this);
      try
      {
      int nWindows = windows.Count;

      for(int k = nWindows - 1; k >= 0; k -- )
      {
         // A window whose handle was destroyed has already terminated its event. Only its
         // registration is dropped here.
         if(windows[k].HasExpired) {
            windows.RemoveAt(k);
         }
      }
      }
      finally
      {
         Monitor.Exit(this);
      }

   }

   /// <summary>
   /// Calls a function next time the timer cycles.
   /// </summary>
   /// <param name="action">
   /// Function to call -- has no parameters.
   /// </param>
   public void Call(ActionDelegate action)
   {
      FireNextCycle(Action.CreateHandler(action));
   }

   /// <summary>
   /// Calls a function next time the timer cycles.
   /// </summary>
   /// <param name="action">
   /// Function to call -- has one parameter.
   /// </param>
   /// <param name="param">
   /// Parameter to pass to action.
   /// </param>
   public void Call<T>(ActionDelegate1<T> action, T param)
   {
      FireNextCycle(Action.CreateHandler(action, param));
   }
   
   /// <summary>
   /// Calls a function next time the timer cycles.
   /// </summary>
   /// <param name="action">
   /// Function to call -- has two parameters.
   /// </param>
   /// <param name="param1">
   /// Parameter to pass to action.
   /// </param>
   /// <param name="param2">
   /// Parameter to pass to action.
   /// </param>
   public void Call<T, U>(ActionDelegate2<T, U> action, T param1, U param2)
   {
      FireNextCycle(Action.CreateHandler(action, param1, param2)); 
   }
   
   /// <summary>
   /// Calls a function after the given wait time.
   /// </summary>
   /// <param name="msWait">
   /// Wait time after which action should be executed.
   /// </param>
   /// <param name="action">
   /// Function to call -- has no parameters.
   /// </param>
   public void CallAfter(int msWait, ActionDelegate action)
   {
      AddWait(msWait, Action.CreateHandler(action));
   }

   /// <summary>
   /// Calls a function after the given wait time.
   /// </summary>
   /// <param name="msWait">
   /// Wait time after which action should be executed.
   /// </param>
   /// <param name="action">
   /// Function to call -- has one parameter.
   /// </param>
   /// <param name="param">
   /// First parameter to pass to action.
   /// </param>
   public void CallAfter<T>(int msWait, ActionDelegate1<T> action, T param)
   {
      AddWait(msWait, Action.CreateHandler(action, param));
   }

   /// <summary>
   /// Calls a function after the given wait time.
   /// </summary>
   /// <param name="msWait">
   /// Wait time after which action should be executed.
   /// </param>
   /// <param name="action">
   /// Function to call -- has two parameters.
   /// </param>
   /// <param name="param1">
   /// First parameter to pass to action.
   /// </param>
   /// <param name="param2">
   /// Second parameter to pass to action.
   /// </param>
   public void CallAfter<T, U>(int msWait, ActionDelegate2<T, U> action,
                               T param1, U param2)
   {
      AddWait(msWait, Action.CreateHandler(action, param1, param2)); 
   }
   
   /// <summary>
   /// Terminates the event that raised the given timer arguments.
   /// Returns false if the arguments did not come from a timer event.
   /// </summary>
   public static bool Terminate(EventArgs args)
   {
      TimerEventArgs tArgs = args as TimerEventArgs ;
      if (tArgs == null)
         return false ;
         
      // The event completes and is removed at the end of the current cycle.
      tArgs.Terminate() ;
      return true ;
   }

   #region Timer Impl.

      private void TransferThreadedEvents()
      {
         Monitor.Enter(this);
         try
         {
            int count = threadRemove.Count;

            if (count > 0)
            {
               foreach(EventHandler handler in threadRemove)
               {
                  // A removal queued from another thread first cancels a matching event that is
                  // still waiting in threadAdd. Only if none is there does it go to the live list.
                  // Each queued removal takes out at most one event.
                  if (RemoveEventHandler(threadAdd, handler))
                     continue;
                  RemoveEventHandler(events, handler);
               }
               threadRemove.Clear();
            }
            count = threadAdd.Count;
            if(count > 0)
            {
               // Pending additions move into events in the order they were queued.
               events.AddRange(threadAdd);
               threadAdd.Clear();
            }
         }
         finally
         {
            Monitor.Exit(this);
         }
      }
      
      private void AddEvent(Event newEvent)
      {
         // Only the owner thread adds to events directly. Other threads add to threadAdd under the
         // lock, and the owner moves the entries over at the start of the next Cycle.
         if (threadID != Thread.CurrentThread.ManagedThreadId)
         {
            Monitor.Enter(this);
            try {
               threadAdd.Add(newEvent);
            }
            finally {
               Monitor.Exit(this);
            }
         }
         else
            events.Add(newEvent);
      }
      
      private static bool RemoveEventHandler(List<Event> eventList, 
                                             EventHandler handler)
      {
         int count = eventList.Count;
         // Scans from the end, so only the most recently added matching event is removed. Removing
         // a handler registered twice needs two calls.
         for (int i = count - 1; i >= 0; i--)
         {
            Event event_ = eventList[i] ;
            if (event_.Handler == handler)
            {
               // Terminated before removal, so if this runs from a handler during Cycle's firing
               // pass, an entry of the same event still in that pass's list returns without
               // calling its handler.
               event_.Terminate() ;
               eventList.RemoveAt(i) ;
               return true ;
            }
         }
         return false ;
      }

      private void RemoveEvent(EventHandler handler)
      {
         if (threadID != Thread.CurrentThread.ManagedThreadId)
         {
            Monitor.Enter(this);
            try {
               threadRemove.Add(handler);
            }
            finally {
               Monitor.Exit(this);
            }
         }
         else
         {
            Monitor.Enter(this);
            try
            {
               // threadAdd is shared with other threads, so it is checked under the lock. A
               // handler still waiting there is cancelled without touching events.
               if (RemoveEventHandler(threadAdd, handler))
                  return;
            }
            finally {
               Monitor.Exit(this);
            }
            RemoveEventHandler(events, handler);
         }
      }

   public class Event
   {
      /// <summary>
      /// When true, the handler is blocked from being re-entered while
      /// it is running.
      /// </summary>
      public bool IsDialog ;
      
      public Event(EventHandler _handler, int msWait,
         int _msPeriod, int _nCount)
      {
         // A negative wait falls back to one period. For example, wait -1 with period 500 first
         // fires 500 ms from now.
         int periodWait = msWait >= 0 ? msWait : _msPeriod ;
         DateTime fireTime = Timer.Now + TimeSpan.FromMilliseconds(periodWait);
         Init(_handler, _msPeriod, _nCount, fireTime);
      }

      public Event(EventHandler _handler, DateTime when,
         int _nCount, int _msPeriod)
      {
         Init(_handler, _msPeriod, _nCount, when) ;
      }
      
      private void Init(EventHandler _handler, int _msPeriod,
         int _nCount, DateTime when)
      {
         IsDialog = false ;
         handler = _handler ;
         msPeriod = _msPeriod ;
         nCount = _nCount ;
         fireTime = when ;
         // One args object is made per event and reused on every fire.
         args = new TimerEventArgs(this) ;
      }

      public bool FireEveryCycle {
         get {
            return msPeriod < 0;
         }
      }
      
      public bool IsComplete {
         get {
            return nCount == 0;
         }
      }
      
      public bool FireNow(DateTime now) {

         // A negative period means fire on every cycle, whatever fireTime holds. A period of 0 is
         // not treated this way and goes through the time check.
         if(FireEveryCycle)
            return true;

         // If the fire time is more than ten periods from now in either direction, it is rebased
         // to one period from now rather than catching up. For example, with a 100 ms period and a
         // fire time 2 s late, the next fire is now + 100 ms. A first wait longer than that is kept.
         double periodDiff = (now - fireTime).TotalMilliseconds;
         double limit = 10 * msPeriod;

         if(periodDiff > limit || (fired && periodDiff < - limit))
         {
            fireTime = Timer.Now + TimeSpan.FromMilliseconds(msPeriod);
         }

         return now >= fireTime;
      }

      /// <summary>
      /// Fires one event. The count is spent and the next fire time set before the handler runs, so
      /// a one-shot handler already sees CountRemain 0.
      /// </summary>
      public void Fire(Timer timer)
      {
         // -100 marks a dialog handler that is still running. A re-entrant cycle, such as one from
         // a nested message loop, skips it instead of calling it again.
         if(IsDialog && nCount == -100)
            return;

         if (IsComplete)
            return ;

         // A negative count is never decremented, so -1 means the event repeats until terminated
         // or removed.
         if(nCount > 0)
            nCount -- ;

         fired = true;
         // The fire time advances from the previous fire time, not from now, so a late cycle does
         // not push later fires off the schedule.
         if(msPeriod > 0)
         {
            fireTime += TimeSpan.FromMilliseconds(msPeriod);
         }

         // Handler exceptions are caught here. A throwing handler does not stop the other due
         // events of this cycle, and its event stays scheduled by its count.
         try {
         
            if (IsDialog) {
               // The real count is parked while the handler runs. -100 is not 0, so IsComplete
               // stays false and Cycle does not remove the event mid-call.
               int resetCount = nCount;
               nCount = -100 ;
               if (handler != null)
                  handler(timer, args);
               if (nCount == -100)
                  nCount = resetCount ;
            }
            else if (handler != null)
               handler(timer, args);
         }
         catch(Exception) {
         }
      }
      
      public void Terminate() {
         nCount = 0;
      }
      
      public int CountRemain {
         get {
            return nCount;
         }
         set {
            // Values of 0 or less are ignored, so Terminate is the only way to stop an event
            // through its count.
            if(value > 0)
               nCount = value;
         }
      }
      
      public int PeriodMS {
         get {
            return msPeriod;
         }
         set {
            // A period of 0 or less switches the event to firing on every cycle.
            if(value <= 0)
            {
               msPeriod = -1;
               return;
            }

            // When switching from every-cycle to timed, the first fire is one new period from now.
            if(msPeriod < 0)
            {
               fireTime = Timer.Now + TimeSpan.FromMilliseconds(value);
            }
            else                     
            {                        
               // Shifts by the difference so time already elapsed still counts. With period 1000
               // and the next fire at T, setting 1500 makes the next fire T + 500.
               int diff = value - msPeriod;
               fireTime = fireTime + TimeSpan.FromMilliseconds(diff);
            }
            msPeriod = value;
         }
      }
      
      public void FireAfter(TimeSpan dt) {
         // Revives a completed event as a one-shot. A repeating count is left as it is.
         if(nCount == 0)
            nCount = 1;
         fireTime = Timer.Now + dt;
      }
      
      public DateTime FireTime {
         get {
            return fireTime;
         }
      }
      
      public EventHandler Handler {
         get {
            return handler;
         }
      }
   
      private EventHandler handler;
      private int msPeriod;
      private int nCount;
      private DateTime fireTime;
      private bool fired;
      private TimerEventArgs args;
   }

   #endregion
   
   #region Public

   /// <summary>
   /// Generic arguments on the timer.
   /// </summary>
   public class TimerEventArgs : EventArgs
   {
      public TimerEventArgs(Event _theEvent) {
         theEvent = _theEvent;
      }

      /// <summary>
      /// Number of cycles remaining for the event.
      /// </summary>
      public int CountRemain {
         get {
            return theEvent.CountRemain;
         }
         set {
            theEvent.CountRemain = value;
         }
      }

      /// <summary>
      /// Period of the timer in milliseconds.
      /// </summary>
      public int PeriodMS {
         get {
            return theEvent.PeriodMS;
         }
         set {
            theEvent.PeriodMS = value;
         }
      }
      
      /// <summary>
      /// Projected time that next cycle will fire.
      /// </summary>
      public DateTime FireTime {
         get {
            return theEvent.FireTime;
         }
      }
      
      /// <summary>
      /// Call this to break out of the current event without firing again.
      /// </summary>
      public void Terminate() {
         theEvent.Terminate();
      }

      private Event theEvent;
   }
   
   /// <summary>
   /// Ties an event to the lifetime of a window handle.
   /// </summary>
   public class WindowManager
   {
      /// <summary>
      /// Registers the event once the window handle exists.  If the
      /// handle for the window is destroyed, then the event is terminated
      /// and will no longer fire.
      /// </summary>
      /// <param name="host">
      /// The host timer.
      /// </param>
      /// <param name="ctrl">
      /// The parent control.
      /// </param>
      /// <param name="theEvent">
      /// The event.
      /// </param>
      public WindowManager(Timer host, Control ctrl, Event theEvent)
      {
         this.host = host ;
         this.ctrl = ctrl ;
         this.theEvent = theEvent;

         // A null control leaves HasExpired true at once, and the event is never added.
         if (ctrl == null)
            return ;

         // The event joins the host only once the window has a handle, either now or when
         // HandleCreated is raised.
         if(ctrl.IsHandleCreated)
         {
            AddEvent();
         }
         else
         {           
            ctrl.HandleCreated += HandleHandleCreated;
         }
         ctrl.HandleDestroyed += HandleHandleDestroyed;
      }
   
      public bool HasExpired {
         get {
            return ctrl == null;
         }
      }

      public void HandleHandleCreated(object sender,EventArgs args)
      {
         AddEvent();
      }

      public void HandleHandleDestroyed(object sender,EventArgs args)
      {
         // On handle destruction the event is terminated, both subscriptions are dropped and ctrl
         // is cleared. The timer then discards both the event and this registration on its next
         // cycle. A later recreated handle does not register the event again.
         if (theEvent != null) {
            theEvent.Terminate() ;
         }
         ctrl.HandleCreated -= HandleHandleCreated;
         ctrl.HandleDestroyed -= HandleHandleDestroyed;
         ctrl = null;
      }
      
      public void AddEvent()
      {
         if (theEvent != null)
            this.host.AddEvent(theEvent);
      }

      private Timer host;
      private Control ctrl;
      private Event theEvent ;
   }
   #endregion
    
   // the current time in milliseconds since the reference time
   public static double AgeMS {
      get {
         return TimeSource.AgeMS ;
      }
   }

   public static DateTime Now {
      get {
         return TimeSource.Now ;
      }
   }
   
   public static DateTime ConvertToDateTime(int ageMS) {
      return TimeSource.ConvertToDateTime(ageMS) ;
   }

   public static double ConvertToMS(DateTime time) {
      return TimeSource.ConvertToMS(time) ;
   }

   /// <summary>
   /// All scheduling reads Timer.Now, so replacing the source changes when every event fires.
   /// </summary>
   public static void SetTimeSource(ITimeSource source) {
      TimeSource = source ;
   }

   public static void ResetTimeSource() {
      TimeSource = StandardSource ;
   }

   // Forwards listeners to the calculation info event of the current
   // time source
   public static event EventHandler TimeSourceCalcUpdate
   {
      // Handlers attach to the source active now. After SetTimeSource they stay on the old source.
      add { TimeSource.CalcInfo += value ; }
      remove { TimeSource.CalcInfo -= value ; }
   }


   #region Start/Stop of the UI thread

   /// <summary>
   /// Creates the Windows Forms timer that drives the UI timer on the
   /// calling thread.
   /// </summary>
   /// <param name="cyclesPerSecond">
   /// The number of updates per second.
   /// </param>
   public static void InitUITimer(double cyclesPerSecond)
   {
      wfTimer = new WFTimer();
      // Cycles per second become a whole-millisecond interval, at least 1. For example, 60 per
      // second gives 17 ms.
      int intervalMS = Number.ClosestInt(1000/cyclesPerSecond) ;
      if (intervalMS < 1)
         intervalMS = 1 ;
      ui = new Timer() ;
      wfTimer.Interval = intervalMS ;
      // Windows Forms timers raise Tick on the creating thread's message loop, so OnTick runs on
      // the thread registered below.
      wfTimer.Tick += ui.OnTick ;
      Timer.Register(Thread.CurrentThread, ui) ;
   }

   /// <summary>
   /// Creates the WPF dispatcher timer that drives the UI timer on the
   /// calling thread.
   /// </summary>
   /// <param name="cyclesPerSecond">
   /// The number of updates per second.
   /// </param>
   public static void InitWPFUITimer(double cyclesPerSecond)
   {
      wpfTimer = new WPFTimer();
      int intervalMS = Number.ClosestInt(1000/cyclesPerSecond) ;
      if (intervalMS < 1)
         intervalMS = 1 ;
      ui = new Timer() ;
      wpfTimer.Interval = TimeSpan.FromMilliseconds(intervalMS) ;
      // A DispatcherTimer raises Tick on the creating thread's dispatcher, so OnTick runs on the
      // thread registered below.
      wpfTimer.Tick += ui.OnTick ;
      Timer.Register(Thread.CurrentThread, ui) ;
   }


   /// <summary>
   /// Starts the UI event loop.
   /// </summary>
   public static void StartUI()
   {
      if (wfTimer != null)
         wfTimer.Start() ;
         
      if (wpfTimer != null)
         wpfTimer.Start() ;
   }
   
   /// <summary>
   /// Stops the UI event loop.
   /// </summary>
   public static void StopUI()
   {
      if (wfTimer != null)
         wfTimer.Stop() ;
         
      if (wpfTimer != null)
         wpfTimer.Stop() ;
   }

   /// <summary>
   /// Reports whether the UI timer is defined.
   /// </summary>
   public static bool HasUI
   {
      get { return ui != null ; }
   }

   /// <summary>
   /// Reports the UI timer, if one has been initialized.
   /// </summary>
   public static Timer UI {
      get {
         return ui ;
      }
   }
   #endregion
   
   /// <summary>
   /// Returns the <c>Timer</c> instance if there is one already defined
   /// for the calling thread.
   /// </summary>
   public static Timer Current {
      get {
         return Find(Thread.CurrentThread);
      }
   }

   
   /// <summary>
   /// Returns the a <c>Timer</c> for the input thread if one had been
   /// registered.
   /// </summary>
   public static Timer Find(Thread thread)
   {
      Timer timer = null;
      // TryGetValue leaves timer null when the thread has no registration.
      lock (all) all.TryGetValue(thread, out timer);
      return timer;
   }


   /// <summary>
   /// Associates a thread with a timer.
   /// </summary>
   public static void Register(Thread thread, Timer timer)
   {
      // The thread id is always updated, but the first timer registered for a thread stays the one
      // Find and Current return.
      timer.threadID = thread.ManagedThreadId;
      
      // Timer threads register from many threads at once, so the shared table is locked.
      lock (all)
      {
         if (all.ContainsKey(thread))
         {
            return ;
         }
         all.Add(thread, timer) ;
      }
   }

   /// <summary>
   /// Removes a thread to timer association.
   /// </summary>
   public static void Remove(Thread thread)
   {
      lock (all) all.Remove(thread) ;
   }

   private static bool outputTimerStats = false ;
   private static Dictionary<Thread, Timer> all = 
                            new Dictionary<Thread, Timer> () ;

   private Stats intervalStats = new Stats() ;
   private Stats durationStats = new Stats() ;
   private Stopwatch stopwatch = new Stopwatch() ;
   private Stopwatch debugTimer = new Stopwatch() ;
   private bool hasStartedDebugOutput ;

   public static DateTime StartTime {
      get {
         return RefTime;
      }
   }

   #region Instance variables
   private List<Event> events = null ;
   private List<WindowManager> windows = null ;
   private List<Event> threadAdd = null ;
   private List<EventHandler> threadRemove = null ;
   private int threadID ;

   private static Timer ui = null;
   private static WFTimer wfTimer = null;
   private static WPFTimer wpfTimer = null;
   /// <summary>
   /// Captured once, in local time, when the type is initialised. StartTime and the standard source
   /// both use it.
   /// </summary>
   private static DateTime RefTime = DateTime.Now ;
   private static StandardTimeSource StandardSource 
                        = new StandardTimeSource(RefTime) ;
   private static ITimeSource TimeSource = StandardSource ;
   #endregion
}
}
