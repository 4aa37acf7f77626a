/*
 * Writes log records from registered streams into a series of .alf files in one directory, and
 * rolls over to a new file when the chosen logging mode asks for it. Callers register streams with
 * AddStream and get back a BytesHandler. Each call to that handler goes through WriteMessage,
 * which checks for rollover, stamps the record with milliseconds since midnight and passes it to
 * the current LoggingStream, which buffers bytes and writes them to disk. Every file starts with a
 * header of control messages, and the name, size and change messages sit in fixed slots whose file
 * offsets are kept so they can be overwritten in place later. Two timers drive background work:
 * one flushes the buffer on a ten-second cycle, and a cleanup thread runs disk-space cleanup every
 * ten minutes and the mode's old-file cleaner after each new file opens.
 */
using System;
using System.IO;
using System.Collections.Generic;

using IXMETRA.IO;

namespace IXMETRA.IO
{
	public class ALFWriter 
	{
		// max file size
		public static int FileSizeLimit = 1024 * 1024;
		/// <summary>
		/// Used as the padding width for the file name in the name message, so a later name can
		/// overwrite the blank one written when the file opened.
		/// </summary>
		static int NameLen = 32;

		/// <summary>
		/// Uses the shared Timer.Current for the ten-second flush cycle; the second constructor
		/// lets a caller supply another timer.
		/// </summary>
		public ALFWriter(DiskSpace _reserveDisk, TimeSpan _writeEvery)
		{
			Init(_reserveDisk, _writeEvery, Timer.Current);
		}

		public ALFWriter(DiskSpace _reserveDisk, TimeSpan _writeEvery, Timer timer)
		{
			Init(_reserveDisk, _writeEvery, timer);
		}

		/// <summary>
		/// Resets state and selects size-based mode with FileSizeLimit as the default. It builds a
		/// version record from the WinForms product name and version, starts the cleanup thread and
		/// registers the two repeating jobs.
		/// </summary>
		public void Init(DiskSpace _reserveDisk, TimeSpan _writeEvery, Timer timer)
		{
            path = "";
            nextHandle = 1;
            isLogging = false;
            streams = new List<StreamWriter>();

            reserveDisk = _reserveDisk;
            writeEvery = _writeEvery;
		
			// The default size-based mode has no cleaner attached, so the mode deletes no old
			// files until interval mode, with its one-day rolling cleaner, is selected.
			SetSizedBasedLogging();

			version = new ALFVersion(System.Windows.Forms.Application.ProductName, 
									 101, 
									 "Version " + System.Windows.Forms.Application.ProductVersion);

			cleanupThread = new TimerThread("AlfWriter cleanup thread", 0x02C6, 1.0 / 30 );
			cleanupThread.Start();

			// DiskCleanup repeats every 600000 ms on the cleanup thread, keeping directory scans
			// and deletes off the caller's timer.
			cleanupThread.TheTimer.AddRepeat( 0, (int) TimeSpan.FromMinutes(10).TotalMilliseconds, DiskCleanup);
			// LogStreamCycle repeats every 10000 ms on the supplied timer. Files are opened with
			// writeEvery, so this cycle is what moves buffered bytes to disk, and data can reach
			// the file up to writeEvery plus ten seconds late.
			timer.AddRepeat( 0, (int) TimeSpan.FromSeconds(10).TotalMilliseconds, LogStreamCycle);
		}

		/// <summary>
		/// Replacing the mode leaves the open file alone; the new mode's rules apply from the next
		/// rollover check in WriteMessage.
		/// </summary>
		public void SetSizedBasedLogging(int size)
		{
			loggingMode = new SizeBasedLogging(size);
		}

		/// <summary>
		/// A fresh IntervalBasedLogging starts with prevHandle -1, so if it is switched in while
		/// logging, the next WriteMessage rolls over to a new file at once.
		/// </summary>
		public void SetIntervalBasedLogging(TimeSpan interval)
		{
			loggingMode = new IntervalBasedLogging(interval);
		}

        public void SetIntervalBasedLogging(TimeSpan interval, TimeSpan rollingInterval)
        {
            loggingMode = new IntervalBasedLogging(interval, rollingInterval);
        }
        
        /// <summary>
        /// Both states pick a built-in mode with default parameters. Setting the value already in
        /// effect is ignored, so the current mode object and its interval state are kept.
        /// </summary>
        public bool SizeLogging
		{
			get 
			{
				return (loggingMode as SizeBasedLogging) != null; 
			}
			set 
			{
				if ( SizeLogging == value )
					return;

				if ( value )
				{
					SetSizedBasedLogging();
				}
				else
				{
					SetIntervalBasedLogging();
				}
			}
		}

		/// <summary>
		/// Only the two built-in modes can be set, so this is always the opposite of SizeLogging.
		/// </summary>
		public bool IntervalLogging
		{
			get 
			{
				return (loggingMode as IntervalBasedLogging) != null;
			}
			set 
			{
				if ( IntervalLogging == value )
					return;

				if ( value )
				{
					SetIntervalBasedLogging();
				}
				else
				{
					SetSizedBasedLogging();
				}
			}
		}

