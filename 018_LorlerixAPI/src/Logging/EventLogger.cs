/*
 * Records event reports either locally or through a proxy. Without a proxy, each report goes into
 * an in-memory history, bumps the counter, is appended as a line to a time-slot file under
 * EventPath when one is set, and raises CounterChanged and NewEvent. With a proxy, reports are
 * handed to it, and reports the proxy receives come back in through DoAddRecord; while the proxy
 * is disconnected, History shows its unsent buffer instead. A repeating timer job deletes .evt
 * files older than the rolling window, and an offset averaged over UpdateTime calls shifts When.
 * The shared TheEventLog instance is replaced by InitialiseAsProxy or InitialiseAsWriter.
 */
namespace Lorlerix.API.Logging {
	using System;
	using System.IO;
	using System.Diagnostics;
	using System.Threading;

	using IXMETRA;
	using IXMETRA.IO;

	using Timer = IXMETRA.Timer;

	public class EventLogger : IEventLog {
		/// <summary>
		/// Default shared instance with 30-minute files kept for 2 days; the Initialise methods
		/// replace it, so code holding the old reference keeps using the old logger.
		/// </summary>
		public static EventLogger TheEventLog = new EventLogger(30, 2);

		public event EventHandler CounterChanged;
		public event EventReportHandler NewEvent;

		string eventPath = string.Empty;

		EventHistory history = null;
		int counter = 0;
		/// <summary>
		/// Name of the last file written; CleanUp measures file ages against the time encoded in it
		/// rather than against the clock.
		/// </summary>
		string filename = null;
		/// <summary>
		/// Offset added to Timer.Now by When, together with the number of samples behind its
		/// running average, which UpdateUTCDelta caps at 100.
		/// </summary>
		TimeSpan delta = TimeSpan.Zero;
		int deltaCount = 0;

		Mutex systemLock = null;

		EventLoggerProxy proxy;

		int loggingIntervalMinutes = 0;
		int rollingIntervalDays = 0;

		public EventLogger(int _loggingIntervalMinutes, int _rollingIntervalDays) {
			Init(_loggingIntervalMinutes, _rollingIntervalDays);
		}

		public EventLogger() {
			Init(0, 0);
		}

		public bool Enabled { get; set; }

		/// <summary>
		/// Can be called again: it resets the old history, starts a fresh one and drops the weight
		/// of the time average. The cleanup job is only registered when a timer exists and either
		/// interval is positive; any earlier registration of CleanUp is removed first, and the job
		/// first runs after one minute and then every 30 minutes.
		/// </summary>
		public void Init(int _loggingIntervalMinutes, int _rollingIntervalDays) {
			Enabled = true;

			if (history != null)
				history.Reset();

			history = new EventHistory();
			deltaCount = 0;

			loggingIntervalMinutes = _loggingIntervalMinutes;
			rollingIntervalDays = _rollingIntervalDays;

            if (Timer.Current != null) {
                if (loggingIntervalMinutes > 0 || rollingIntervalDays > 0) {
                    Timer.Current.Remove(CleanUp);
                    Timer.Current.AddRepeat(1 * Time.MS_MINUTE, 30 * Time.MS_MINUTE, CleanUp);
                }
            }
		}


		/// <summary>
		/// Replaces any previous mutex with a named one that other processes can share. A name
		/// without a case-insensitive Global\ prefix gets one, so events becomes Global\events. A
		/// null or empty name turns file locking off.
		/// </summary>
		public void UseSystemLock(string lockName) {
			if (systemLock != null) {
				systemLock.Close();
				systemLock = null;
			}
			if (!String.IsNullOrEmpty(lockName)) {
				if (!lockName.ToLower().StartsWith("global\\")) {
					lockName = "Global\\" + lockName;
				}
				systemLock = new Mutex(false, lockName);
			}
		}

		public void Reset() {
			history.Reset();
			counter++;
		}

		public void RequestHistory() {
			if (!Enabled)
				return;
			
			if (proxy != null) {
				proxy.RequestHistory();
			}
		}

		public void Add(IEventReport report) {
			AddReport(report);
		}
		public void ReportEvent(string desc, EventType type) {
			AddReport(new EventReport(desc, type));
		}
		public void ReportEvent(string desc, string param, EventType type) {
			AddReport(new EventReport(desc, type, param));
		}
		public void ReportEvent(string source, string desc, string param, EventType type) {
			AddReport(new EventReport(desc, type, source, param));
		}

		/// <summary>
		/// With a proxy, the report is handed to it, which sends it or buffers it when
		/// disconnected. When disconnected, NewEvent is raised here so listeners still see the
		/// report; when connected, local recording is left to reports arriving back through the
		/// proxy's EventReceived. Without a proxy, the report is recorded directly.
		/// </summary>
		void AddReport(IEventReport report) {
            if (!Enabled) return;
            
			if (proxy != null) {
				proxy.AddEvent(report);
				if (proxy.IsConnected)
					return;
				else
					OnNewEvent(report);
			} else {
				DoAddRecord(report);
			}
		}

