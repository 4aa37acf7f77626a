using System;
using Lorlerix.API.Device;
using Lorlerix.API.CorrectionDevice;
using IXMETRA.IO;
using System.IO;
using System.Runtime.CompilerServices;


namespace Lorlerix.API.Tools
{
	public class CommissionerProxy : ICommissioner, ICommissioningMonitor
	{
		public CommissionerProxy()
		{		
			filter = new TelegramFilter( (int)'B', (int)'Y' );
			isInit = false;
		}

		#region TelegramComs

		private TelegramDevice teleDevice;

		public TelegramDevice TelegramDevice
		{
			get { return teleDevice; }
			set { SetTeleDevice(value); }
		}
		
		/// <summary>
		/// Assigning the current device again is ignored; otherwise the receive handler moves from
		/// the old device to the new one.
		/// </summary>
		private void SetTeleDevice( TelegramDevice _teleDevice )
		{
			if ( teleDevice == _teleDevice )
				return;

			if ( teleDevice != null )
			{
				teleDevice.TelegramReceived -= new TelegramHandler( HandleTelegramReceived );
			}

			teleDevice = _teleDevice;

			if ( teleDevice != null )
			{
				teleDevice.TelegramReceived += new TelegramHandler( HandleTelegramReceived );
			}
		}

		/// <summary>
		/// This must be called periodically.
		/// No events generated unless required initialisation information
		/// has been received from remote commissioner.
		/// </summary>
		public void Cycle()
		{
			if ( !isInit )
			{
				// Example: last request at 12000 and now 17001 gives 5001, which is over 5000, so
				// a request is resent; a negative age also forces a resend. With no device,
				// SendInitRequest returns before stamping the time, so every Cycle retries.
				double age = IXMETRA.Timer.AgeMS - lastInitRequestSentTime;
				if ( age > InitRequestInterval
					|| age < 0.0 )
				{
					SendInitRequest();
				}
			}
		}

		#endregion


		#region ICommissioner & ICommissioningMonitor Members

		
		/// <summary>
		/// Milliseconds between init requests while not initialised.
		/// </summary>
		public const int InitRequestInterval = 5000; 
		
		#region Events

		event EventHandler m_Initialised;

		public event EventHandler Initialised
		{
			add
			{
				// Subscription changes lock this instance, the same monitor that the Synchronized
				// accessors below use.
				lock ( this )
				{
					m_Initialised += value;
				}
			}
			remove
			{
				lock ( this )
				{
					m_Initialised -= value;
				}
			}
		}

		private void HandleTelegramReceived( Telegram telegram )
		{
			if ( !filter.Matches(telegram) )
				return;

			switch ( (RemoteCommissionerMessageType)telegram.Head.three )
			{
				case RemoteCommissionerMessageType.InitData:
				{
					HandleInitData( telegram );
					break;
				}
				case RemoteCommissionerMessageType.CommissioningStarting:
				{
					// Progress-related messages are dropped until init data has parsed, so these
					// events are raised only after Initialised has fired.
					if ( !isInit )
						break;

					Utils.ReadTelegram( telegram, new Utils.ReaderDelegate(CommissioningStartingReader) );

					break;
				}
				case RemoteCommissionerMessageType.CommissioningComplete:
				{
					if ( !isInit )
						break;
					
					Utils.ReadTelegram( telegram, new Utils.ReaderDelegate(CommissioningCompleteReader) );
				
					break;
				}
				case RemoteCommissionerMessageType.ScriptProgress:
				{
					if ( !isInit )
						break;

					Utils.ReadTelegram( telegram, new Utils.ReaderDelegate(ScriptProgressReader) );
				
					break;
				}
			}
		}

		/// <summary>
		/// Reads the kill threshold in seconds, then the two counts. If any read fails it returns
		/// without setting isInit, so Cycle keeps requesting, and a threshold read before a failing
		/// count read is kept. Initialised is raised for every InitData that parses, not just the
		/// first.
		/// </summary>
		private void HandleInitData( Telegram telegram )
		{
			OrderedBinaryReader reader = telegram.Reader;

			try
			{
				this.killThreshold = reader.ReadDouble();

				CountsReader( reader );
			}
			catch ( Exception )
			{
				return;	//wait for consistent telegram
			}
			isInit = true;

			//inform any listener
			if ( m_Initialised != null )
				m_Initialised( this, EventArgs.Empty );
		}


