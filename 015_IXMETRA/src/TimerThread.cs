using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Threading;
using System.Text;

namespace IXMETRA
{
    // A timer thread is a background thread, so if the main form for the app
    // goes away - so will the entire application!
    //
    // Because this same class can be wrapped around the main thread of the application
    // we had to put in two levels of timing - the amount of time to sleep - and the
    // delta time for the idle hook.
    // Just creating this class does NOT start the thread running.
    // the thread will run when the 'start' method is called.

    public class TimerThread
    {
        public EventHandler OnTick;

        private int threadID;

        private Stopwatch stopWatch;
        private Thread thread;
        private Boolean isAttached;
        private IXMETRA.Timer timer;

        private int msDelta;
        private long nextTick;
        private int counter;
        private int missing;
        private int stopState;


        string name = string.Empty;

        /// <summary>
        /// All constructors only prepare the thread; Start runs it.
        /// </summary>
        public TimerThread(int _threadID, double cyclesPerSec)
        {
            Init(string.Empty, _threadID, cyclesPerSec, false);
        }

        public TimerThread(string name, int _threadID, double cyclesPerSec)
        {
            Init(name, _threadID, cyclesPerSec, false);
        }

        /// <summary>
        /// The bool only picks this overload, which marks the object as attached to the calling
        /// thread. Its value is ignored.
        /// </summary>
        public TimerThread(bool dummy, string name, int _threadID, double cyclesPerSec)
        {
            Init(name, _threadID, cyclesPerSec, true);
        }

        public static TimerThread CreateAttached(int threadID, double cyclesPerSec)
        {
            return new TimerThread(/* magic param */ false,
                                    string.Empty, threadID, cyclesPerSec);
        }

        public static TimerThread CreateAttached(string name, int threadID, double cyclesPerSec)
        {
            return new TimerThread(/* magic param */ false,
                                    name, threadID, cyclesPerSec);
        }

        private void Init(string _name, int _threadID, double cyclesPerSec, Boolean _isAttached)
        {
            threadID = _threadID;
            stopWatch = new Stopwatch();
            isAttached = _isAttached;
            if (isAttached)
                thread = Thread.CurrentThread;
            else
                thread = new Thread(new ThreadStart(this.Run));
            toThread = new Queue<Message>();
            fromThread = new Queue<Message>();
            userMessages = new List<Message>();
            stdMessages = new List<Message>();
            counter = 0;
            missing = 0;
            // stopState is -1 not started, 0 running, 1 stop requested, 2 stopped. It is read and
            // written through Interlocked because other threads use it.
            stopState = -1; // not started

            // Example: 60 cycles/sec gives 1000/60 = 16 ms. Rates above 500/sec are held to 2 ms.
            msDelta = (int)(1000 / cyclesPerSec);
            if (msDelta < 2) msDelta = 2;

            name = _name;
            if (string.IsNullOrEmpty(name))
                name = string.Format("Timer {0}", threadID);

            thread.Name = string.Format("{0} ({1}cyc/sec)", name, cyclesPerSec);
            if (!isAttached)
                thread.IsBackground = true;

            timer = new IXMETRA.Timer();
            Timer.Register(thread, timer);
        }

        public void Start()
        {
            // Run sets thread to null when it ends, so a restart after a stop builds a fresh
            // thread and registers it again.
            if (!isAttached && Interlocked.Add(ref stopState, 0) == 1)
                Join();

            if (thread == null)
            {
                thread = new Thread(new ThreadStart(this.Run));
                thread.Name = name;
                if (!isAttached)
                    thread.IsBackground = true;
                Timer.Register(thread, timer);
            }

            Interlocked.Exchange(ref counter, 0); 
            Interlocked.Exchange(ref stopState, 0);
            if (isAttached)
            {   QuickFile.FlashLine("!Closedown", "Starting Thread: " + this.name);
                // In attached mode this call blocks until Stop is called from another place.
                Run();
            }
            else
            {   thread.Start();
                QuickFile.FlashLine("!Closedown", "Starting Thread: " + this.name);
            }
        }

        public void Stop()
        {   Interlocked.CompareExchange(ref stopState, 1, 0);
            QuickFile.FlashLine("!Closedown", "Stopping Thread: " + this.name);
        }


        public void Join()
        {   Thread localThread = null;
            // Takes one copy of thread because Run can set it to null at the same moment.
            Interlocked.Exchange(ref localThread, thread);
            // a race exists between this method and this
            // thread terminating, so we grab the value once
            // and avoid the race!
            if (localThread != null)
                localThread.Join();
        }

