using System;
using System.IO;

namespace IXMETRA.IO
{
	/// <summary>
	/// A device for reading data from an ALF file.
	/// </summary>
	public class ALFDevice : Device
	{
		/// <summary>
		/// The settings.
		/// </summary>
		public class Param
		{
			public string Path;
			public int Handle;
			/// <summary>
			/// Speed is stored but not used by the replay logic shown, which paces by message
			/// timestamps.
			/// </summary>
			public int Speed; // Bytes/second.
		}

		/// <summary>
		/// Settings for this device.
		/// </summary>
		public Param Settings { get { return settings; } }

		/// <summary>
		/// Initialize the class.
		/// </summary>
		/// <param name="path">The file path.</param>
		/// <param name="handle">The messages to play out.</param>
		/// <param name="speed">The speed at which to play, in bytes per second.</param>
		public ALFDevice(string path, int handle, int speed)
		{
			settings = new Param();
			settings.Path = path;
			settings.Handle = handle;
			settings.Speed = speed;
			Init();
		}

		#region Overrides

		/// <summary>
		/// Check to see if the file is open.
		/// </summary>
		public override bool IsOpen
		{
			get { return isValid; }
		}

		/// <summary>
		/// Sends the bytes as input to the device.
		/// </summary>
		public override void SendBytes(Bytes bytes)
		{
		}

		/// <summary>
		/// This method is called continuously to keep the device functioning.
		/// See the Device class for more information
		/// </summary>
		public override void Cycle()
		{
			if (!IsOpen)
				return;

			// 1) Time into current messages.
			ClockTick now = new ClockTick();
			// The wall time elapsed since the last cycle advances the replay clock, so messages
			// are released in real-time step with their recorded spacing.
			int delta = now - clockTick;
			clockTick = now;
			nowTimeStamp += (uint)delta;

			// 2) Recieve all pending data.
			Bytes bytes = new Bytes();
			if (Receive(bytes))
				ReceiveBytes(bytes);
		}

		#endregion

		#region Internal

		/// <summary>
		/// Initialize our data.
		/// </summary>
		private bool Init()
		{
			isValid = false;

			// 1) File does not exist?
			if (!File.Exists(settings.Path))
				return false;

			// 2) Open for read.
			try
			{
				stream = new FileStream(settings.Path, FileMode.Open,
						FileAccess.Read, FileShare.Read);
			}
			catch (Exception )
			{
				return false;
			}

			// 3) Read first message for this handle.
			if (!ReadNextMessage())
				return false;

			// 4) Initialize reader.
			nowTimeStamp = nextTimeStamp;
			clockTick = new ClockTick();
			isValid = true;
			return true;
		}

		/// <summary>
		/// Read until we reach the header.
		/// </summary>
		private bool SkipHeader()
		{
			// All ALF files begin with an initialization header, skip it.
			ALFMessage.HeaderInfo info = new ALFMessage.HeaderInfo();
			while (ALFMessage.ReadHeader(stream, ref info))
			{
				// Only control messages are decoded; every other message's body is skipped so the
				// stream stays aligned on headers.
				if (info.Handle == ALFMessage.ControlID)
				{
					// 1) Read body.
					ALFMessage message = new ALFMessage();
					if (!message.ReadBody(stream, info))
						return false;
					// 2) Check condition.
					try
					{
						BytesReader reader = new BytesReader(message.Data);
						OrderedBinaryReader oreader =
							new OrderedBinaryReader(reader, ByteOrder.PC);
						ALFHeader.ControlType type =
							(ALFHeader.ControlType)oreader.ReadInt16();
						if (type == ALFHeader.ControlType.Live)
							return true;
					}
					catch (Exception )
					{
					}
				}
				else if (!ALFMessage.SkipBody(stream, info))
					return false;
			}
			return false;
		}

		/// <summary>
		/// Read until we reach the next message of our handle.
		/// </summary>
		private bool ReadNextMessage()
		{
			bool useCondition = false;
			ALFMessage.HeaderInfo info = new ALFMessage.HeaderInfo();
			// The scan is linear through messages of every handle, so each call costs reads
			// proportional to the gap before the next matching message.
			while (ALFMessage.ReadHeader(stream, ref info))
			{
				if (info.Handle == settings.Handle)
				{
					// 1) Read body.
					ALFMessage message = new ALFMessage();
					if (!message.ReadBody(stream, info))
						return false;
					// 2) Done.
					nextTimeStamp = message.TimeStamp;
					nextData = message.Data;
					return true;
				}
				else if (!ALFMessage.SkipBody(stream, info))
					return false;
			}
			// useCondition is always false, so reaching end of file without a match reports
			// failure.
			return useCondition;
		}

		/// <summary>
		/// Read bytes from the device, if any.
		/// </summary>
		private bool Receive(Bytes bytes)
		{
			bool result = false;
			// Every message whose stamp is behind the replay clock is released in one batch.
			// Several late messages join into a single Bytes.
			while (nextTimeStamp < nowTimeStamp)
			{
				bytes.Add(nextData);
				result = true;
				if (!ReadNextMessage())
				{
					// At end of file the device goes invalid, and the final message has already
					// been added.
					isValid = false;
					return result;
				}
			}
			return result;
		}

		public override void Close()
		{
			if (stream != null)
			{
				stream.Close();
				stream = null;
			}
			base.Close();
		}

		private Param settings;
		private uint nextTimeStamp;
		private Bytes nextData;
		private bool isValid;
		private uint nowTimeStamp;
		private ClockTick clockTick;
		private Stream stream;

		#endregion
	}
}