		void DoAddRecord(IEventReport report) {
            if (!Enabled) return;
            
            history.Add(report);
			counter++;

			if (!string.IsNullOrEmpty(this.EventPath)) {
				WriteToFile(report);
			}

			OnCounterChanged(counter);
			OnNewEvent(report);
		}

		public int NmrRecord { get { return History.Count; } }
		public int Count { get { return History.Count; } }
		public IEventReport this[int i] { get { return History[i]; } }
		public int Counter { get { return counter; } }

		/// <summary>
		/// While a proxy is attached but disconnected, its unsent buffer is exposed instead of the
		/// local history, so Count, NmrRecord and the indexer follow it too.
		/// </summary>
		public IEventHistory History {
			get {
				if (proxy != null && !proxy.IsConnected)
					return proxy.Buffer;

				return history;
			}
		}

		public DateTime When { get { return Timer.Now + delta; } }
		/// <summary>
		/// Passes the difference between the given reference time and Timer.Now, in seconds, to the
		/// averaging in UpdateUTCDelta.
		/// </summary>
		public void UpdateTime(DateTime time) {
			double delta = (time - Timer.Now).TotalSeconds;

			UpdateUTCDelta(delta);
		}

		public string EventPath {
            get {
                return eventPath;
            }
            set {
                eventPath = value;
            }
		}
        
        
        protected void OnCounterChanged(int count) {
            EventHandler handler = CounterChanged;
            if (handler != null) {
                handler(this, new ValueArgs<int>(count));
            }
        }
        
        protected void OnNewEvent(IEventReport report) {
            EventReportHandler handler = NewEvent;
            if (handler != null) {
                handler(report);
            }
        }

        /// <summary>
        /// The new logger has both intervals at zero, so it registers no cleanup job and only
        /// forwards through the proxy.
        /// </summary>
        public static void InitialiseAsProxy(EventLoggerProxy proxy) {
            TheEventLog = new EventLogger();
            TheEventLog.Proxy = proxy;
        }
        
        /// <summary>
        /// Requires a timer because the new logger registers its cleanup job on it in Init.
        /// </summary>
        public static void InitialiseAsWriter(string eventPath, int loggingIntervalMinutes, int rollingIntervalDays) {
            if (IXMETRA.Timer.Current == null)
                throw new InvalidOperationException("Cannot initialise event logger without timer");
            
            TheEventLog = new EventLogger(loggingIntervalMinutes, rollingIntervalDays);
            TheEventLog.EventPath = eventPath;
        }

        public EventLoggerProxy Proxy {
            get { return proxy; }
            set { SetProxy(value); }
        }

        void SetProxy(EventLoggerProxy value) {
            if (proxy != null) {
                proxy.EventReceived -= DoAddRecord;
            }
            proxy = value;
            if (proxy != null) {
                proxy.EventReceived += DoAddRecord;
            }
        }

		/// <summary>
		/// Rounds the minute down to a multiple of the logging interval. With a 30-minute interval,
		/// an event at 14:47 goes to a name ending _1430.evt, preceded by two-digit year, month and
		/// day. With an interval of 0 the minute part is always 00, giving hourly files.
		/// </summary>
		string GetFilename(DateTime when) {
			int minutes = 0;
			if (loggingIntervalMinutes > 0) {
				minutes = when.Minute / loggingIntervalMinutes * loggingIntervalMinutes;
			}
			return String.Format("{0:00}{1:00}{2:00}_{3:00}{4:00}.evt", when.Year % 100, when.Month, when.Day, when.Hour, minutes);
		}

		/// <summary>
		/// Files are kept for the rolling days plus one logging interval; with 2 days and 30
		/// minutes that is 2*24*60+30 = 2910 minutes. A rolling interval below 1 turns deletion
		/// off.
		/// </summary>
		void CleanUp(object sender, EventArgs args) {
			if (rollingIntervalDays < 1)
				return;

			DoCleanUp((rollingIntervalDays * 24 * 60) + loggingIntervalMinutes, filename);
		}

		/// <summary>
		/// Age is measured from the time in the last written filename when there is one, otherwise
		/// from Timer.Now. Any exception ends the scan and leaves the remaining files for the next
		/// run; the elapsed time is traced either way.
		/// </summary>
		void DoCleanUp(int maxFileAgeMinutes, string localFilename) {
			if (string.IsNullOrEmpty(EventPath))
				return;

			DateTime cleanBegin = DateTime.Now;

			try {
				DateTime now;
				if (string.IsNullOrEmpty(localFilename)) {
					now = Timer.Now;
				}
				else {
					now = ConvertFilenameToDateTime(localFilename);
				}

				String[] files = Directory.GetFiles(EventPath, "*.evt");
				foreach (string file in files) {
					// A name that does not parse yields Timer.Now, so its age is taken against the
					// current clock.
					TimeSpan age = now - ConvertFilenameToDateTime(file);
					double minutesOld = age.TotalMinutes;

					if (minutesOld > maxFileAgeMinutes) {
						File.Delete(file);
					}
				}
			}
			catch (Exception) {
				// assume file does not exist
			}

			{
				DateTime cleanEnd = DateTime.Now;
				Trace.WriteLine("Time for cleanup: " + (cleanEnd - cleanBegin).TotalMilliseconds);
			}
		}