		/// <summary>
		/// Reads the static FileSizeLimit at call time, so changing FileSizeLimit affects only
		/// later calls.
		/// </summary>
		public void SetSizedBasedLogging()
		{
			SetSizedBasedLogging(FileSizeLimit);
		}

		/// <summary>
		/// Defaults: a new file every 30 minutes, and after each rollover files more than one day
		/// older than the newest file are deleted.
		/// </summary>
		public void SetIntervalBasedLogging()
		{
			SetIntervalBasedLogging(TimeSpan.FromMinutes(30), TimeSpan.FromDays(1));
		}

		/// <summary>
		/// If the directory is missing, the setter creates it only when its root exists. Otherwise
		/// the path is still stored, and StartLogging tries to create it later.
		/// </summary>
		public string Path
		{
			get { return path; }
			set 
			{ 
				if ( isLogging ) {
					throw new ArgumentException("Can't change path while logging", "Path");
				}

				path = value; 
				if (!Directory.Exists(path)) 
				{ 
					string root = System.IO.Path.GetPathRoot(path);  
					if (Directory.Exists(root)) { Directory.CreateDirectory(path); } 
				}
			}
		}

		/// <summary>
		/// Both StartLogging and StopLogging return early when already in the requested state.
		/// </summary>
		public bool IsLogging
		{
			get { return isLogging; }
			set
			{
                if (value) {
                    StartLogging();
                }
                else {
                    StopLogging();
                }
			}
		}

		/// <summary>
		/// Returns path, handle counter, logging flag and stream list to their starting values; the
		/// logging mode, the open logging stream and the timers are left as they are.
		/// </summary>
		public void Reset()
		{
			path = string.Empty;
			nextHandle = 1;
			isLogging = false;
			streams.Clear();
		}

		/// <summary>
		/// The int overloads wrap ident in an Index. Overloads without staticData pass null, so no
		/// static-data record is written for that stream.
		/// </summary>
		public BytesHandler AddStream(
			string name,
			int ident,
			ALFStream.Type dataType,
			ALFStream.Type compType,
			ALFStaticData staticData)
		{
			return AddStream(name, new Index(ident), dataType, compType, staticData);
		}

		public BytesHandler AddStream(
			string name,
			int ident,
			ALFStream.Type dataType,
			ALFStream.Type compType)
		{
			return AddStream(name, new Index(ident), dataType, compType,null);
		}


		public BytesHandler AddStream(
			string name, 
			Index index, 
			ALFStream.Type dataType, 
			ALFStream.Type compType)
		{
            return AddStream(name, index, dataType, compType, (ALFStaticData)null);
        }

        public BytesHandler AddStream(
            string name,
            Index index,
            ALFStream.Type dataType,
            ALFStream.Type compType,
            ALFStaticData staticData)
        {
            // Handles are handed out in order starting at 1 and are not reused until Init or Reset
            // sets the counter back.
            int nHandle = nextHandle++;
            StreamWriter writer = new StreamWriter(nHandle, name, index, dataType, compType, staticData);
            // Linking the writer back to this ALFWriter is what makes the returned handler deliver
            // data; a StreamWriter with no Writer drops its bytes.
            writer.Writer = this;
            streams.Add(writer);

            // Adding a stream mid-file changes the stream set, so a new control block is appended
            // and chained from the previous one. The current change slot is overwritten with the
            // offset where the new State message starts. Example: if the change slot sits at 120
            // and data now ends at 5000, the slot at 120 is rewritten to hold 5000, and the new
            // State message and a fresh change slot are written from 5000 on.
            if (isLogging) {
                int offset = loggingStream.Position;
                WriteChangeMessage(offset);
                WriteControlMessage(Timer.Now);
                // Zeroing changeOffset makes the next WriteChangeMessage append a new slot and
                // record its position instead of overwriting the old one.
                changeOffset = 0;
                WriteChangeMessage(0);
                WriteStartMessage();
            }

            // The returned delegate is bound to this stream's handle. Static data is not written
            // here, only at file open by WriteStaticData.
            return new BytesHandler(writer.WriteBytes);
        }

        /// <summary>
        /// IO streams always use the IODataType and IODeviceType pair and carry no static data.
        /// </summary>
        public BytesHandler AddIOStream(string name, int ident)
        {
            return AddStream(
				name, 
				new Index(ident), 
				ALFStream.IODataType, 
				ALFStream.IODeviceType);
        }

		public BytesHandler AddIOStream(
			string name, 
			Index index)
		{
			return AddStream(
				name, 
				index,
				ALFStream.IODataType,
				ALFStream.IODeviceType);
		}

        /// <summary>
        /// Any exception from StartLogging, such as a missing path or a failure to create the
        /// directory or file, turns into false.
        /// </summary>
        public bool TryStartLogging()
        {
            try {
                StartLogging();
                return true;
            }
            catch (Exception ) {
                return false;
            }
        }