        /// <summary>
        /// Adding zero through Interlocked gives an atomic read.
        /// </summary>
        public int Counter { get { return Interlocked.Add(ref counter, 0); } }
        public int Missing { get { return Interlocked.Add(ref missing, 0); } }

        public string State
        {   get
            {   switch (Interlocked.Add(ref stopState, 0))
                {   case -1: return "Not Started";
                    case 0: return "Running";
                    case 1: return "Stopping";
                    case 2: return "Stopped";
                }
                return "Invalid State";
            }
        }

        public Thread TheThread { get { return thread; } }
        public IXMETRA.Timer TheTimer { get { return timer; } }

        public ThreadPriority Priority { get { return thread.Priority; } set { thread.Priority = value; } }

        static int MinSleepMS = -1;

        /// <summary>
        /// Measures 21 one-millisecond sleeps, then sets MinSleepMS to the median minus one, or to
        /// 0 when the median is under 4 ms.
        /// </summary>
        private void PerformSleepTest()
        {   // we need to determine our system capabilities here - so we
            // check to see how fast we can sleep...

            // get the current time
            // lets sleep here a number of times, and record the amount for each

            int ii, testCount = 21;
            int[] numArray = new int[testCount];


            long time0 = stopWatch.ElapsedMilliseconds;

            for (ii = 0; ii < numArray.Length; ii++)
            {   Thread.Sleep(1);
                long time1 = stopWatch.ElapsedMilliseconds;

                numArray[ii] = (int)(time1 - time0);
                time0 = time1;
            }


            // to sort, just store them one by one, into a sorted array!
            List<int> sorted = new List<int>();

            StringBuilder sb = new StringBuilder();
            sb.Append("SleepTest = ");

            int avgVal = 0;
            foreach (int t in numArray)
            {   bool isIn = false;
                for (int jj = sorted.Count, kk = 0; !isIn && kk < jj; kk++)
                {   int value = sorted[kk];
                    if (t <= value)
                    {   sorted.Insert(kk, t);
                        isIn = true;
                    }
                }

                if (!isIn) sorted.Add(t);

                avgVal += t;
            }

            foreach (int val in sorted)
            {   
                sb.AppendFormat("{0}:",val);
            }


            int avg = avgVal / numArray.Length;
            // With 21 samples this index is 10, which is the median.
            int p10 = sorted[numArray.Length / 2];
            int p0 = sorted[0];
            sb.AppendFormat(" -> {0}:{1}:{2}", avg, p10, p0);

            // we want our sleep to be the median - 1, then we are only burning a small part
            // of the cpu wait time, AND, the vast majority of the time we are sleeping
            // short enough FOR THIS SYSTEM.
            int sleep = p10 < 4 ? 0 : p10 - 1;
            MinSleepMS = sleep;
        }

        /// <summary>
        /// Runs a cycle once more than msDelta has passed, and otherwise sleeps for the time left.
        /// Every exception ends the loop without a message, and in that case the timer is still
        /// marked stopped and its thread released.
        /// </summary>
        protected void Run()
        {   try
            {   DateTime lastTime = DateTime.Now;
                while (Interlocked.Add(ref stopState, 0)==0)
                {   
                    DateTime now = DateTime.Now;
                    double timeSinceLastProcessAsDouble = (now - lastTime).TotalMilliseconds;

                    if (timeSinceLastProcessAsDouble > msDelta)
                    {   // increment our counter
                        Interlocked.Increment(ref counter);

                        Process();

                        lastTime = DateTime.Now;
                        double timeNeededToProcess = (lastTime - now).TotalMilliseconds;

                        // perform the sleep AFTER this cycle, why?
                        // because sleeping costs more processing capacity!
                        if (timeNeededToProcess > msDelta)
                        {   // we need to sleep just a little!, so that we "give up" any time
                            // quantum we might have been assigned!
                            Thread.Sleep(msDelta);
                        }
                    }
                    else
                    {   Thread.Sleep((int)(msDelta-timeSinceLastProcessAsDouble));
                    }
                }

                // The stopped state and the thread reset are done in this order, so Join and Start
                // see a finished thread.
                Interlocked.Exchange(ref stopState, 2);
                IXMETRA.Timer.Remove(thread);
                Interlocked.Exchange(ref thread, null);

                QuickFile.FlashLine("!Closedown", "Thread Terminated: " + this.name);
            }
            catch (Exception)
            {
                if (Interlocked.Exchange(ref stopState, 2) != 2)
                {
                    IXMETRA.Timer.Remove(thread);
                    Interlocked.Exchange(ref thread, null);
                }
            }
        }