		/// <summary>
		/// Reads the yyMMdd_HHmm layout written by GetFilename from the name without its directory,
		/// taking the two-digit year as 20yy. A name that is too short or not numeric falls back to
		/// Timer.Now.
		/// </summary>
		DateTime ConvertFilenameToDateTime(string _filename) {
			try {
				string filename = Path.GetFileName(_filename);

				string y = filename.Substring(0, 2);
				string m = filename.Substring(2, 2);
				string d = filename.Substring(4, 2);
				string h = filename.Substring(7, 2);
				string mn = filename.Substring(9, 2);
				int year = int.Parse(y);
				int month = int.Parse(m);
				int day = int.Parse(d);
				int hour = int.Parse(h);
				int min = int.Parse(mn);

				return new DateTime(2000 + year, month, day, hour, min, 0);
			}
			catch (Exception) { }
			return Timer.Now;
		}

		/// <summary>
		/// Each call opens, appends one tab-separated line and closes the file. The mutex is taken
		/// before the writer opens, so another process holding the file is waited for, and it is
		/// released in finally only if it was acquired.
		/// </summary>
		void WriteToFile(IEventReport report) {
			string file = GetFilename(report.When);

			StreamWriter writer = null;
			bool locked = false;
			try {
                // Remembered before writing so that cleanup judges ages from the newest slot.
                if (filename != file) filename = file;
                
				if (systemLock != null) {
					systemLock.WaitOne();
					locked = true;
				}

                writer = GetWriter(Path.Combine(EventPath, filename));
				if (writer == null)
					return;

				// Line layout: time, type, the source when present, the description, the mode for
				// EventRecord reports (the tab before it is always written), then a tab and the
				// parameter when present.
				writer.Write(report.When);
				writer.Write("\t");
				writer.Write(report.Type);
				writer.Write("\t");
				if (!string.IsNullOrEmpty(report.Source)) {
					writer.Write(report.Source + "\t");
				}
				writer.Write(report.Desc);
				writer.Write("\t");
				EventRecord rec = report as EventRecord;
				if (rec != null) {
					writer.Write(rec.GetMode());
				}
				if (!string.IsNullOrEmpty(report.Param)) {
					writer.Write("\t");
					writer.Write(report.Param);
				}
				writer.WriteLine(string.Empty);
			}
			catch (Exception) {
				// A failed write drops the report silently; finally still closes the writer and
				// releases the mutex.
				return;
			}
			finally {
				if (writer != null) {
					writer.Close();
				}
				if (systemLock != null && locked) {
                    systemLock.ReleaseMutex();
				}
			}
		}

		/// <summary>
		/// The first sample is taken as it is. A sample more than 10 seconds away from the current
		/// average restarts the average from that sample and logs a warning. Otherwise it is
		/// blended into a running mean: an average of 2.0 s over 3 samples plus a new 6.0 s gives
		/// (2*3+6)/4 = 3.0 s. The weight stops growing at 100, so later samples still move the
		/// average a little.
		/// </summary>
		void UpdateUTCDelta(double secs) {
		    if (deltaCount <= 0) {
		        deltaCount = 1;
		        delta = TimeSpan.FromSeconds(secs);
		        TheEventLog.ReportEvent("Using UTC Time", EventType.Information);
                return;
		    }

            double oldDelta = delta.TotalSeconds;
		    double change = secs - oldDelta;
		    
		    if (change < -10 || change > 10) {
		        deltaCount = 1;
		        delta = TimeSpan.FromSeconds(secs);
		        TheEventLog.ReportEvent(string.Format(" >{0:0}s Time-Shift Detected", change), EventType.Warning);
                return;
		    }
		    
		    delta = TimeSpan.FromSeconds(((oldDelta * deltaCount) + secs) / (deltaCount + 1));
		    if (deltaCount < 100) deltaCount++;
		}

		/// <summary>
		/// Opens the file for appending. If the directory is missing, it is created and the open is
		/// tried once more. Any other failure returns null, and WriteToFile then skips the report.
		/// </summary>
		static StreamWriter GetWriter(string fullname) {
			try {
                return new StreamWriter(fullname, true);
			}
			catch (DirectoryNotFoundException) {
				try {
					if (Directory.CreateDirectory(Path.GetDirectoryName(fullname)) == null) {
						return null;
					}
				}
				catch (Exception) {
					return null;
				}
				try {
                    return new StreamWriter(fullname, true);
				}
				catch (Exception) {}
			}
			catch (Exception) {}
			return null;
		}
	}
}