        /// <summary>
        /// Creates the directory if needed, then opens the first file under a name the logging mode
        /// derives from the current Timer.Now.
        /// </summary>
        public void StartLogging()
        {
            if (isLogging)
                return;

            if (String.IsNullOrEmpty(path)) {
                throw new ArgumentException("Can't start logging without a valid path", "path");
            }

            if (!Directory.Exists(path)) 
                Directory.CreateDirectory(path);

            OpenFile();
        }

        public void StopLogging()
        {
            if (!isLogging)
                return;

            // An empty next name leaves the file's name slot blank, marking it as the last file of
            // the run. The size slot is still rewritten with the final record count and last write
            // time.
            CloseFile(String.Empty);
            isLogging = false;
        }

        public void WriteMessage(int handle, Bytes data)
        {
            // if not logging, bail
            if (!isLogging)
                return;

            DateTime now = Timer.Now;

            // The rollover check runs before the record is counted or written, so the record that
            // triggers it becomes the first data record of the new file. Size here counts the file
            // position plus bytes still in the buffer.
            if (loggingMode.RequiresNewFile(nRecord,loggingStream.Size, now )) {
                string nextFileName = loggingMode.CreateFileName(now);
                OpenFile(nextFileName, now);
            }

            // lastWrite and nRecord feed the size message that CloseFile rewrites when the file
            // ends.
            lastWrite = now;
            nRecord++;

            ALFMessage message = new ALFMessage();
            message.Handle = handle;
            // Milliseconds since midnight, from 0 to 86399999, so the stamp repeats every day; the
            // full date and time are carried by the State message and the file name. Example:
            // 14:30:05.250 gives 52205 s, which becomes 52205250.
            message.TimeStamp = (uint)lastWrite.TimeOfDay.TotalMilliseconds;
            message.Data = data;

            WriteMessage(message);
        }

        /// <summary>
        /// Buffered path used for data records and header messages; the bytes reach the file on the
        /// next Flush.
        /// </summary>
        public void WriteMessage(ALFMessage message)
        {
            // if not logging, bail
            if (!isLogging)
                return;

            // write out the message
            loggingStream.Write(message);
        }

        /// <summary>
        /// Unbuffered path that writes at the file stream's current position. WriteOffsetMessage
        /// needs it after seeking back to a slot, because buffered bytes would not be written until
        /// after the position is restored.
        /// </summary>
        public void WriteMessageDirect(ALFMessage message)
        {
            // if not logging, bail
            if (!isLogging)
                return;

            // write out the message
            loggingStream.WriteDirect(message);
        }

		/// <summary>
		/// Deletes old log files from a directory, given the name of the newest file.
		/// </summary>
		public interface ICleaner
		{
			void CleanUpDirectory(string directory, string file);
		}

		public class IntervalCleaner : ICleaner
		{
			private TimeSpan interval;
			
			public IntervalCleaner(TimeSpan _interval)
			{
				interval = _interval;
			}

			/// <summary>
			/// The cut-off is the time in the newest file's name minus interval. Every *.alf file
			/// whose name parses to an earlier time is deleted, except the newest file itself.
			/// Example with one day: if the newest file is stamped 14:30:00, files stamped before
			/// 14:30:00 of the previous day are deleted. Names that do not parse are left alone,
			/// and if the newest name does not parse, nothing is deleted. Any exception stops the
			/// scan and is swallowed.
			/// </summary>
			public virtual void CleanUpDirectory(string directory, string file)
			{
				try
				{
					DateTime cutOff = DateTime.MinValue;
					if (!TryParseFileName(file, ref cutOff)) {
						return;
					}

					cutOff = cutOff - interval;

					string[] files = Directory.GetFiles(directory,"*.alf");
					
					DateTime when = DateTime.MinValue;
					foreach (string filePath in files) {
						string fileName = System.IO.Path.GetFileName(filePath);
						if (TryParseFileName(fileName, ref when)) {
							if (when < cutOff && fileName != file) {
								File.Delete(filePath);
							}
						}
					}
				}
				catch (Exception) {}
			}
		}

		/// <summary>
		/// Decides when WriteMessage must roll over, names new files and prunes old ones;
		/// RequiresNewFile may change the mode's own state.
		/// </summary>
		public interface ILoggingMode
		{
			bool RequiresNewFile(int nRecord, int fileSize, DateTime now);
			string CreateFileName(DateTime now);
			void CleanUpDirectory(string directory, string file);
		}

		public class SizeBasedLogging : ILoggingMode
		{
			private int maxFileSize;
			private ICleaner cleaner;

			public SizeBasedLogging(int _maxFileSize)
			{
				maxFileSize = _maxFileSize;
			}

			public SizeBasedLogging(int _maxFileSize, TimeSpan rollingInterval)
			{
				maxFileSize = _maxFileSize;
				cleaner = new IntervalCleaner(rollingInterval);
			}