		private int originalCommandCount;
		private int executedCommandCount;
		/// <summary>
		/// Seconds; the default of 300.0 gives a five-minute KillThreshold until init data or the
		/// setter changes it.
		/// </summary>
		private double killThreshold = 300.0;

		private bool isInit;
		private double lastInitRequestSentTime;

		private TelegramFilter filter;


		public TimeSpan KillThreshold
		{
			// Converts between TimeSpan and stored seconds; two minutes, for example, becomes
			// 120.0. The setter updates the local value even when no device is attached and the
			// update is never sent.
			get { return TimeSpan.FromSeconds( killThreshold ); }
			set
			{
				killThreshold = value.TotalSeconds;

				SendKillThresholdUpdate( killThreshold );
			}
		}

		/// <summary>
		/// Two Int32 values in a fixed order: the original count first, then the executed count.
		/// </summary>
		private void CountsReader( OrderedBinaryReader reader )
		{
			originalCommandCount = reader.ReadInt32();
			executedCommandCount = reader.ReadInt32();
		}

		#region Event wrapper methods

		private EventHandler m_CommissioningStarting;
		private EventHandler m_CommissioningComplete;
		private CommissioningProgressHandler m_ScriptProgress;

        public event EventHandler CommissioningStarting
		{
			// Synchronized on an instance accessor locks this object, matching the explicit lock
			// used for Initialised.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { m_CommissioningStarting += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { m_CommissioningStarting -= value; }
		}

		public event EventHandler CommissioningComplete
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { m_CommissioningComplete += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { m_CommissioningComplete -= value; }
		}

		public event CommissioningProgressHandler ScriptProgress
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { m_ScriptProgress += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { m_ScriptProgress -= value; }
		}

		#endregion

		private void CommissioningStartingReader( OrderedBinaryReader reader )
		{
			CountsReader( reader );
			if ( m_CommissioningStarting != null )
				m_CommissioningStarting( this, EventArgs.Empty );
		}

		private void CommissioningCompleteReader( OrderedBinaryReader reader )
		{
			CountsReader( reader );
			if ( m_CommissioningComplete != null )
				m_CommissioningComplete( this, EventArgs.Empty );
		}

		/// <summary>
		/// Counts are updated before the warning flag and the message are read. A message that
		/// fails to parse therefore leaves the new counts in place but raises no event.
		/// </summary>
		private void ScriptProgressReader( OrderedBinaryReader reader )
		{
			CountsReader( reader );

			bool isWarning = reader.ReadBoolean();

			StdMessage message = new StdMessage();
			if ( !message.ReadFrom(reader) )
				return;

			if ( m_ScriptProgress != null )
				m_ScriptProgress( this, message, isWarning );
		}

		#endregion



		/// <summary>
		/// The request carries no payload, and the time is stamped only after a send.
		/// </summary>
		private void SendInitRequest()
		{
			if ( teleDevice == null )
				return;

			Telegram telegram = filter.Create( (int)RemoteCommissionerMessageType.InitRequest );

			teleDevice.SendTelegram( telegram );

			lastInitRequestSentTime = IXMETRA.Timer.AgeMS;
		}

		/// <summary>
		/// The payload is the threshold in seconds, written as a double.
		/// </summary>
		private void SendKillThresholdUpdate( double newValue )
		{
			if ( teleDevice == null )
				return;

			Telegram telegram = filter.Create( (int)RemoteCommissionerMessageType.KillThresholdUpdate );

			OrderedBinaryWriter writer = telegram.Writer;

			writer.Write( newValue );

			teleDevice.SendTelegram( telegram );
		}

		private void SendRunScript( string filePath )
		{
			if ( teleDevice == null )
				return;

			Telegram telegram = filter.Create( (int)RemoteCommissionerMessageType.RunScript );

			OrderedBinaryWriter writer = telegram.Writer;

			writer.Write( filePath );

			teleDevice.SendTelegram( telegram );
		}

		/// <summary>
		/// Carries no payload; the message type alone is the command.
		/// </summary>
		private void SendStopScript()
		{
			if ( teleDevice == null )
				return;

			Telegram telegram = filter.Create( (int)RemoteCommissionerMessageType.StopScript );

			teleDevice.SendTelegram( telegram );
		}
		
		#endregion

		public int OriginalCommandCount
		{
			get { return originalCommandCount; }
		}

		public int ExecutedCommandCount
		{
			get { return executedCommandCount; }
		}
		
		public void RunScript( string filePath )
		{
			SendRunScript(filePath);
		}

		public void StopScript()
		{
			SendStopScript();
		}


	}

}