        /// <summary>
        /// The order is: timer cycle, then tick handlers, then posted actions, so posts are seen on
        /// the same cycle.
        /// </summary>
        protected virtual void Process()
        {   // we need a device to manage the timing of each block.
            timer.Cycle();

            ProcessTicks();

            // at this point, we can also check for posted messages.
            CheckForPost();
        }

        public void ProcessTicks()
        {   long start = stopWatch.ElapsedMilliseconds;
            // Copies the delegate first, so a handler removed by another thread between the check
            // and the call is not called as null.
            EventHandler eh = OnTick;

            if (eh != null)
                eh(this, EventArgs.Empty);

            long end = stopWatch.ElapsedMilliseconds;

            int delta = (int)(end - start);
        }

        // okay, here we process the post stuff...
        public void PostToThread(EventHandler action)
        {   PostToThread(string.Empty,action, false);
        }

        public void PostToThread(string name, EventHandler action)
        {   PostToThread(name,action, true);
        }

        /// <summary>
        /// Can be called from any thread; the action runs later on the timer thread through
        /// CheckForPost.
        /// </summary>
        public void PostToThread(string name, EventHandler action, bool report)
        {   Monitor.Enter(toThread);
            try     { toThread.Enqueue(new Message(action, name, report)); }
            finally { Monitor.Exit(toThread);}
        }

        List<Message> stdMessages;

        /// <summary>
        /// Copies the queue under the lock and runs the actions outside it, so an action can post
        /// again without deadlock. A failing action is dropped and the rest still run.
        /// </summary>
        public void CheckForPost()
        {   stdMessages.Clear();
            Monitor.Enter(toThread);
            try
            {   while (toThread.Count > 0)
                    stdMessages.Add(toThread.Dequeue());

                toThread.Clear();
            }
            finally { Monitor.Exit(toThread); }

            // do we have stuff to do?
            if (stdMessages.Count > 0)
            {   foreach (Message message in stdMessages)
                {   try
                    {   message.Fire(stopWatch);
                    }
                    catch (Exception)
                    {
                    }
                }

                stdMessages.Clear();
            }
        }

        // transfers from this thread to the main thread

        // queue an action from the timer thread to the main thread. This is to be called by the 
        // timer thread - the main thread is the one that created this object.
        public void PostToUser(EventHandler action)
        {   PostToUser(string.Empty,action, false);
        }

        public void PostToUser(string name, EventHandler action)
        {   PostToUser(name,action, true);
        }

        public void PostToUser(string name, EventHandler action, bool report)
        {   Monitor.Enter(fromThread);
            try { fromThread.Enqueue(new Message(action, name, report)); }
            finally { Monitor.Exit(fromThread); }
        }

        List<Message> userMessages;

        /// <summary>
        /// Meant for the thread that created this object. It runs actions queued by PostToUser in
        /// the same way as CheckForPost.
        /// </summary>
        public void CheckForUserPost()
        {   userMessages.Clear();
            Monitor.Enter(fromThread);
            try
            {   while (fromThread.Count > 0)
                    userMessages.Add(fromThread.Dequeue());
                fromThread.Clear();
            }
            finally { Monitor.Exit(fromThread); }

            // do we have stuff to do?
            if (userMessages.Count > 0)
            {   foreach (Message message in userMessages)
                {   try
                    {   message.Fire(stopWatch);
                    }
                    catch (Exception)
                    {
                    }
                }

                userMessages.Clear();
            }
        }

        /// <summary>
        /// The EventHandler signature lets this be hooked to a UI timer or idle event.
        /// </summary>
        public void CheckForUserPost(object sender, EventArgs args)
        {   CheckForUserPost();
        }

        private Queue<Message> toThread;
        private Queue<Message> fromThread;

        public class Message
        {   
            private string name;
            private EventHandler handler;
            private bool report;

            public Message(EventHandler _handler, string _name, bool _report)
            {   handler = _handler;
                name = _name;
                report = _report;
            }

            public void Fire(Stopwatch stopWatch)
            {
                if (report)
                {
                    long start = stopWatch.ElapsedMilliseconds;
                    if (handler != null) handler(this, EventArgs.Empty);
                    long end = stopWatch.ElapsedMilliseconds;

                    int delta = (int)(end - start);
                }
                else
                {
                    if (handler != null) handler(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Never less than the measured MinSleepMS. Before that test runs, MinSleepMS is -1, so
        /// msDelta is returned.
        /// </summary>
        public int MSDelta
        {   get
            {   if (msDelta >= MinSleepMS)
                    return msDelta;
                return MinSleepMS;
            }
        }
    }
}