			/// <summary>
			/// nRecord counts data records already in the file, so the first 50 records never
			/// trigger a rollover whatever the size. With 50 records written, the next one is
			/// checked against the limit.
			/// </summary>
			public virtual bool RequiresNewFile(int nRecord, int fileSize, DateTime now)
			{
				if (nRecord < 50) {
					return false;
				}

				// The comparison is strictly greater, so a file exactly at maxFileSize does not
				// roll; a file can pass the limit by the last record written.
				return fileSize > maxFileSize;
			}
		
			public virtual string CreateFileName(DateTime now)
			{
				return StandardFileName(now);
			}

			public virtual void CleanUpDirectory(string directory, string file)
			{
				if (cleaner == null)
					return;

				cleaner.CleanUpDirectory(directory,file);
			}
		}

		public class IntervalBasedLogging : ILoggingMode
		{
			private TimeSpan interval;
			/// <summary>
			/// Index of the time slot the open file covers; -1 until the first file is named.
			/// </summary>
			private int prevHandle;
			private ICleaner cleaner;

			public IntervalBasedLogging(TimeSpan _interval)
			{
				interval = _interval;
				prevHandle = -1;
			}

			public IntervalBasedLogging(TimeSpan _interval, TimeSpan rollingInterval)
			{
				interval = _interval;
				prevHandle = -1;

				cleaner = new IntervalCleaner(rollingInterval);
			}

			public virtual bool RequiresNewFile(int nRecord, int fileSize, DateTime now)
			{	
				// The slot is the count of whole intervals since midnight. Example with 30
				// minutes: 14:47:10 is 53230 s, and 53230 / 1800 = 29.57, truncated to 29. Slot
				// numbers restart at 0 after midnight, so a change of day also forces a new file.
				int handle = (int)(now.TimeOfDay.TotalSeconds / interval.TotalSeconds);
				if (handle == prevHandle) {
					return false;
				}

				// Storing the slot means only the first write in a new slot returns true; later
				// writes in the same slot return false.
				prevHandle = handle;
				return true;
			}

			public virtual string CreateFileName(DateTime now)
			{
				// Setting prevHandle here ties the file opened by StartLogging to its slot, so the
				// next write in that slot does not roll over again.
				prevHandle = (int)(now.TimeOfDay.TotalSeconds / interval.TotalSeconds);
				// The name uses the slot's start, not the write time. Slot 29 with 1800 s is 52200
				// s after midnight, or 14:30:00, so the name ends in _143000.alf.
				DateTime logDateTime = now.Date + TimeSpan.FromSeconds(prevHandle * interval.TotalSeconds);
				return StandardFileName(logDateTime);
			}

			public virtual void CleanUpDirectory(string directory, string file)
			{
				if (cleaner == null)
					return;

				cleaner.CleanUpDirectory(directory,file);
			}
		}

		/// <summary>
		/// Holds the ALFStream descriptor that State messages list, and forwards the stream's data
		/// to the owning ALFWriter under its handle.
		/// </summary>
		public class StreamWriter
		{
			ALFStream stream;
			ALFWriter writer;
			ALFStaticData staticData;

            public StreamWriter(int handle,
                                string name,
                                Index index,
                                ALFStream.Type dataType,
                                ALFStream.Type compType,
                                ALFStaticData _staticData)
            {
                stream = new ALFStream();
                stream.Handle = handle;
                stream.CompName = name;
                stream.CompIndex = index;
                stream.DataType = dataType;
                stream.CompType = compType;
                staticData = _staticData;
            }

            public ALFWriter Writer
            {
                set { writer = value; }
            }

            public bool HasStaticData
            {
                get { return staticData != null; }
            }

            /// <summary>
            /// Does nothing until Writer is set; ALFWriter.WriteMessage then drops the bytes while
            /// not logging.
            /// </summary>
            public void WriteBytes(Bytes bytes)
            {
                if (writer != null)
                    writer.WriteMessage(stream.Handle, bytes);
            }

            public Bytes GetStaticData()
            {
                // The delegate is read into a local once, and that local is used for both the null
                // check and the call.
                ALFStaticData staticDataGetter = staticData;
                if (staticDataGetter == null)
                    return null;

                return staticDataGetter();
            }

            public ALFStream Stream
            {
                get { return stream; }
            }
        }

        // Message/File class ----------------------------------------------
        public class LoggingStream : IDisposable
        {
            /// <summary>
            /// Buffer limit in bytes for size-driven flushing; 0 marks a stream opened with the
            /// TimeSpan constructor, which flushes only on time.
            /// </summary>
            int maxSize;

            /// <summary>
            /// The open FileStream; null after Close or a failed open, and then writes to the file
            /// are skipped.
            /// </summary>
            System.IO.Stream loggingStream;
            /// <summary>
            /// Encoded messages not yet written to the file.
            /// </summary>
            Bytes bytes;
            /// <summary>
            /// The time after which Cycle flushes; it is moved forward by maxTime on every Flush.
            /// </summary>
            DateTime flushAt;
            TimeSpan maxTime;

