/*
 * Replays recorded ALF files. It reads each message header, then passes the body to a Link
 * registered for that handle, processes it as a control message, or skips it. Opening a file runs
 * a header block of control messages that sets the start time, stream definitions, version, record
 * count and the name of the next file, so replay moves from file to file until no next file can be
 * opened. Play, Cycle and Pause map wall time from Timer.Now onto message time at a settable rate,
 * while Step and the RunToEnd overloads advance one message at a time. After each read, info holds
 * the header of the message that comes next, and the time queries are computed from it.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace IXMETRA.IO
{
	public class ALFReader
	{
		public ALFReader ()
		{
			directory = string.Empty;
			nextFile = string.Empty;

			links = new List<Link>();
			handles = new ByteHandles(this);
			message = new ALFMessage();
			streams = new ALFStreamSet();
			version = new ALFVersion();

			staticBlocks = new List<StaticBlock>();

			isPlaying = false;
			playRate = 1.0;
			isPaused = false;

			useTimeLimits = false;

			offset = new OffsetCalc();
		}


		//interface for normal reading
		public void Init( string firstFile )
		{
			Init(firstFile, true);
		}
		/// <summary>
		/// Returns false if a header read failed on an open stream while the first file was being
		/// opened. The ReadHeader call below opens the file, runs its header block and leaves the
		/// next message's header in info, ready for Step.
		/// </summary>
		public bool Init( string firstFile, bool andPlay )
		{
			initialising = true;
			currentIsLastFile = false;
			useTimeLimits = false;

			directory = Path.GetDirectoryName(firstFile);
			thisFile = Path.GetFileName(firstFile);
			nextFile = thisFile;

			// Closing any earlier stream makes the next ReadHeader open nextFile instead of
			// continuing in the old file.
			if (replayStream != null)
			{
				replayStream.Close();
				replayStream = null;
			}
			readHeader = false;
			isReplaying = true;
			hasFailedReadingHeader = false;

			// read file header block, to set streams and version
			ReadHeader();
			//start messages - first chance to determine if all is ok
			if( hasFailedReadingHeader )
			{
				return false;
			}

			if( andPlay )
			{
				Play();
			}

			initialising = false;
			return true;
		}


		//interface for reading stream definitions from file
		public void InitStreams( string firstFile )
		{
			initialising = true;
			currentIsLastFile = false;
			useTimeLimits = false;

			directory = Path.GetDirectoryName(firstFile);
			thisFile = Path.GetFileName(firstFile);
			nextFile = thisFile;

			if (replayStream != null)
			{
				replayStream.Close();
				replayStream = null;
			}
			readHeader = false;
			isReplaying = true;
			// With initStreamsOnly set, a state message and a version message each count toward
			// startCount once read, so the header block can end after those two. Size messages are
			// ignored in this mode.
			initStreamsOnly = true;

			// read stream definition control messages
			ReadHeader(true);

			initStreamsOnly = false;
			initialising = false;
		}

		// END OF FILE EVENT HANDLING
		public event EventHandler EndOfFile;

		//NEW FILE EVENT HANDLING
		public event EventHandler NewFile;

        //HEADER READER
		private void ReadHeaderBlock()
		{
			// Runs right after a file is opened. It reads messages until two Start or Live control
			// messages have been counted or reading stops, processes control messages, passes
			// linked bodies to their links, then raises NewFile. nextFile is cleared first, so a
			// file with no name message ends the chain.
			startCount = 0; //there is also a start message after 'open'
			nRecord = 0;
			iRecord = 0;
			nextFile = string.Empty;

			// ReadHeader in the loop condition fetches each header, and readHeader is then already
			// set, so ReadMessage or SkipMessage goes straight to the body.
			while (startCount < 2 && ReadHeader())
			{
				bool isControl = (info.Handle == ALFMessage.ControlID);
				Link link = FindLink(info.Handle);
				bool hasLink = (link != null);
				if ( isControl || hasLink)
				{
					if (ReadMessage())
					{
						if (isControl)
						{
							ProcessControlMessage();
						}
						else
						{
							link.OnByteData(message.Data);
						}
					}
				}
				else
				{
					SkipMessage();
				}
			}
			EventHandler eventHandler = NewFile;
			if( eventHandler != null )
			{
				eventHandler(this, EventArgs.Empty);
			}
		}


		// REPLAY PROPERTIES
		public bool IsReplaying { get { return isReplaying; } }
		public bool IsPlaying { get { return isPlaying; } }
		public bool IsPaused { get { return isPaused; } }

		public double PlayRate
		{
			get{ return playRate;}
			set{ playRate = value;}
		}


		// REPLAY METHODS

		public void Play()
		{
			// Anchors replay on the next message's time and the present wall time, and resets the
			// rate to 1, so any PlayRate set before Play is overwritten.
			isPlaying = true;
			isPaused = false;
			playTime = info.CalcTime(startTime);
			playNow = Timer.Now;
			playRate = 1.0;
		}
		public void Cycle()
		{
			// Cycle does nothing while stopped or paused; each other call catches up with the
			// scaled clock.
			if( !isPlaying )
			{
				return;
			}
			if( isPaused )
			{
				return;
			}

			// The wall time and its scaled replay time, kept fixed while the loop catches up.
			DateTime now = Timer.Now;
			DateTime repNow = CurrentToReplayTime(now);

			DateTime next = info.CalcTime(startTime);
			int count = 0;

			// Steps through every message whose time is at or before the scaled replay time, then
			// re-anchors playTime and playNow on that replay time and wall time so the rate stays continuous.
			while( isReplaying && next <= repNow )
			{
				Step();
				next = info.CalcTime(startTime);
				playTime = repNow;
				playNow = now;
				count++;
			}
		}
		public void Pause()
		{
			// Pause toggles. On resume, playNow moves forward by the paused span, so the scaled
			// replay time continues where it stopped: after a 4 s pause, playNow gains 4 s.
			if( isPaused )
			{
				DateTime now = Timer.Now;
				TimeSpan dif = now - pauseTime;
				playNow = playNow + dif;
				isPaused = false;
			}
			else
			{
				isPaused = true;
				pauseTime = Timer.Now;
			}
		}

		public void Step()
		{
			// Step consumes the message whose header is already in info, then reads the next
			// header, so info always describes the upcoming message. Once isReplaying is false it
			// returns without doing anything.
			if( !isReplaying )
			{
				return;
			}

			Link link = FindLink(info.Handle);
			if (useTimeLimits)
			{
				// With time limits, a linked message is delivered only once the offset-corrected
				// replay time is later than half a second before startTimeLimit. Earlier messages,
				// and any without a link, are skipped; a limit of 12:00:00 delivers from after
				// 11:59:59.5.
				DateTime replayNow = offset.CurrentReplayTime;
				bool hasLessTime = (link != null) && (replayNow > (startTimeLimit - TimeSpan.FromSeconds(0.5)));

				if (hasLessTime)
				{
					if (ReadMessage())
					{
						link.OnByteData(message.Data);
					}
				}
				else
				{
					SkipMessage();
				}
			}
			else if( link != null )
			{
				if (ReadMessage())
				{
					link.OnByteData(message.Data);
				}
			}
			else
			{
				SkipMessage();
			}

			// Counts every message stepped over, whether delivered or skipped. ReadHeaderBlock
			// sets it back to 0 for each new file.
			iRecord ++;

			ReadHeader();

			if( isPlaying )
			{
				// While paused, playTime, playNow and pauseTime are re-anchored on the newly read
				// message, so a later resume starts from it rather than from the point where the
				// pause began.
				if( isPaused )
				{
					DateTime now = Timer.Now;
					playTime = info.CalcTime(startTime);
					playNow = now;
					pauseTime = now;
				}
			}
		}

		public void Stop()
		{
			isPlaying = false;
			isPaused = false;
		}
		public void Reset()
		{
			// Reset does not reopen the current file. It closes the stream, so the next header
			// read opens whatever nextFile holds at that moment.
			currentIsLastFile = false;
			useTimeLimits = false;
			offset.Reset();

			if (replayStream != null)
			{
				replayStream.Close();
				replayStream = null;
			}
			readHeader = false;
			isReplaying = true;
		}

		public void RunToEnd()
		{
			while( isReplaying )
			{
				Step();
			}
		}

		//INTERRUPT PROCESSING DELEGATE
		public delegate bool InterruptProcessCallback();

		//RUN WITH TIME LIMITS
		public void RunToEnd( string first, string last, DateTime startTimeLimit, DateTime endTimeLimit, InterruptProcessCallback getCanContinue )
		{
			// first only changes what ThisFile reports; the file actually read next is still
			// decided by nextFile. ReadHeader flags the file whose name matches lastFile, ignoring
			// case, and ends replay when another file would be opened after it, so lastFile is
			// read to its end.
			thisFile = Path.GetFileName(first);
			useTimeLimits = true;
			lastFile = Path.GetFileName(last);
			this.startTimeLimit = startTimeLimit;
			this.endTimeLimit = endTimeLimit;

			bool canContinue = true;
			while (isReplaying && canContinue != false)
			{
				Step();
				canContinue = getCanContinue();
				// The callback is asked after every Step, and the loop also stops once replay time
				// is more than half a second past endTimeLimit.
				if (canContinue && (offset.CurrentReplayTime > (this.endTimeLimit + TimeSpan.FromSeconds(0.5))))
				{
					canContinue = false;
				}
			}
		}
		public void RunToEnd( string first, string last )
		{
			thisFile = Path.GetFileName(first);
			useTimeLimits = false;
			lastFile = Path.GetFileName(last);

			while( isReplaying )
			{
				Step();
			}
		}

		// START TIME
		public DateTime StartTime { get { return startTime; } }

		// END TIME
		public DateTime EndTime { get { return endTime; } }

		// REPLAY TIME (ie. time in replay currently)
		public DateTime ReplayTime
		{
			get
			{
				// When stopped or paused this is the time of the next message. Otherwise it is the
				// scaled wall time, which can run ahead of that message until Cycle catches up.
				if( (! isPlaying) || isPaused )
				{
					return info.CalcTime(startTime);
				}
				return CurrentToReplayTime(Timer.Now);
			}
		}

		// CURRENT REPLAY TIME (ie. time in last replay message)
		public DateTime CurrentReplayTime { get { return info.CalcTime(startTime); }}

		public DateTime CurrentToReplayTime( DateTime now )
		{
			if( (! isPlaying) || isPaused )
			{
				return info.CalcTime(startTime);
			}
			// Example: with playTime 10:00:00, playNow 14:00:00, now 14:00:03 and rate 2, the
			// replay time is 10:00:06.
			TimeSpan dif = now - playNow;
			DateTime replay = playTime + TimeSpan.FromSeconds(dif.TotalSeconds*playRate);
			return replay;
		}
		public DateTime ReplayToCurrentTime( DateTime replay )
		{
			// This inverse checks only isPlaying, so paused replay still uses the stored anchors.
			// At rate 2, a replay time 6 s after playTime maps to 3 s after playNow. A rate of 0
			// makes the result infinite or NaN, which TimeSpan.FromSeconds rejects with an
			// exception.
			if( ! isPlaying )
			{
				return Timer.Now;
			}
			TimeSpan dif = replay - playTime;
			DateTime now = playNow + TimeSpan.FromSeconds(dif.TotalSeconds/playRate);
			return now;
		}

		// ACCESS TO REPLAY DATA

		public class Link
		{
			/// <summary>
			/// A Link receives the body of each replayed message carrying its handle, through the
			/// virtual OnByteData.
			/// </summary>
			public Link( int _handle )
			{
				handle = _handle;
			}

			public int Handle { get { return handle; } }
			public BytesHandler ByteData;

			public virtual void OnByteData( Bytes bytes )
			{
				// Copying the delegate to a local first makes the null check and the call use the
				// same value, even if ByteData is reassigned in between.
				BytesHandler handler = ByteData;
				if( handler != null )
				{
					handler(bytes);
				}
			}

			private int handle;
		}

		public class ByteHandles
		{
			private ALFReader parent;
			public ByteHandles( ALFReader _parent )
			{
				parent = _parent;
			}
			/// <summary>
			/// Maps reader.ByteData[handle] onto GetByteData and SetByteData. Even a get creates a
			/// Link for that handle, and after that Step reads that handle's bodies instead of
			/// skipping them.
			/// </summary>
			public BytesHandler this[int handle]
			{
				get{ return parent.GetByteData(handle); }
				set{ parent.SetByteData(handle,value); }
			}
		}

		public class StaticBlock
		{
			public StaticBlock( int _handle, Bytes _bytes )
			{
				handle = _handle;
				bytes = _bytes;
			}
			private int Handle { get { return handle; } }
			private Bytes Bytes { get { return bytes; } }

			private int handle;
			private Bytes bytes;
		}

		public class OffsetCalc
		{
			/// <summary>
			/// Holds the gap between the time computed from a state message's header and the start
			/// time that message carries. The first state message fixes it until Reset, and it is
			/// then subtracted from later header times. SetInfo must have been given a header
			/// before SetStartTime or CurrentReplayTime reads it.
			/// </summary>
			public OffsetCalc()
			{
				Reset();
			}
			public void Reset()
			{
				offset = null;
				startTime = new DateTime();
				info = default(ALFMessage.HeaderInfo);
			}
			public void SetInfo( ALFMessage.HeaderInfo info )
			{
				this.info = info;
			}
			public void SetStartTime( DateTime startTime )
			{
				this.startTime = startTime;
				if( ! offset.HasValue )
				{
					DateTime now = info.CalcTime(this.startTime);
					offset = now - startTime;
				}
			}

			public TimeSpan Value
			{
				// Throws InvalidOperationException while no offset is set, as Nullable.Value does.
				get{ return offset.Value; }
				set{ offset = value; }
			}

			public bool HasValue { get { return offset.HasValue; } }

			public DateTime CurrentReplayTime
			{
				get
				{
					DateTime now = info.CalcTime(startTime);
					if( offset.HasValue )
					{
						now -= offset.Value;
					}
					return now;
				}
			}

			public TimeSpan EndTimeOffset
			{
				get
				{
					TimeSpan time = offset.Value;
					// Offsets above 23 hours are treated as wrapping a day: 23 h 30 min becomes
					// -30 min.
					if (offset.Value > TimeSpan.FromHours(23.0))
					{
						time -= TimeSpan.FromDays(1);
					}
					return time;
				}
			}

			private TimeSpan? offset;
			private DateTime startTime;
			private ALFMessage.HeaderInfo info;
		}

		private ALFReader.OffsetCalc offset;

		private string directory;
		private string thisFile;
		private string nextFile;

		private List<Link> links;
		private ByteHandles handles;

		private List<StaticBlock> staticBlocks;

		private bool isReplaying;
		private bool readHeader;
		private ALFMessage.HeaderInfo info;
		private Stream replayStream;
		private ALFMessage message;

		private bool isPlaying;
		private DateTime playTime;
		private DateTime playNow;
		private double playRate;

		private bool isPaused;
		private DateTime pauseTime;

		private DateTime startTime;
		private DateTime endTime;
		private int nRecord;
		private int iRecord;

		private ALFStreamSet streams;
		private ALFVersion version;

		private int startCount;

		private bool currentIsLastFile;
		private string lastFile;

		private DateTime startTimeLimit;
		private DateTime endTimeLimit;

		private bool useTimeLimits;

		private bool initStreamsOnly;
		private bool initialising;

		private bool hasFailedReadingHeader;


		private Link ObtainLink( int handle )
		{
			// links stays sorted by handle. The loop returns an existing link or inserts a new one
			// before the first larger handle: with handles 2, 5 and 9, a request for 6 inserts at
			// index 2.
			for (int i = 0, count = links.Count; i < count; i++)
			{
				Link link = links[i];
				if( handle == link.Handle )
				{
					return link;
				}
				if( handle < link.Handle )
				{
					Link newLink = new Link(handle);
					links.Insert(i, newLink);
					return newLink;
				}
			}
			Link newlink = new Link(handle);
			links.Add(newlink);
			return newlink;
		}
		private Link FindLink( int handle )
		{
			for (int i = 0, count = links.Count; i < count; i++)
			{
				Link link = links[i];
				if (handle == link.Handle)
				{
					return link;
				}
				// Because links is sorted, the search can stop at the first larger handle.
				if (handle < link.Handle)
				{
					return null;
				}
			}
			return null;
		}

		public ByteHandles ByteData { get { return handles; } }

		public BytesHandler GetByteData( int handle )
		{
			Link link = ObtainLink(handle);
			return link.ByteData;
		}
		public void SetByteData( int handle, BytesHandler value )
		{
			Link link = ObtainLink(handle);
			link.ByteData = value;
		}

		public string Directory { get { return directory; } }
		public string NextFile { get { return nextFile; } }
		public string ThisFile { get { return thisFile; } }

		public int NmrRecord { get { return nRecord; } }
		public int Record { get { return iRecord; } }

		public ALFStreamSet Streams { get { return streams; } }
		public ALFVersion Version { get { return version; } }



		private bool ReadHeader()
		{
			return ReadHeader(false);
		}
		private bool ReadHeader( bool streamsOnly )
		{
			// Once isReplaying is false, every read fails until Init, InitStreams or Reset sets it
			// again.
			if (!isReplaying)
			{
				return false;
			}

			// With no open stream, the next file is opened here. An empty name, a missing file or
			// the last-file stop ends replay instead.
			if (replayStream == null)
			{
				if (string.IsNullOrEmpty(nextFile))
				{
					isReplaying = false;
					return false;
				}

				string path = Path.Combine(directory, nextFile);
				if (!File.Exists(path))
				{
					nextFile = null;
					isReplaying = false;
					return false;
				}

				// Under time limits, reaching this point after lastFile has been opened ends
				// replay. initialising keeps this stop from firing during Init or InitStreams.
				if (useTimeLimits && currentIsLastFile && !initialising)
				{
					nextFile = null;
					isReplaying = false;
					currentIsLastFile = false;
					return false;
				}

				if (useTimeLimits && (string.Compare(lastFile, nextFile, true) == 0))
				{
					currentIsLastFile = true;
				}

				FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
				replayStream = stream;

				// thisFile and nextFile are updated before the header block, so its name message
				// can set the file that follows.
				thisFile = nextFile;
				nextFile = null;

				ReadHeaderBlock();
			}

			// A failed header read closes the stream, raises EndOfFile and recurses, which either
			// opens the next file or ends replay.
			if (!ALFMessage.ReadHeader(replayStream, ref info))
			{
				if( replayStream != null )
				{
					hasFailedReadingHeader = true;
					replayStream.Close();
				}
				replayStream = null;

				EventHandler eventHandler = EndOfFile;
				if( eventHandler != null )
				{
					eventHandler(this,EventArgs.Empty);
				}

				return ReadHeader();
			}

			// The offset calculator gets every header, so its CurrentReplayTime follows the
			// message about to be handled.
			offset.SetInfo(info);

			readHeader = true;
			return true;
		}
		private bool ReadMessage()
		{
			// If no header is pending, one is read first. Clearing readHeader after the body marks
			// that header as used.
			if (! readHeader)
			{
				if (!ReadHeader())
				{
					return false;
				}
			}

			if (!message.ReadBody(replayStream,info))
			{
				return false;
			}

			readHeader = false;
			return true;
		}
		private bool SkipMessage()
		{
			if (!readHeader)
			{
				if (!ReadHeader())
				{
					return false;
				}
			}

			if (!ALFMessage.SkipBody(replayStream, info))
			{
				return false;
			}

			readHeader = false;
			return true;
		}

		private void ProcessControlMessage()
		{
			BytesReader reader = new BytesReader(message.Data);
			OrderedBinaryReader oReader = new OrderedBinaryReader(reader, ByteOrder.PC);

			// The first short of the body, in PC byte order, selects the control kind. Start and
			// Live each count toward the two that end the header block; Logger, Change and
			// unlisted kinds are ignored.
			ALFHeader.ControlType subID = (ALFHeader.ControlType)oReader.ReadShort();
			switch (subID)
			{
				case ALFHeader.ControlType.State:
					ReadStateMessage(oReader);
					break;
				case ALFHeader.ControlType.Name:
					ReadNameMessage(oReader);
					break;
				case ALFHeader.ControlType.Start:
					startCount++;
					break;
				case ALFHeader.ControlType.Size:
					ReadSizeMessage(oReader);
					break;
				case ALFHeader.ControlType.Version:
					ReadVersionMessage(oReader);
					break;
				case ALFHeader.ControlType.Live:
					startCount++;
					break;
				case ALFHeader.ControlType.Logger:
				case ALFHeader.ControlType.Change:
					break;
			}
		}
		private void ReadStateMessage(OrderedBinaryReader reader)
		{
            // A state message starts with its start time, followed by the stream definitions.
            startTime = reader.ReadDateTime();
			offset.SetStartTime(startTime);
			if ( streams.ReadFrom(reader) &&  initStreamsOnly)
			{
				startCount++;
			}
		}
		private void ReadNameMessage(OrderedBinaryReader reader)
		{
			nextFile = reader.ReadString();
			nextFile = nextFile.Trim();
		}
		private void ReadSizeMessage(OrderedBinaryReader reader)
		{
			if( initStreamsOnly )
			{
				return;
			}
			// The record count and end time are read here. Once an offset is known, endTime is
			// shifted by it, with any day wrap removed.
			nRecord	= reader.ReadInt32();
            endTime	= reader.ReadDateTime();

			if (offset.HasValue)
			{
				endTime -= offset.EndTimeOffset;
			}
		}
		private void ReadVersionMessage(OrderedBinaryReader reader)
		{
			if (version.ReadFrom(reader) && initStreamsOnly)
			{
				startCount++;
			}
		}
	}
}