            /// <summary>
            /// FileMode.Create replaces an existing file of the same name, and FileShare.Read lets
            /// other readers open the log while it is being written.
            /// </summary>
            public LoggingStream(string filePath,
                                 int _maxSize)
            {
                maxSize = _maxSize;

                bytes = new Bytes();
                // The buffer is flushed only after it passes maxSize, so it can hold up to the
                // limit plus one message.
                bytes.Reserve(maxSize * 2); // bleed over

                try {
                    loggingStream = new FileStream(filePath,
						FileMode.Create, 
						FileAccess.ReadWrite, 
						FileShare.Read);
                }
                catch (Exception) {
                    loggingStream = null;
                    throw;
                }
            }

            /// <summary>
            /// Time-driven constructor, used by OpenFile with writeEvery. Write never flushes on
            /// size here, so data stays in memory until Cycle or an explicit Flush.
            /// </summary>
            public LoggingStream(string filePath,
                                 TimeSpan _maxTime)
            {
                // maxSize 0 makes Write skip the size check and lets Cycle do the timed flush.
                maxSize = 0;

                maxTime = _maxTime;

                bytes = new Bytes();
                bytes.Reserve(5000); // bleed over

                flushAt = Timer.Now + maxTime;

                try {
                    loggingStream = new FileStream(filePath,
						FileMode.Create, 
						FileAccess.ReadWrite, 
						FileShare.Read);
                }
                catch (Exception) {
                    loggingStream = null;
                    throw;
                }

            }

            /// <summary>
            /// Called by LogStreamCycle every ten seconds. It returns at once for size-driven
            /// streams and otherwise flushes once flushAt has passed. Example: with a 5 s
            /// writeEvery, flushAt can pass between two ticks, so the flush happens at the next 10
            /// s tick.
            /// </summary>
            public void Cycle()
            {

                if (maxSize > 0)
                    return;

                if (Timer.Now < flushAt)
                    return;

                Flush();
            }

            /// <summary>
            /// Writes the whole buffer at the file's current position and restarts the timed
            /// window.
            /// </summary>
            public void Flush()
            {
                WriteDirect(bytes);
                bytes.Empty();
                flushAt = Timer.Now + maxTime;
            }

            public virtual void Close()
            {
                // Flushing first gets buffered records into the file before it closes.
                Flush();

                if (loggingStream != null) {
                    loggingStream.Close();
                }
                loggingStream = null;
                Dispose(true);
                GC.SuppressFinalize(this);
            }


            // write out the message
            public void Write(ALFMessage msg)
            {
                // if not logging, bail
                if (loggingStream == null) {
                    return;
                }

                // encoder the bytes
                Bytes bytes = msg.Encode();

                // write out the message
                Write(bytes);
            }


            // write out some bytes
            public void Write(Bytes data)
            {
                // For size-driven streams, the buffer is flushed as soon as it grows past maxSize.
                bytes.Add(data);

                if (maxSize > 0 && bytes.Length > maxSize)
                    Flush();
            }


            // write out the message
            public void WriteDirect(ALFMessage msg)
            {
                // if not logging, bail
                if (loggingStream == null) {
                    return;
                }

                // encoder the bytes
                Bytes bytes = msg.Encode();

                // write out the message
                WriteDirect(bytes);
            }


            // write out some bytes
            public void WriteDirect(Bytes data)
            {
                // if not logging, bail
                if (loggingStream == null) {
                    return;
                }

                // write out message
                try {
                    // Writes at the current position and flushes the FileStream; exceptions from
                    // either call are caught and ignored.
                    loggingStream.Write(data.Data, 0, data.Length);
                    loggingStream.Flush();
                }
                catch (Exception) {
                }
            }

            /// <summary>
            /// Both getter and setter flush first, so pending bytes land before the position is
            /// read or moved. The getter therefore reports the real end of all data written, which
            /// WriteOffsetMessage and AddStream rely on for slot offsets. With no file, the getter
            /// returns the buffer length, which is 0 right after the flush.
            /// </summary>
            public int Position
            {
                get
                {
                    Flush();
                    if (loggingStream != null)
                        return (int)loggingStream.Position;

                    return bytes.Length;
                }
                set {
                    Flush();
                    if (loggingStream != null)
                        loggingStream.Position = value;
                }
            }
            /// <summary>
            /// Unlike Position this does not flush: it adds the buffered bytes to the file
            /// position, so size-based rollover counts data not yet on disk.
            /// </summary>
            public int Size
            {
                get
                {
                    int nBytes = bytes.Length;
                    if (loggingStream != null)
                        nBytes += (int)loggingStream.Position;

                    return nBytes;
                }
            }

            /// <summary>
            /// Disposing is the same as Close, which flushes and closes the file.
            /// </summary>
            public void Dispose()
            {
                Close();
            }

            public void Dispose(bool disposing)
            {
            }

        }

        // Fields
        ALFVersion version;
        /// <summary>
        /// Directory for all log files; the Path setter refuses changes while logging.
        /// </summary>
        string path;

        /// <summary>
        /// Registered streams in handle order; every State message lists them all.
        /// </summary>
        List<StreamWriter> streams;

        /// <summary>
        /// Set by Init and replaced only by the Set...Logging methods, so it is never null after
        /// construction.
        /// </summary>
        ILoggingMode loggingMode;
        int nextHandle;
        bool isLogging;

		/// <summary>
		/// Stream for the current file; null before the first file and after CloseFile.
		/// </summary>
		LoggingStream loggingStream;
        /// <summary>
        /// Data records written to the current file through WriteMessage(int, Bytes); header
        /// messages are not counted.
        /// </summary>
        int nRecord;
        /// <summary>
        /// Time of the last data record; it is written into the size slot.
        /// </summary>
        DateTime lastWrite;

        /// <summary>
        /// File positions of the name, size and change slots in the current file. 0 means the slot
        /// is not written yet, so the next write appends it instead of overwriting.
        /// </summary>
        int nameOffset;
        int sizeOffset;
        int changeOffset;

        /// <summary>
        /// Disk space to keep free; passed to DiskSpaceMonitor by DiskCleanup.
        /// </summary>
        DiskSpace reserveDisk;
		/// <summary>
		/// Flush interval given to each LoggingStream that OpenFile creates.
		/// </summary>
		TimeSpan writeEvery;
		
		TimerThread cleanupThread;

        /// <summary>
        /// Name of the newest file, passed from OpenFile to RunLoggingModeCleaner on the cleanup
        /// thread.
        /// </summary>
        string loggingModeCleanupFile;

        // DISK MANAGEMENT METHODS  -------------------------------------------
		public void DiskCleanup(object sender, EventArgs args)
		{
			// Builds a new DiskSpaceMonitor on the current Path and reserve each time the
			// ten-minute repeat fires.
			DiskSpaceMonitor monitor = new DiskSpaceMonitor( Path, reserveDisk );
			monitor.CleanUp();
		}

		public void DiskCleanup()
        {
			// Lets callers request an extra cleanup right away; the request is ignored when not
			// logging.
			if ( isLogging )
				cleanupThread.TheTimer.FireASAP( DiskCleanup );
        }

		/// <summary>
		/// Runs on the timer given to Init and does nothing while no file is open.
		/// </summary>
		public void LogStreamCycle(object sender, EventArgs args)
		{
			if ( loggingStream != null )
				loggingStream.Cycle();
		}

        // FILE METHODS  ------------------------------------------------------

		public static bool TryParseFileName(string fileName, ref DateTime now)
		{
			// Reads the layout StandardFileName produces: characters 0-5 give year, month and day,
			// character 6 is skipped, and 7-12 give hour, minute and second. The two-digit year is
			// taken as 2000 plus the value. A name that is too short, not numeric or an impossible
			// date returns false and leaves now unchanged.
			try {
				int fullYear = int.Parse(fileName.Substring(0,2)) + 2000;
				int month = int.Parse( fileName.Substring(2, 2));
				int day = int.Parse( fileName.Substring( 4, 2 ));

				int hour = int.Parse( fileName.Substring( 7, 2 ));
				int minute = int.Parse( fileName.Substring( 9, 2 ));
				int second = int.Parse( fileName.Substring( 11, 2 ));

				now = new DateTime(fullYear,month,day,hour,minute, second );
				return true;
			}
			catch (Exception) {
			}

			return false;
		}

        // create the standard file name
        public static string StandardFileName(DateTime when)
        {
            // Two digits each for year modulo 100, month, day, hour, minute and second, with an
            // underscore between date and time. Sub-second parts are dropped, so names differ only
            // at one-second resolution.
            return String.Format("{0:00}{1:00}{2:00}_{3:00}{4:00}{5:00}.alf", 
									when.Year % 100, 
									when.Month, 
									when.Day,
									when.Hour, 
									when.Minute, 
									when.Second);
        }

        // Open a log file
        private void OpenFile()
        {
            // Used by StartLogging; the mode picks the name from the current time.
            DateTime now = Timer.Now;
            string file = loggingMode.CreateFileName(now);
            OpenFile(file, now);
        }

        // Open a log file
        private void OpenFile(string nextFileName, DateTime now)
        {
            // When already logging this is a rollover. The old file gets the new file's name in
            // its name slot and its final size before closing, which links consecutive files.
            if (isLogging) {
                CloseFile(nextFileName);
            }

            // start up
            string filePath = System.IO.Path.Combine(path, nextFileName);

			// close any existing logging stream
			if ( loggingStream != null )
				loggingStream.Close();

			// create a new logging stream
			loggingStream = new LoggingStream(filePath, writeEvery);

            // we're logging
            isLogging = true;

            // reset offsets
            nameOffset = 0;
            sizeOffset = 0;
            changeOffset = 0;
            lastWrite = now;

            // Write the Initial Control Message
            WriteControlMessage(now);
            // Name, change and size messages go in early so their offsets are recorded as they are
            // first written; CloseFile and AddStream later overwrite them in place.
            WriteNameMessage(String.Empty);         // Clear name
            WriteChangeMessage(0);                  // No Change
            // The size slot starts with whatever nRecord and lastWrite hold now; CloseFile
            // overwrites it with the final values.
            WriteSizeMessage();
            WriteVersionMessage();
            WriteStartMessage();
            // Each stream's static data follows the start message, so it appears at the top of
            // every file.
            WriteStaticData();
            WriteLiveMessage();

            lastWrite = now;
            // Counting restarts after the header, so RequiresNewFile sees only this file's data
            // records.
            nRecord = 0;

            loggingModeCleanupFile = nextFileName;
            // Old-file cleanup is queued onto the cleanup thread so this call does not wait for a
            // directory scan; the field carries the file name across.
            cleanupThread.TheTimer.FireASAP(RunLoggingModeCleaner);
        }

        // Close the current files
        private void CloseFile(string nextFileName)
        {
            // An empty name keeps the blank name slot written by OpenFile.
            if (!String.IsNullOrEmpty(nextFileName)) {
                WriteNameMessage(nextFileName);
            }
            // The size slot is rewritten while the stream is still open; the Close that follows
            // flushes the remaining buffered records.
            WriteSizeMessage();
            loggingStream.Close();
            loggingStream = null;

            isLogging = false;
        }

        /// <summary>
        /// Builds a State message holding the time of day, the full date and time, and the
        /// descriptors of every registered stream in handle order. It is written at file open and
        /// whenever AddStream adds a stream while logging, and it goes through the buffer rather
        /// than a slot.
        /// </summary>
        private void WriteControlMessage(DateTime now)
        {
            // Load up a control message
            ALFMessage message = new ALFMessage();
            message.Handle = ALFMessage.ControlID;
            message.TimeStamp = (uint)now.TimeOfDay.TotalMilliseconds;
            message.Data = new Bytes();
            message.Data.Capacity = 1024;

            BytesWriter messageWriter = new BytesWriter(message.Data);
            messageWriter.Position = 0;

            // All control messages are encoded with ByteOrder.PC.
            OrderedBinaryWriter writer = new OrderedBinaryWriter(messageWriter, ByteOrder.PC );

            // Message Header    
            writer.WriteShort((short)ALFHeader.ControlType.State);
            writer.WriteDateTime(now);

            int nStream = streams.Count;
            ALFStreamSet set = new ALFStreamSet();
            for (int i = 0; i < nStream; i++) {
                set.Add(streams[i].Stream);
            }
            set.WriteTo(writer);
            writer.Flush();

            // Write a Control Message
            WriteMessage(message);
        }

        private void WriteNameMessage(string name)
        {
            // Load up a control message
            ALFMessage message = new ALFMessage();
            message.Handle = ALFMessage.ControlID;
            message.TimeStamp = (uint)Timer.Now.TimeOfDay.TotalMilliseconds;
            message.Data = new Bytes();
            message.Data.Capacity = 34;

            BytesWriter messageWriter = new BytesWriter(message.Data);
            messageWriter.Position = 0;

            string inputString = Utility.PaddedString(name, NameLen, false);

            OrderedBinaryWriter writer = new OrderedBinaryWriter(messageWriter, ByteOrder.PC );

            // Message Header    
            writer.Write((short)ALFHeader.ControlType.Name);
            writer.Write(inputString);
            writer.Flush();

            // Goes into the name slot: the first call in a file appends it, and later calls
            // overwrite it.
            WriteOffsetMessage(message, ref nameOffset);
        }

        /// <summary>
        /// Holds the offset of the next State block, with 0 meaning none yet; AddStream uses it to
        /// chain control blocks.
        /// </summary>
        private void WriteChangeMessage(int offset)
        {
            // Load up a control message
            ALFMessage message = new ALFMessage();
            message.Handle = ALFMessage.ControlID;
            message.TimeStamp = (uint)Timer.Now.TimeOfDay.TotalMilliseconds;
            message.Data = new Bytes();
            message.Data.Capacity = 8;

            BytesWriter messageWriter = new BytesWriter(message.Data);
            messageWriter.Position = 0;

            OrderedBinaryWriter writer = new OrderedBinaryWriter(messageWriter, ByteOrder.PC );
            // Message Header    
            writer.Write((short)ALFHeader.ControlType.Change);
            writer.Write(offset);
            writer.Flush();

            WriteOffsetMessage(message, ref changeOffset);
        }

        private void WriteSizeMessage()
        {
            // Load up a control message
            ALFMessage message = new ALFMessage();
            message.Handle = ALFMessage.ControlID;
            message.TimeStamp = (uint)Timer.Now.TimeOfDay.TotalMilliseconds;
            message.Data = new Bytes();
            message.Data.Capacity = 20;

            BytesWriter messageWriter = new BytesWriter(message.Data);
            messageWriter.Position = 0;

            OrderedBinaryWriter writer = new OrderedBinaryWriter(messageWriter, ByteOrder.PC );
            // Message Header    
            writer.Write((short)ALFHeader.ControlType.Size);
            // Record count and last write time; CloseFile's call carries the final values for the
            // file.
            writer.Write(nRecord);
            writer.WriteDateTime(lastWrite);
            writer.Flush();

            WriteOffsetMessage(message, ref sizeOffset);
        }

        /// <summary>
        /// The version record is written once per file at open and is not a slot.
        /// </summary>
        private void WriteVersionMessage()
        {
            ALFMessage message = new ALFMessage();
            message.Handle = ALFMessage.ControlID;
            message.TimeStamp = (uint)Timer.Now.TimeOfDay.TotalMilliseconds;
            message.Data = new Bytes();
            message.Data.Capacity = 100;

            BytesWriter messageWriter = new BytesWriter(message.Data);
            messageWriter.Position = 0;

            OrderedBinaryWriter writer = new OrderedBinaryWriter(messageWriter, ByteOrder.PC );
            writer.Write((short)ALFHeader.ControlType.Version);
            version.WriteTo(writer);
            writer.Flush();

            WriteMessage(message);
        }

        /// <summary>
        /// Written after each State block, both at file open and from AddStream.
        /// </summary>
        private void WriteStartMessage()
        {
            // Load up a control message
            ALFMessage message = new ALFMessage();
            message.Handle = ALFMessage.ControlID;
            message.TimeStamp = (uint)Timer.Now.TimeOfDay.TotalMilliseconds;
            message.Data = new Bytes();
            message.Data.Capacity = 2;

            BytesWriter messageWriter = new BytesWriter(message.Data);
            messageWriter.Position = 0;

            OrderedBinaryWriter writer = new OrderedBinaryWriter(messageWriter, ByteOrder.PC );
            // Message Header    
            writer.Write((short)ALFHeader.ControlType.Start);
            writer.Flush();

            // Write a Control Message
            WriteMessage(message);
        }

        private void WriteStaticData()
        {
            foreach (StreamWriter writer in streams) {
                if (writer.HasStaticData) {
                    Bytes bytes = writer.GetStaticData();
                    // Null or empty static data produces no record.
                    if (bytes != null && bytes.Length > 0) {
                        ALFMessage message = new ALFMessage();
                        message.Handle = writer.Stream.Handle;
                        message.TimeStamp = (uint)Timer.Now.TimeOfDay.TotalMilliseconds;
                        message.Data = bytes;
                        WriteMessage(message);
                    }
                }
            }
        }

        /// <summary>
        /// Last header message before data records start.
        /// </summary>
        private void WriteLiveMessage()
        {
            // Load up a control message
            ALFMessage message = new ALFMessage();
            message.Handle = ALFMessage.ControlID;
            message.TimeStamp = (uint)Timer.Now.TimeOfDay.TotalMilliseconds;
            message.Data = new Bytes();
            message.Data.Capacity = 2;

            BytesWriter messageWriter = new BytesWriter(message.Data);
            messageWriter.Position = 0;

            OrderedBinaryWriter writer = new OrderedBinaryWriter(messageWriter, ByteOrder.PC );

            // Message Header    
            writer.Write((short)ALFHeader.ControlType.Live);
            writer.Flush();

            // Write a Control Message
            WriteMessage(message);
        }

        /// <summary>
        /// Writes a message into a fixed slot, flushing first so Position gives the true end and a
        /// new slot starts exactly there. On later calls it seeks back to the slot, writes straight
        /// to disk and restores the position, so appended data continues at the end. The new
        /// message must encode to the same length as the first, or it overwrites the bytes that
        /// follow.
        /// </summary>
        private void WriteOffsetMessage(ALFMessage message, ref int offset)
        {
            // Slots are left untouched while stopped.
            if (!isLogging) {
                return;
            }

            loggingStream.Flush();
            
            // are we initially writing this message
            if (offset == 0) {
                // The offset is never 0 here because header messages come before every slot, so
                // later calls take the overwrite branch.
                offset = loggingStream.Position;
                WriteMessage(message);
            }

            // Otherwise, overwrite it
            else {
                // remember our current position
                int previousPosition = loggingStream.Position;

                // go back to where we wrote the first time
                loggingStream.Position = offset;

                // write the message
                WriteMessageDirect(message);

                // put the file position back to where it was
                loggingStream.Position = previousPosition;
            }
        }
        /// <summary>
        /// Runs on the cleanup thread with the current path; it skips the work when no file has
        /// been opened yet.
        /// </summary>
        private void RunLoggingModeCleaner(object sender, EventArgs args)
        {
            if (String.IsNullOrEmpty(loggingModeCleanupFile))
                return;

            loggingMode.CleanUpDirectory(path, loggingModeCleanupFile);
        }
	}
}
