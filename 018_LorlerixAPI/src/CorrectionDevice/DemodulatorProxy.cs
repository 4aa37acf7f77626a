/*
 * Mirrors a remote L-band demodulator as local state and events, exchanging telegrams with it
 * through a TelegramDevice. Setting TelegramDevice subscribes HandleTelegramReceived and hands the
 * same device to the watchdog, module and device-direct helpers. Cycle drives those helpers and,
 * until init data has arrived, resends an init request at intervals. Incoming telegrams that pass
 * the filter are dispatched by type: init data fills every field and sets isInit, while status,
 * beam, station and access messages update flags, the channel list, the active index and station
 * selections, usually raising change events only for differing values. Public setters and requests
 * mostly just send a telegram, and a watchdog link failure clears isInit so initialisation starts
 * again.
 */
using System;
using IXMETRA;
using System.Diagnostics;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using Lorlerix.API;
using Lorlerix.API.Device;
using IXMETRA.IO;

namespace Lorlerix.API.CorrectionDevice
{
	/// <summary>
	/// Implements many device interfaces at once; module-information members delegate to
	/// ModuleProxy, direct messaging to DeviceDirectProxy and watchdog status to WatchDogProxy,
	/// while demodulator, channel and station state is held here and rebuilt from telegrams.
	/// </summary>
	public class DemodulatorProxy : IDemodulatorConfig, ICorrectionDeviceConfig, IChannelCollectionConfig, IStationUpdate, IDemodulator, ICorrectionDevice, IModuleInformation, IChannelCollection, IStationLookup, IDeviceDirect, IDeviceListener
	{
		/// <summary>
		/// Minimum gap between init requests, compared in Cycle against the difference of two
		/// Timer.AgeMS readings, so it is in the same units as that timer.
		/// </summary>
		public const int InitRequestInterval = 4000;
		#region Fields

		/// <summary>
		/// Each handler field below backs an explicit add/remove event accessor and is raised by a
		/// matching On... method that checks it for null first.
		/// </summary>
		private Lorlerix.API.DataUpdateHandler  signalLockChanged;
		private Lorlerix.API.DataUpdateHandler  frameSyncChanged;
		private Lorlerix.API.DataUpdateHandler  accessEnabledChanged;
		private Lorlerix.API.DataUpdateHandler  newFormatCodeChanged;
		private Lorlerix.API.DataUpdateHandler  serviceCodeChanged;
		private Lorlerix.API.DataUpdateHandler  RTCMMsgTypeChanged;
		private Lorlerix.API.DataUpdateHandler  geoGatingModeChanged;
		private Lorlerix.API.DataUpdateHandler  geoGatingStatusChanged;
		private LBandMessageHandler   lBandMessageReceived;
		private Lorlerix.API.DataUpdateHandler  hardwareInfoChanged;
		private ChannelDeletedHandler channelDeleted;	
		private Lorlerix.API.DataUpdateHandler  opModeChanged;
		private Lorlerix.API.DataUpdateHandler  displayNameChanged;
		private Lorlerix.API.DataUpdateHandler  serialNoChanged;
		private Lorlerix.API.DataUpdateHandler  firmwareVersionChanged;
		private Lorlerix.API.DataUpdateHandler  bootloaderVersionChanged;
		private Lorlerix.API.DataUpdateHandler  decoderVersionChanged;
		private Lorlerix.API.DataUpdateHandler  activeChannelChanged;
		/// <summary>
		/// Raised with a channel index; OnChannelChanged drops indexes outside the channel list and
		/// all calls made before initialisation.
		/// </summary>
		private Lorlerix.API.IndexedDataUpdateHandler  channelChanged;
		/// <summary>
		/// Raised with a station UID by OnStationChanged, which is silent until initialisation has
		/// completed.
		/// </summary>
		private Lorlerix.API. KeyedDataUpdateHandler<string> stationChanged;
        private MessageHandler messageReceived;		// From IDeviceDirect
        private MessageHandler messageSent;			// From IDeviceDirect
		
		/// <summary>
		/// Raised once at the end of OnInitialised, after all the individual change events have
		/// fired.
		/// </summary>
		private EventHandler initialised;
		// demodulator info
		private bool				signalLock;
		private bool				frameSync;
		private bool				accessEnabled;
		private string				newFormatCode;
		private string				serviceCode;
		/// <summary>
		/// Replaced as a whole list by init data or by an access message, never edited in place
		/// here.
		/// </summary>
		private List<int>			rtcmMessageTypes;
		private GeoGatingMode		geoGatingMode;
		private GeoGatingStatus		geoGatingStatus;
		// Hardware info
		private string				operatingMode;
		// Module and WatchDog
		private ModuleProxy			module;
		private DeviceDirectProxy	deviceDirect;	    // From IDeviceDirect
		private WatchDogProxy		watchDog;
		// channels and stations
		private List<StdChannel>	channels;
		/// <summary>
		/// Index into channels, or -1 when no channel is active; kept in step with removals by
		/// RemoveChannelAt.
		/// </summary>
		private int					activeChannelIndex;
		/// <summary>
		/// Starts as a single "Primary" entry and is replaced by the stream list carried in init
		/// data; new stations get their streams reset from it.
		/// </summary>
		private List<string>		streamIDs;
		private List<string>		userBeams;
		
		/// <summary>
		/// Set true only after HandleInitData reads a complete payload, and set false when the
		/// watchdog reports a failed link; most handlers and getters do nothing or return empty
		/// values while it is false.
		/// </summary>
		private bool				isInit;
		private Dictionary<string, List<StdStation> > stationLists = new Dictionary<string, List<StdStation>>();
		/// <summary>
		/// Source of station objects for newly listed station idents in HandleLBandStationList; the
		/// setter casts to StdStationDatabase, so other IStationDatabase types throw
		/// InvalidCastException.
		/// </summary>
		private StdStationDatabase	stationsDB = new StdStationDatabase();

		// telegram support/
		private TelegramDevice teleDevice;
		/// <summary>
		/// Tags outgoing telegrams with the L-band demodulator addresses and tests incoming ones,
		/// so only telegrams for this device reach the handlers.
		/// </summary>
		private TelegramFilter filter;

		#endregion

		#region Construction

		/// <summary>
		/// Builds the helper proxies and wires their events to this object's forwarding methods;
		/// none of them can talk to the device until TelegramDevice is set.
		/// </summary>
		public DemodulatorProxy()
		{
			filter = new TelegramFilter((char)RemoteDeviceType.Lband, 
				(char)RemoteDevice.Demodulator);
			isInit	= false;
			
			// Resets flags, codes and lists to their empty defaults and marks no channel active
			// (-1).
			InitDemodMembers();
			streamIDs = new List<string>();
			streamIDs.Add("Primary");
			userBeams = new List<string>();

			// The watchdog gets its own address filter, and its LinkChanged event is what clears
			// isInit on link failure.
			watchDog = new WatchDogProxy();
			watchDog.LinkChanged += new EventHandler(WatchDogLinkChanged);
			watchDog.SetFilter((char)RemoteDeviceType.Lband, (char)RemoteDevice.WatchDog);

			module = new ModuleProxy();
			// Module version, name and serial changes are re-raised through this object's own
			// events, so clients only subscribe here.
			module.BootloaderVersionChanged+= new DataUpdateHandler(OnBootloaderVersionChanged);
			module.DecoderVersionChanged+= new DataUpdateHandler(OnDecoderVersionChanged);
			module.DisplayNameChanged+= new DataUpdateHandler(OnDisplayNameChanged);
			module.FirmwareVersionChanged+= new DataUpdateHandler(OnFirmwareVersionChanged);
			module.SerialNumberChanged+= new DataUpdateHandler(OnSerialNumberChanged);

			// Direct messages sent or received by the helper are forwarded to this object's
			// MessageReceived and MessageSent subscribers.
			deviceDirect = new DeviceDirectProxy();
			deviceDirect.MessageReceived+=new MessageHandler(OnDeviceDirectMessageReceived);
			deviceDirect.MessageSent+=new MessageHandler(OnDeviceDirectMessageSent);
		}
		
		public bool IsInitialised
		{
			get
			{
				return this.isInit;
			}
		}


		/// <summary>
		/// Called only from the constructor; init data later overwrites each of these fields.
		/// </summary>
		private void InitDemodMembers()
		{
			signalLock			= false;
			frameSync			= false;
			accessEnabled		= false;
			newFormatCode		= string.Empty;
			serviceCode			= string.Empty;
			operatingMode		= string.Empty;
			rtcmMessageTypes	= new List<int> ();
			channels			= new List<StdChannel>();
			activeChannelIndex	= -1;
		}

		#endregion

		#region Public Methods
		
		/// <summary>
		/// Meant to be called periodically with timer arguments; it forwards the tick to the module
		/// and watchdog, then drives the device-direct helper, and finally handles the init request
		/// retry.
		/// </summary>
		public void Cycle(object sender, EventArgs args)
		{
			module.Cycle(sender, args);
			watchDog.Cycle(sender, args);
			// NB: For keep-alive based devices, Cycle needs calling before SendMessage to ensure
			// its link state is correct.
			deviceDirect.Cycle();
			// While uninitialised an init request is sent whenever more than InitRequestInterval
			// has passed since the last one; for example last sent at 10000 and now 14500 gives
			// 4500 > 4000, so another request goes out. A negative difference, where the timer
			// reads below the stored time, also triggers a resend.
			if(!isInit)
			{
				// lastInitRequestSentTime starts at 0, so the first request waits until the timer
				// itself exceeds the interval.
				double now = Timer.AgeMS - lastInitRequestSentTime;
				if(now > InitRequestInterval || now < 0)
				{
					SendInitRequest();
				}
			}
		}

		public IStationDatabase StationsDB
		{
			get
			{
				return stationsDB;
			}
			set
			{
				stationsDB = (StdStationDatabase)value;
			}
		}

		public bool SignalLock
		{
			get
			{
				return this.signalLock;
			}
		}
		
		/// <summary>
		/// Explicit accessors combine and remove delegates on the private field; the same pattern
		/// repeats for every event below.
		/// </summary>
		public event Lorlerix.API.DataUpdateHandler  SignalLockChanged
		{
			add
			{
				this.signalLockChanged = (API.DataUpdateHandler)System.Delegate.Combine(this.signalLockChanged, value);
			}
			remove
			{
				this.signalLockChanged = (API.DataUpdateHandler)System.Delegate.Remove(this.signalLockChanged, value);
			}
		}

		private void OnSignalLockChanged()
		{
			if(this.signalLockChanged != null)
				this.signalLockChanged();
		}
		
		public bool FrameSync
		{
			get
			{
				return this.frameSync;
			}
		}

		public event Lorlerix.API.DataUpdateHandler  FrameSyncChanged
		{
			add
			{
				this.frameSyncChanged = (API.DataUpdateHandler)System.Delegate.Combine(this.frameSyncChanged, value);
			}
			remove
			{
				this.frameSyncChanged = (API.DataUpdateHandler)System.Delegate.Remove(this.frameSyncChanged, value);
			}
		}

		private void OnFrameSyncChanged()
		{
			if(this.frameSyncChanged != null)
				this.frameSyncChanged();
		}
		
		public bool AccessEnabled
		{
			get
			{
				return this.accessEnabled;
			}
		}

		public event Lorlerix.API.DataUpdateHandler  AccessEnabledChanged
		{
			add
			{
				this.accessEnabledChanged = (API.DataUpdateHandler)System.Delegate.Combine(this.accessEnabledChanged, value);
			}
			remove
			{
				this.accessEnabledChanged = (API.DataUpdateHandler)System.Delegate.Remove(this.accessEnabledChanged, value);
			}
		}

		private void OnAccessEnabledChanged()
		{
			if(this.accessEnabledChanged != null)
				this.accessEnabledChanged();
		}

		public string NewFormatCode
		{
			get
			{
				return this.newFormatCode;
			}
		}

		public event Lorlerix.API.DataUpdateHandler  NewFormatCodeChanged
		{
			add
			{
				this.newFormatCodeChanged = (API.DataUpdateHandler)System.Delegate.Combine(this.newFormatCodeChanged, value);
			}
			remove
			{
				this.newFormatCodeChanged = (API.DataUpdateHandler)System.Delegate.Remove(this.newFormatCodeChanged, value);
			}
		}

		private void OnNewFormatCodeChanged()
		{
			if(this.newFormatCodeChanged != null)
				this.newFormatCodeChanged();
		}

		public string ServiceCode
		{
			get
			{
				return this.serviceCode;
			}
		}

		public event Lorlerix.API.DataUpdateHandler  ServiceCodeChanged
		{
			add
			{
				this.serviceCodeChanged = (API.DataUpdateHandler)System.Delegate.Combine(this.serviceCodeChanged, value);
			}
			remove
			{
				this.serviceCodeChanged = (API.DataUpdateHandler)System.Delegate.Remove(this.serviceCodeChanged, value);
			}
		}

		private void OnServiceCodeChanged()
		{
			if(this.serviceCodeChanged != null)
				this.serviceCodeChanged();
		}

		public List<int> RTCMMessageTypes
		{
			get
			{
				// Returns the live list; init data and access messages swap in a new list rather
				// than changing this one.
				return rtcmMessageTypes;
			}
		}

		public event Lorlerix.API.DataUpdateHandler  RTCMMessageTypesChanged
		{
			add
			{
				this.RTCMMsgTypeChanged = (API.DataUpdateHandler)System.Delegate.Combine(this.RTCMMsgTypeChanged, value);
			}
			remove
			{
				this.RTCMMsgTypeChanged = (API.DataUpdateHandler)System.Delegate.Remove(this.RTCMMsgTypeChanged, value);
			}
		}

		private void OnRTCMMessageTypesChanged()
		{
			if(this.RTCMMsgTypeChanged != null)
				this.RTCMMsgTypeChanged();
		}

		/// <summary>
		/// These request and monitor calls only send a telegram; answers arrive later through
		/// HandleTelegramReceived and update state there.
		/// </summary>
		public void RequestDemodInfo()
		{
			this.SendRequestDemodInfoTelegram();
		}

		public void RequestAccessInfo()
		{
			this.SendRequestAccessInfoTelegram();
		}

		public void RequestStatusInfo()
		{
			this.SendRequestStatusInfoTelegram();
		}

		public void StartStatusMonitor()
		{
			this.SendStartStatusMonitorTelegram();
		}

		public void StopStatusMonitor()
		{
			this.SendStopStatusMonitorTelegram();
		}

		public GeoGatingMode GeoGatingMode
		{
			get
			{
				return geoGatingMode;
			}
		}

		public event Lorlerix.API.DataUpdateHandler  GeoGatingModeChanged
		{
			add
			{
				this.geoGatingModeChanged = (API.DataUpdateHandler)System.Delegate.Combine(this.geoGatingModeChanged, value);
			}
			remove
			{
				this.geoGatingModeChanged = (API.DataUpdateHandler)System.Delegate.Remove(this.geoGatingModeChanged, value);
			}
		}

		private void OnGeoGatingModeChanged()
		{
			if(this.geoGatingModeChanged != null)
				this.geoGatingModeChanged();
		}

		public GeoGatingStatus GeoGatingStatus
		{
			get
			{
				return geoGatingStatus;
			}
		}

		public event Lorlerix.API.DataUpdateHandler  GeoGatingStatusChanged
		{
			add
			{
				this.geoGatingStatusChanged = (API.DataUpdateHandler)System.Delegate.Combine(this.geoGatingStatusChanged, value);
			}
			remove
			{
				this.geoGatingStatusChanged = (API.DataUpdateHandler)System.Delegate.Remove(this.geoGatingStatusChanged, value);
			}
		}

		private void OnGeoGatingStatusChanged()
		{
			if(this.geoGatingStatusChanged != null)
				this.geoGatingStatusChanged();
		}

		public event LBandMessageHandler LBandMessageReceived
		{
			add
			{
				this.lBandMessageReceived = (LBandMessageHandler)System.Delegate.Combine(this.lBandMessageReceived, value);
			}
			remove
			{
				this.lBandMessageReceived = (LBandMessageHandler)System.Delegate.Remove(this.lBandMessageReceived, value);
			}
		}

		/// <summary>
		/// Passes this object as the sender together with the parsed message.
		/// </summary>
		private void OnLBandMessageReceived(ILBandMessage message)
		{
			if(this.lBandMessageReceived !=  null)
				this.lBandMessageReceived(this, message);
		}
		
		public event Lorlerix.API.DataUpdateHandler  HardwareInfoChanged
		{
			add
			{
				this.hardwareInfoChanged = (API.DataUpdateHandler)System.Delegate.Combine(this.hardwareInfoChanged, value);
			}
			remove
			{
				this.hardwareInfoChanged = (API.DataUpdateHandler)System.Delegate.Remove(this.hardwareInfoChanged, value);
			}
		}
	
		private void OnHardwareInfoChanged()
		{
			if(this.hardwareInfoChanged != null)
				this.hardwareInfoChanged();
		}
		
		public event ChannelDeletedHandler ChannelDeleted
		{
			add
			{
				this.channelDeleted = (ChannelDeletedHandler)System.Delegate.Combine(this.channelDeleted, value);
			}
			remove
			{
				this.channelDeleted = (ChannelDeletedHandler)System.Delegate.Remove(this.channelDeleted, value);
			}
		}

		private void OnChannelDeleted(string channelID)
		{
			if(this.channelDeleted != null)
			{
				this.channelDeleted(channelID);
			}
		}

		public string OperatingMode
		{
			get
			{
				return this.operatingMode;
			}
		}

		public event Lorlerix.API.DataUpdateHandler  OperatingModeChanged
		{
			add
			{
				this.opModeChanged = (API.DataUpdateHandler)System.Delegate.Combine(this.opModeChanged, value);
			}
			remove
			{
				this.opModeChanged = (API.DataUpdateHandler)System.Delegate.Remove(this.opModeChanged, value);
			}
		}

		/// <summary>
		/// Protected rather than private, so a subclass can raise OperatingModeChanged.
		/// </summary>
		protected void OnOperatingModeChanged()
		{
			if(this.opModeChanged != null)
				this.opModeChanged();
		}

		public Lorlerix.API.IWatchDog WatchDog
		{
			get
			{
				return this.watchDog;
			}
		}

		/*** IModuleInformation ***/

		public int Slot
		{
			get
			{
				return module.Slot;
			}
			set
			{
				// Slot lives on the module proxy; this property only forwards it.
				module.Slot = value;
			}
		}

		public string DisplayName
		{
			get
			{
				return module.DisplayName;
			}
		}

		public event Lorlerix.API.DataUpdateHandler  DisplayNameChanged
		{
			add
			{
				this.displayNameChanged = (API.DataUpdateHandler)System.Delegate.Combine(this.displayNameChanged, value);
			}
			remove
			{
				this.displayNameChanged = (API.DataUpdateHandler)System.Delegate.Remove(this.displayNameChanged, value);
			}
		}
		
		private void OnDisplayNameChanged()
		{
			if(this.displayNameChanged != null)
				this.displayNameChanged();
		}

		public string SerialNumber
		{
			get
			{
				return module.SerialNumber;
			}
		}

		public event Lorlerix.API.DataUpdateHandler  SerialNumberChanged
		{
			add
			{
				this.serialNoChanged = (API.DataUpdateHandler)System.Delegate.Combine(this.serialNoChanged, value);
			}
			remove
			{
				this.serialNoChanged = (API.DataUpdateHandler)System.Delegate.Remove(this.serialNoChanged, value);
			}
		}
		
		private void OnSerialNumberChanged()
		{
			if(this.serialNoChanged != null)
				this.serialNoChanged();
		}

		public string FirmwareVersion
		{
			get
			{
				return module.FirmwareVersion;
			}
		}

		public event Lorlerix.API.DataUpdateHandler  FirmwareVersionChanged
		{
			add
			{
				this.firmwareVersionChanged = (API.DataUpdateHandler)System.Delegate.Combine(this.firmwareVersionChanged, value);
			}
			remove
			{
				this.firmwareVersionChanged = (API.DataUpdateHandler)System.Delegate.Remove(this.firmwareVersionChanged, value);
			}
		}
		
		private void OnFirmwareVersionChanged()
		{
			if(this.firmwareVersionChanged != null)
				this.firmwareVersionChanged();
		}

		public string BootloaderVersion
		{
			get
			{
				return this.module.BootloaderVersion;
			}
		}

		public event Lorlerix.API.DataUpdateHandler  BootloaderVersionChanged
		{
			add
			{
				this.bootloaderVersionChanged = (API.DataUpdateHandler)System.Delegate.Combine(this.bootloaderVersionChanged, value);
			}
			remove
			{
				this.bootloaderVersionChanged = (API.DataUpdateHandler)System.Delegate.Remove(this.bootloaderVersionChanged, value);
			}
		}
		
		private void OnBootloaderVersionChanged()
		{
			if(this.bootloaderVersionChanged != null)
				this.bootloaderVersionChanged();
		}

		public string DecoderVersion
		{
			get
			{
				return this.module.DecoderVersion;
			}
		}

		public event Lorlerix.API.DataUpdateHandler  DecoderVersionChanged
		{
			add
			{
				this.decoderVersionChanged = (API.DataUpdateHandler)System.Delegate.Combine(this.decoderVersionChanged, value);
			}
			remove
			{
				this.decoderVersionChanged = (API.DataUpdateHandler)System.Delegate.Remove(this.decoderVersionChanged, value);
			}
		}

		private void OnDecoderVersionChanged()
		{
			if(this.decoderVersionChanged != null)
				this.decoderVersionChanged();
		}

		/*** End IModuleInformation ***/

		/*** IChannelCollection ***/

		public int ChannelCount
		{
			get
			{
				// Reports zero before initialisation even if the channel list holds entries.
				if(!this.isInit)
					return 0;
					
				return this.channels.Count;
			}
		}
		
		public ICollection<string> StreamIDs
		{
			get
			{
				// Returns the live list, which is replaced when init data arrives.
				return this.streamIDs;
			}
		}

		public ICollection<string> UserConfigurableBeams
		{
			get
			{
				return this.userBeams;
			}
		}


		public event Lorlerix.API.DataUpdateHandler  ActiveChannelChanged
		{
			add
			{
				this.activeChannelChanged = (API.DataUpdateHandler)System.Delegate.Combine(this.activeChannelChanged, value);
			}
			remove
			{
				this.activeChannelChanged = (API.DataUpdateHandler)System.Delegate.Remove(this.activeChannelChanged, value);
			}
		}

		private void OnActiveChannelChanged()
		{
			if(this.activeChannelChanged != null)
				this.activeChannelChanged();
		}
		
		/// <summary>
		/// No range check here; the index must lie in 0 to channels.Count - 1 or List indexing
		/// throws ArgumentOutOfRangeException.
		/// </summary>
		public IChannel GetChannel(int channelIndex)
		{
			return channels[channelIndex];
		}

		public void StartChannelMonitor(int channelIndex)
		{
			// Sends only after initialisation and only for indexes below the channel count.
			if(isInit && channelIndex < channels.Count)
			{
				this.SendStartChannelMonitorTelegram(channelIndex);
			}
		}


		/// <summary>
		/// Request that a channel be monitored
		/// </summary>
		/// <param name="channelIndex">The index of the channel</param>
		/// <remarks>Demod pushes the snr for the specified channel up in the status monitor</remarks>
		private void SendStartChannelMonitorTelegram(int channelIndex)
		{
			// first A case check if the device is non-null
			if(this.teleDevice == null)
				return;
			
			// The body carries just the channel index, written through the telegram's own writer.
			Telegram tlg = this.filter.Create(
				(int)RemoteDemodulatorMessageType.StartChannelMonitor);
			Bytes body = new Bytes();
			BytesWriter r = new BytesWriter(body);
			OrderedBinaryWriter w = tlg.Writer;
			w.Write(channelIndex);

			this.teleDevice.SendTelegram(tlg);
		}

		/// <summary>
		/// Matches by ChannelID across the list and sends one start telegram per matching index.
		/// </summary>
		public void StartChannelMonitor(IChannel channel)
		{
			if(isInit && channel != null)
			{
				for(int i = 0; i < this.channels.Count; i++)
				{
					if(channels[i].ChannelID == channel.ChannelID)
					{
						this.SendStartChannelMonitorTelegram(i);
					}
				}
			}
		}


		public void StopChannelMonitors()
		{
			
			if(isInit)
			{
				this.SendStopChannelMonitorsTelegram();
			}
		}

		private void SendStopChannelMonitorsTelegram()
		{
			// first A case check if the device is non-null
			if(this.teleDevice == null)
				return;

			Telegram tlg = this.filter.Create(
				(int)RemoteDemodulatorMessageType.StopChannelMonitors);

			this.teleDevice.SendTelegram(tlg);
		}

		public event Lorlerix.API.IndexedDataUpdateHandler  ChannelChanged
		{
			add
			{
				this.channelChanged = (API.IndexedDataUpdateHandler)System.Delegate.Combine(this.channelChanged, value);
			}
			remove
			{
				this.channelChanged = (API.IndexedDataUpdateHandler)System.Delegate.Remove(this.channelChanged, value);
			}
		}

		/// <summary>
		/// Guards the index so callers can pass activeChannelIndex directly: with no active channel
		/// (-1) nothing is raised.
		/// </summary>
		private void OnChannelChanged(int index)
		{
			if(!isInit || index < 0 || index >= channels.Count)
				return;
				
			if(this.channelChanged != null)
				this.channelChanged(index);
		}

		/*** ChannelCollection ***/
		
		/*** IStationUpdate ***/

		public IStation GetStation(string uid)
		{
			// Searches only the active channel's stations by UID, returning null before
			// initialisation, with no active channel, or when no UID matches.
			if(!this.isInit)
				return null;

			StdChannel channel = GetActiveChannel();
			if(channel == null)
				return null;

			foreach(IStation station in channel.AllStations)
			{
				if(station.UID == uid)
					return station;
			}
			return null;
		}

		public event Lorlerix.API.KeyedDataUpdateHandler<string> StationChanged
		{
			add
			{
				this.stationChanged = (API.KeyedDataUpdateHandler<string>)System.Delegate.Combine(this.stationChanged, value);
			}
			remove
			{
				this.stationChanged = (API.KeyedDataUpdateHandler<string>)System.Delegate.Remove(this.stationChanged, value);
			}
		}

		/// <summary>
		/// Only sends the station to the device; the local copy changes when a StationUpdate
		/// telegram comes back.
		/// </summary>
		public void UpdateStation(IStation station)
		{
			if(isInit)
				this.SendStationUpdateTelegram(station);
		}

		/// <summary>
		/// Same as UpdateStation but the telegram carries the stream ID ahead of the station data.
		/// </summary>
		public void UpdateStationForStream(string streamID, IStation station)
		{
			if(isInit)
				this.SendStationUpdateTelegram(streamID, station);
		}

		/*** IStationUpdate ***/




		/*** IDeviceDirect ***/

		public void SendMessage(IMessage message)
		{
			// Goes straight to the device-direct helper without checking isInit.
			deviceDirect.SendMessage(message);
		}

		public event MessageHandler MessageReceived
		{
			add
			{
				messageReceived = (MessageHandler)Delegate.Combine(messageReceived, value);
			}
			remove
			{
				messageReceived = (MessageHandler)Delegate.Remove(messageReceived, value);
			}
		}

		private void OnDeviceDirectMessageReceived(IMessage message)
		{
			if(messageReceived!=null)
				messageReceived(message);
		}

		public event MessageHandler MessageSent
		{
			add
			{
				messageSent = (MessageHandler)Delegate.Combine(messageSent, value);
			}
			remove
			{
				messageSent = (MessageHandler)Delegate.Remove(messageSent, value);
			}
		}

		private void OnDeviceDirectMessageSent(IMessage message)
		{
			if(messageSent!=null)
				messageSent(message);
		}

		/*** End IDeviceDirect  ***/

		#endregion

		#region Properties & Methods from IDemodulatorConfig and ICorrectionDevice

		string ICorrectionDeviceConfig.OperatingMode 
		{ 
			// The explicit interface implementation returns null and ignores writes, while the
			// public OperatingMode property reports the value held in operatingMode.
			get { return null; } 
			set {} 
		}

		public int ActiveChannelIndex
		{
			get
			{
				// Reports -1 before initialisation regardless of the stored index.
				if(!this.isInit)
					return -1;
					
				return this.activeChannelIndex;
			}
			set
			{
				// Sends a change request only; activeChannelIndex itself changes when init data or
				// a CurrentChannel message is handled.
				this.SetActiveChannelIndex(value);
			}
		}

		private void SetActiveChannelIndex(int value)
		{
			this.SendActiveChannelChangedTelegram(value);
		}


		
		public IChannel ActiveChannel
		{
			get
			{
				if(!this.isInit)
					return null;
					
				// Returns null when the stored index is -1 or no longer inside the channel list.
				return GetActiveChannel();
			}
			
			set
			{
				// Resolves the channel by ChannelID to an index and sends that index; an unknown
				// channel sends nothing.
				SetActiveChannelIndex(value);
			}
		}
		
		/// <summary>
		/// Bounds-checks the stored index so callers get null instead of an exception; for example
		/// index 2 with two channels gives null.
		/// </summary>
		private StdChannel GetActiveChannel()
		{
			if(this.activeChannelIndex < 0)
				return null;
			
			if(this.channels.Count <= this.activeChannelIndex)
				return null;
				
			return this.channels[this.activeChannelIndex];
		}

		/// <summary>
		/// Looks up by ChannelID, so any IChannel with a matching ID selects the stored channel.
		/// </summary>
		private void SetActiveChannelIndex(IChannel value)
		{
			int index = FindChannel(value.ChannelID);
			if(index < 0)
				return;

			this.SetActiveChannelIndex(index);
		}

		/// <summary>
		/// Returns the index of the first channel whose ID equals channelID, or -1 if none match.
		/// </summary>
		private int FindChannel(string channelID)
		{
			foreach(StdChannel channel in channels)
				if(channel.ChannelID.Equals(channelID))
					return channels.IndexOf(channel);
			return -1;
		}

		/// <summary>
		/// Keeps activeChannelIndex pointing at the same channel after a removal. With active index
		/// 3: removing 1 shifts it to 2, removing 3 sets it to -1 and raises ActiveChannelChanged,
		/// removing 5 leaves it at 3.
		/// </summary>
		private void RemoveChannelAt(int index)
		{
			this.channels.RemoveAt(index);
			if(index < this.activeChannelIndex)
				this.activeChannelIndex--;
			else if(index == this.activeChannelIndex)
			{
				this.activeChannelIndex = -1;
				OnActiveChannelChanged();
			}
		}

		/// <summary>
		/// Sends the channel to the device after initialisation; local channel data is not changed
		/// here.
		/// </summary>
		public void UpdateChannel(IChannel channel)
		{
			if(!isInit)
				return;

			this.SendChannelUpdatedTelegram(channel);
		}

		public TelegramDevice TelegramDevice
		{
			get
			{
				return this.teleDevice;
			}
			set
			{
				this.SetTeleDevice(value);
			}
		}

		/// <summary>
		/// Returns early when the same device is set again, so the handler is never subscribed
		/// twice. Unsubscribing with a new delegate works because delegates compare equal by target
		/// and method.
		/// </summary>
		private void SetTeleDevice(TelegramDevice _teleDevice)
		{
			if(this.teleDevice == _teleDevice)
				return;

			if(this.teleDevice != null)
			{
				this.teleDevice.TelegramReceived -= 
					new TelegramHandler(HandleTelegramReceived);
			}

			this.teleDevice = _teleDevice;

			if(this.teleDevice != null)
			{
				this.teleDevice.TelegramReceived += 
					new TelegramHandler(HandleTelegramReceived);
			}

			// The helpers always share this object's device, including null when it is cleared.
			watchDog.TelegramDevice = teleDevice;
			module.TelegramDevice = teleDevice;
			deviceDirect.TelegramDevice = teleDevice;
		}

		/// <summary>
		/// Drops telegrams whose addresses do not match the filter, then dispatches on the message
		/// type held in the header; any exception from a handler is caught and written to Trace so
		/// one bad telegram does not stop processing.
		/// </summary>
		void HandleTelegramReceived(Telegram telegram)
		{
			if(!this.filter.Matches(telegram))
				return;
			try
			{
			switch((RemoteDemodulatorMessageType)telegram.Head.three)
			{
				case RemoteDemodulatorMessageType.InitData:
					HandleInitData(telegram);
					break;
				case RemoteDemodulatorMessageType.LBandMessageReceived:
					HandleLBandMessageReceived(telegram);
					break;
				case RemoteDemodulatorMessageType.StatusValueChanged:
					HandleStatusChanged(telegram);
					break;
				case RemoteDemodulatorMessageType.StationUpdate:
					UpdateStation(telegram);
					break;
				case RemoteDemodulatorMessageType.ChannelDeleted:
					HandleChannelDeleted(telegram);
					break;
				case RemoteDemodulatorMessageType.StationUpdateWithStream:
					break;
			}
			} 
			catch(Exception e)
			{
				Trace.WriteLine (GetType().ToString () +
					"Caught exception processiong '" + telegram.ToString () + ": " + e.ToString ());

			}
		}




	
		public event EventHandler Initialised
		{
			add
			{
				this.initialised = (EventHandler)System.Delegate.Combine(this.initialised, value);
			}
			remove
			{
				this.initialised = (EventHandler)System.Delegate.Remove(this.initialised, value);
			}
		}

		/// <summary>
		/// Raises every state event in a fixed order so subscribers pick up the freshly loaded
		/// values, then raises Initialised last.
		/// </summary>
		private void OnInitialised()
		{
			OnSignalLockChanged();
			OnFrameSyncChanged();
			OnAccessEnabledChanged();
			OnRTCMMessageTypesChanged();

			OnGeoGatingModeChanged();
			OnGeoGatingStatusChanged();

			OnActiveChannelChanged();
			// With no active channel the index is -1 and OnChannelChanged ignores it.
			OnChannelChanged(this.activeChannelIndex);

			OnHardwareInfoChanged();
			OnBootloaderVersionChanged();
			OnDecoderVersionChanged();
			OnDisplayNameChanged();
			OnOperatingModeChanged();
			OnSerialNumberChanged();

			if(this.initialised != null)
				this.initialised(this, EventArgs.Empty);
		}

		/// <summary>
		/// Reads the init payload in a fixed order: three flags (signal lock, frame sync, access),
		/// two codes, a counted list of RTCM types, geo-gating mode and status, counted stream IDs,
		/// counted user beams, a channel count, the active index, then each channel.
		/// </summary>
		private void HandleInitData(Telegram telegram)
		{
			OrderedBinaryReader reader = telegram.Reader;

			try
			{
				signalLock			= reader.ReadBoolean();
				frameSync			= reader.ReadBoolean();
				accessEnabled		= reader.ReadBoolean();
				newFormatCode		= reader.ReadString();
				serviceCode			= reader.ReadString();

				// Each counted list is an Int32 count followed by that many entries; a count of 0
				// leaves an empty list.
				int nmrRTCMMessages = reader.ReadInt32();
				rtcmMessageTypes	= new List<int>();
				for(int i = 0; i < nmrRTCMMessages; i++)
				{
					rtcmMessageTypes.Add(reader.ReadInt32());
				}

				geoGatingMode		= (GeoGatingMode)reader.ReadInt32();
				geoGatingStatus		= (GeoGatingStatus)reader.ReadInt32();

				// streamIDs
				int nmrStreams		= reader.ReadInt32();
				streamIDs			= new List<string>();
				int i1;
				for(i1 = 0; i1 < nmrStreams; i1++)
				{
					streamIDs.Add(reader.ReadString());
				}

				// userBeams
				int nmrBeams		= reader.ReadInt32();
				userBeams			= new List<string>();
				int i2;
				for(i2 = 0; i2 < nmrBeams; i2++)
				{
					userBeams.Add(reader.ReadString());
				}

				// channels
				int nmrChannels		= reader.ReadInt32();
				// The active index is read before any channel, so it refers to positions in the
				// list built by the loop below.
				this.channels.Clear();

				activeChannelIndex	= reader.ReadInt32();
				int i3;
				for(i3 = 0; i3 < nmrChannels; i3++)
				{
					StdChannel channel	= new StdChannel();
					// If any channel fails to read, the list is emptied and the method returns
					// with isInit unchanged; fields read earlier keep their new values.
					if(channel.ReadFrom(reader))
						channels.Add(channel);
					else
					{
						channels.Clear();
						return;
					}
				}
				// Set only after every channel reads, so OnInitialised sees the complete state and
				// Cycle stops sending init requests.
				isInit				= true;

				this.OnInitialised();
			}
			catch(System.IO.EndOfStreamException e)
			{
				Trace.WriteLine (GetType().ToString () + 
					"Caught end of stream exception in initdata: " + e.ToString ());
			}
			catch(System.ObjectDisposedException e)
			{
				Trace.WriteLine (GetType().ToString () + 
					"Caught object disposed exception in initdata: " + e.ToString ());
			}
			catch(System.IO.IOException e)
			{
				Trace.WriteLine (GetType().ToString () + 
					"Caught IO exception in initdata: " + e.ToString ());
			}
			catch(Exception e)
			{
				Trace.WriteLine (GetType().ToString () + 
					"Caught exception in initdata: " + e.ToString ());
			}
		}

        /// <summary>
        /// Handles a status telegram: access, frame sync and signal lock flags (in that order,
        /// unlike init data), then a signal-to-noise double only when a channel is active.
        /// </summary>
        private void HandleStatusChanged(Telegram telegram)
        {
			if(!isInit)
				return;
				
			OrderedBinaryReader reader = telegram.Reader;

			// Previous values are captured first so that change events fire only for values the
			// telegram actually altered.
			StdChannel channel = GetActiveChannel();
			bool bAccessEnabled = AccessEnabled;
			bool bFrameSync = FrameSync;
			bool bSignalLock = SignalLock;
			// -1.0 is a placeholder when no channel is active; it is never compared in that case.
			double snr = (channel != null) ? ActiveChannel.SNRatio : -1.0;

			try
			{
				accessEnabled = reader.ReadBoolean();
				frameSync = reader.ReadBoolean();
				signalLock = reader.ReadBoolean();
				if(channel != null)
					channel.SNRatio = reader.ReadDouble();
			}
			catch(Exception)
			{
				// A failed read raises no events, though flags read before the failure keep their
				// new values.
				return;
			}

			if(bAccessEnabled != accessEnabled)
			{
				OnAccessEnabledChanged();
			}
			if(bFrameSync != frameSync)
			{
				OnFrameSyncChanged();
			}
			if(bSignalLock != signalLock)
			{
				OnSignalLockChanged();
			}
			// The ratio counts as changed only when Number.Compare with a tolerance of 0.00001
			// reports a difference.
			if(channel != null && Number.Compare(snr, channel.SNRatio, 0.00001) != 0)
			{
				OnChannelChanged(activeChannelIndex);
			}

		}
		
		/// <summary>
		/// Ignored before initialisation. The first Int32 selects the L-band message kind; each
		/// handler parses the rest and returns the message, which is then forwarded to
		/// LBandMessageReceived. Unknown kinds and handlers returning null forward nothing, and
		/// exceptions are swallowed.
		/// </summary>
		private void HandleLBandMessageReceived(Telegram telegram)
		{
			if(!isInit)
				return;
				
			try
			{
				OrderedBinaryReader  reader = telegram.Reader;
				RemoteLBandMessageType type = (RemoteLBandMessageType)reader.ReadInt32();
				ILBandMessage message = null;
			
				switch(type)
				{
					case RemoteLBandMessageType.Access:
						message = this.HandleLBandAccess(reader);
						break;
					case RemoteLBandMessageType.BeamInfo:
						message = this.HandleLBandBeamInfo(reader);
						break;
					case RemoteLBandMessageType.BeamTable:
						message = this.HandleLBandBeamTable(reader);
						break;
					case RemoteLBandMessageType.CurrentChannel:
						message = this.HandleLBandCurrentChannel(reader);
						break;
					case RemoteLBandMessageType.DemodInfo:
						message = this.HandleLBandDemodInfo(reader);
						break;
					case RemoteLBandMessageType.StationAccess:
						message = this.HandleLBandStationAccess(reader);
						break;
					case RemoteLBandMessageType.StationList:
						message = this.HandleLBandStationList(reader);
						break;
					case RemoteLBandMessageType.StatusInfo:
						message = this.HandleLBandStatusInfo(reader);
						break;
				}
				
				if(message != null)
					this.OnLBandMessageReceived(message);
			}
			catch(Exception)
			{
			}
		}

		/// <summary>
		/// Updates the format code, service code and RTCM type list from an access message, raising
		/// each change event only when the stored value differs.
		/// </summary>
		private ILBandMessage HandleLBandAccess(OrderedBinaryReader reader)
		{
	
			RemoteAccess access = new RemoteAccess();
			access.ReadFrom(reader);

			if(newFormatCode != access.NewFormatCode)
			{
				newFormatCode = access.NewFormatCode;
				OnNewFormatCodeChanged();
			}

			if(serviceCode != access.ServiceCode)
			{
				serviceCode = access.ServiceCode;
				OnServiceCodeChanged();
			}

			// Lists are compared by reference, so a different list instance counts as a change
			// even with the same contents.
			if(rtcmMessageTypes != access.RTCMMessageTypes)
			{
				rtcmMessageTypes = access.RTCMMessageTypes;
				OnRTCMMessageTypesChanged();
			}

			return access;
		}


		/// <summary>
		/// Keeps the channel list in step with a single beam description keyed by beam index used
		/// as the channel ID: disabled user-configurable beams are removed, unknown beams are
		/// added, and known ones are updated field by field.
		/// </summary>
		private ILBandMessage HandleLBandBeamInfo(OrderedBinaryReader reader)
		{
			RemoteBeamInfo beamInfo = new RemoteBeamInfo();
			beamInfo.ReadFrom(reader);
			
			int index = FindChannel(beamInfo.Index);
			
			
			if(!beamInfo.Enabled)
			{
				// A disabled beam is removed only when it is one of the user-configurable beams;
				// other disabled beams fall through and stay listed with channelenabled recorded
				// as False.
				List<string> userBeamIds = new List<string>(this.UserConfigurableBeams);
				bool contains = userBeamIds.Contains(beamInfo.Index);
				if(contains)
				{
					if(index >= 0)
					{
						this.RemoveChannelAt(index);
						OnChannelDeleted(beamInfo.Index);
					}
					return beamInfo;
				}
			}
			
			if(index < 0)
			{
				// New channels store enabled, name and region in the extras dictionary as strings,
				// which is also how later comparisons read them back.
				StdChannel channel = new StdChannel(beamInfo.Index);
				channel.Band = ChannelBandType.LBand;
				channel.Frequency = beamInfo.Frequency;
				channel.TransmissionRate = beamInfo.DataRate;
				channel.ChannelExtrasConfig["channelenabled"] = beamInfo.Enabled.ToString();
				channel.ChannelExtrasConfig["channelname"] = beamInfo.Name;
				channel.ChannelExtrasConfig["regionid"] = beamInfo.RegionID.ToString();
				channels.Add(channel);
				
				// The new channel is last in the list, so its index is Count - 1; for example the
				// fourth channel raises index 3.
				OnChannelChanged(channels.Count - 1);
				return beamInfo;
			}
			
			StdChannel target = channels[index];
			bool changed = false;
			string newChannelID = beamInfo.Index;
			if(target.ChannelID != newChannelID)
			{
				changed = true;
				target.ChannelID = newChannelID;
			}
			
			string newChannelName = beamInfo.Name;
			if(target.ChannelExtras["channelname"] != newChannelName)
			{
				changed = true;
				target.ChannelExtrasConfig["channelname"] = newChannelName;
			}
			
			string newRegionID = beamInfo.RegionID.ToString();
			if(target.ChannelExtras["regionid"] != newRegionID)
			{
				changed = true;
				target.ChannelExtrasConfig["regionid"] = newRegionID;
			}
			
			int newFrequency = beamInfo.Frequency;
			if((int)target.Frequency != newFrequency)
			{
				changed = true;
				target.Frequency = beamInfo.Frequency;
			}
			
			string newChannelEnabled = beamInfo.Enabled.ToString();
			// The enabled flag is compared case-insensitively, so a stored "true" matches a new
			// "True".
			if(string.Compare(target.ChannelExtras["channelenabled"], newChannelEnabled, true) != 0)
			{
				changed = true;
				target.ChannelExtrasConfig["channelenabled"] = newChannelEnabled;
			}
				
			int newTransRate = beamInfo.DataRate;
			if(target.TransmissionRate != newTransRate)
			{
				changed = true;
				target.TransmissionRate = newTransRate;
			}

			// One ChannelChanged is raised however many fields changed.
			if(changed)
				OnChannelChanged(this.channels.IndexOf(target));

			return beamInfo;
		}
	
		/// <summary>
		/// Reconciles the whole channel list with a beam table: channels absent from the table are
		/// removed first, then each table entry is removed, added or updated the same way as a
		/// single beam info message.
		/// </summary>
		private ILBandMessage HandleLBandBeamTable(OrderedBinaryReader reader)
		{
			RemoteBeamTable beamTab = new RemoteBeamTable();
			beamTab.ReadFrom(reader);
			
			// Walks backwards so removing an entry does not shift the indexes still to be visited.
			for(int i = channels.Count - 1; i >= 0; i--)
			{
				if(!beamTab.BeamExists(channels[i].ChannelID))
				{
					string channelID = channels[i].ChannelID;
					this.RemoveChannelAt(i);
					OnChannelDeleted(channelID);
				}
			}
			
			foreach(BeamTableEntry tableEntry in beamTab.BeamTable)
			{
				int index = FindChannel(tableEntry.ChannelId);
				
				if(!tableEntry.Enabled)
				{
					List<string> userBeamIds = new List<string>(this.UserConfigurableBeams);
					bool contains = userBeamIds.Contains(tableEntry.ChannelId);
					if(contains)
					{		
						// A disabled user-configurable beam that is not in the list is skipped
						// instead of being added.
						if(index < 0)
							continue;

						this.RemoveChannelAt(index);
						OnChannelDeleted(tableEntry.ChannelId);						
						continue;
					}
				}
					
				if(index < 0)
				{
					StdChannel channel = new StdChannel(tableEntry.ChannelId);
					channel.Band = ChannelBandType.LBand;
					channel.Frequency= tableEntry.Frequency;
					channel.TransmissionRate = tableEntry.DataRate;
					channel.ChannelExtrasConfig["channelenabled"] = tableEntry.Enabled.ToString();
					channel.ChannelExtrasConfig["channelname"] = tableEntry.Name;
					channel.ChannelExtrasConfig["regionid"] = tableEntry.RegionId.ToString();
					channels.Add(channel);
					
					// Raised with the new last index, as in HandleLBandBeamInfo.
					OnChannelChanged(channels.Count - 1);
				}
				else
				{
					StdChannel target = channels[index];
					bool changed = false;
					string newChannelID = tableEntry.ChannelId;
					if(target.ChannelID != newChannelID)
					{
						changed = true;
						target.ChannelID = newChannelID;
					}
					
					string newChannelName = tableEntry.Name;
					if(target.ChannelExtras["channelname"] != newChannelName)
					{
						changed = true;
						target.ChannelExtrasConfig["channelname"] = newChannelName;
					}
					
					string newRegionID = tableEntry.RegionId.ToString();
					if(target.ChannelExtras["regionid"] != newRegionID)
					{
						changed = true;
						target.ChannelExtrasConfig["regionid"] = newRegionID;
					}
					
					int newFrequency = tableEntry.Frequency;
					if((int)target.Frequency != newFrequency)
					{
						changed = true;
						target.Frequency = tableEntry.Frequency;
					}
					
					string newChannelEnabled = tableEntry.Enabled.ToString();
					if(string.Compare(target.ChannelExtras["channelenabled"], newChannelEnabled, true) != 0)
					{
						changed = true;
						target.ChannelExtrasConfig["channelenabled"] = newChannelEnabled;
					}
				
					int newTransRate = tableEntry.DataRate;
					if(target.TransmissionRate != newTransRate)
					{
						changed = true;
						target.TransmissionRate = newTransRate;
					}

					if(changed)
						OnChannelChanged(this.channels.IndexOf(target));
				}
			}
			return beamTab;
		}

		/// <summary>
		/// When the reported channel differs from the active one, stations are cleared on every
		/// channel and ChannelChanged is raised for each, then the active index is moved; a channel
		/// ID not in the list gives -1, meaning no active channel.
		/// </summary>
		private ILBandMessage HandleLBandCurrentChannel(OrderedBinaryReader reader)
		{
			RemoteCurrentChannel current = new RemoteCurrentChannel();
			current.ReadFrom(reader);
		
			StdChannel  activeChannel = GetActiveChannel();

			if(activeChannel == null || activeChannel.ChannelID != current.Channel)
			{
				for(int i = 0; i < channels.Count; i++)
				{
					StdChannel channel = channels[i];
					channel.ClearStations();
					OnChannelChanged(i);
				}
				
				int index = FindChannel(current.Channel);
				activeChannelIndex = index;
	
				// Raised even when the new index is -1, so subscribers also learn that no channel
				// is active.
				OnActiveChannelChanged();
			}
				
			return current;
		}

		/// <summary>
		/// The parsed details are not stored here; HardwareInfoChanged is raised on every such
		/// message and the message itself reaches LBandMessageReceived subscribers.
		/// </summary>
		private ILBandMessage HandleLBandDemodInfo(OrderedBinaryReader reader)
		{
			RemoteDemodInfo demod = new RemoteDemodInfo();
			demod.ReadFrom(reader);

			OnHardwareInfoChanged();

			return demod;
		}

		/// <summary>
		/// Applies station selections for one stream to the active channel; returns null, so
		/// nothing is forwarded, when no channel is active.
		/// </summary>
		private ILBandMessage HandleLBandStationAccess(OrderedBinaryReader reader)
		{
			if(ActiveChannel == null)
				return null;

			RemoteStationAccess stnAccess = new RemoteStationAccess();
			stnAccess.ReadFrom(reader);
		
			// Maps each listed station ident to its selected flag; a repeated ident keeps the last
			// value.
			Dictionary<int, bool> ids = new Dictionary<int, bool>();
			int i;
			for(i = 0; i < stnAccess.NmrStation; i++)
				ids[stnAccess.Ident(i)] = stnAccess.Selected(i);
	
			StdChannel channel = GetActiveChannel();
			bool changedChannel = false;
			foreach(IStation station in channel.AllStations)
			{
				if(!(station is StdStation))
					continue;

				StdStation stdStn = (StdStation)station;
				
				bool changedStation = false;
				string streamID = stnAccess.StreamID;
				
				// A listed station must match its flag; an unlisted one must be selected if the
				// message says all are selected, or unselected if it says none are; otherwise it
				// is left alone. For example, unlisted and currently unselected with all-selected
				// set means a change.
				if(ids.ContainsKey(stdStn.StationID))
					changedStation = (ids[stdStn.StationID] != stdStn.SelectionForStream(streamID));
				else if(stnAccess.AllStationsSelected)
					changedStation = !stdStn.SelectionForStream(streamID);
				else if(stnAccess.NoStationsSelected)
					changedStation = stdStn.SelectionForStream(streamID);

				if(changedStation)
				{
					changedChannel = true;
					// A change always means the stored selection is the opposite of the target, so
					// flipping it sets the target value.
					bool value = !stdStn.SelectionForStream(streamID);
					stdStn.SetSelectionForStream(streamID, value);
					OnStationChanged(stdStn.UID);
				}
			}
			
			if(changedChannel)
				OnChannelChanged(activeChannelIndex);
			
			return stnAccess;	
		}

		/// <summary>
		/// Makes the active channel's station set equal the listed idents: missing ones are added,
		/// present ones are kept, and stations not listed are removed. Returns null when no channel
		/// is active.
		/// </summary>
		private ILBandMessage HandleLBandStationList(OrderedBinaryReader reader)
		{
			if(ActiveChannel == null)
				return null;
				
			RemoteStationList stnList = new RemoteStationList();
			stnList.ReadFrom(reader);

			bool changedChannel = false;


			StdChannel channel = GetActiveChannel();

			// Every current station starts marked false; only those found in the list are marked
			// true, and the rest are removed below.
			Dictionary<StdStation, bool> dict = new Dictionary<StdStation,bool>();
			foreach(IStation stn in channel.AllStations)
				dict[stn as StdStation] = false;
			
			for(int i = 0; i < stnList.NmrStation; i++)
			{
				int id = stnList.Ident(i);
				StdStation stnInChannel = channel.FindStation(id) as StdStation;
				
				if(stnInChannel == null) // add station to the channel
				{
					if(this.stationsDB != null)
					{
						// EnsureStation creates the ident in the database if needed, so Find is
						// expected to return it as the first result.
						stationsDB.RTCMCollection.EnsureStation(id);
						stnInChannel = stationsDB.RTCMCollection.Find(id)[0];
						stnInChannel.Selected = false; // forces to unselected, ie unaccepted
					}
					else
					{
						stnInChannel = new StdStation(id, false);
					}
					// New stations get one stream entry per current stream ID before joining the
					// channel.
					stnInChannel.ResetStreams(streamIDs);
					channel.AddStation(stnInChannel);
					changedChannel = true;
				}
				else
				{
					// Stations added in this pass are not in the dictionary, so they are never
					// removed below; a repeated ident is found the second time and just marked
					// true.
					dict[stnInChannel] = true;
				}
			}
			
			foreach(KeyValuePair<StdStation, bool> kvp in dict)
			{
				if(!kvp.Value)
				{
					channel.RemoveStation(kvp.Key);
					changedChannel = true;
				}
			}
			
			if(changedChannel)
				OnChannelChanged(this.activeChannelIndex);
				
			return stnList;	
		}

		/// <summary>
		/// Copies frame sync, signal lock, signal quality and geo-gating values from a status
		/// message, raising an event for each one that changed.
		/// </summary>
		private ILBandMessage HandleLBandStatusInfo(OrderedBinaryReader reader)
		{
			RemoteStatusInfo status = new RemoteStatusInfo();
			status.ReadFrom(reader);
		
			if(frameSync != status.FrameSynch)
			{
				frameSync = status.FrameSynch;
				OnFrameSyncChanged();
			}
			
			if(signalLock != status.SignalLock)
			{
				signalLock = status.SignalLock;
				OnSignalLockChanged();
			}

			StdChannel channel = GetActiveChannel();

			// The quality percentage is stored as the channel's SNRatio and counts as changed when
			// it differs by more than 0.0001.
			if(channel != null 
				&& Math.Abs(channel.SNRatio - status.QualityPercent) > 0.0001)
			{
				channel.SNRatio = status.QualityPercent;
				OnChannelChanged(activeChannelIndex);
			}

			if(geoGatingMode != status.GeoGatingMode)
			{
				geoGatingMode = status.GeoGatingMode;
				OnGeoGatingModeChanged();
			}

			if(geoGatingStatus != status.GeoGatingStatus)
			{
				geoGatingStatus = status.GeoGatingStatus;
				OnGeoGatingStatusChanged();
			}

			return status;
		}

		/// <summary>
		/// Copies a received station onto the active channel's station with the same UID and raises
		/// StationChanged; a station that fails to read or has no match is ignored.
		/// </summary>
		private void UpdateStation(Telegram telegram)
		{
			if(!isInit)
				return;

			StdChannel channel = GetActiveChannel();
			if(channel == null)
				return; 	
	
			OrderedBinaryReader reader = telegram.Reader;
			StdStation station = new StdStation();
			
			if(station.ReadFrom(reader))
			{
				string uid = station.UID;

				foreach(IStation activeChannelStation in channel.AllStations)
				{
					if(activeChannelStation.UID == uid)
					{
						((StdStation)activeChannelStation).CloneFrom(station);
						OnStationChanged(uid);
						break;
					}
				}				
			}
		}

		/// <summary>
		/// Subscribers hear nothing until initialisation has completed.
		/// </summary>
		private void OnStationChanged(string uid)
		{
			if(!isInit)
				return;
				
			if(this.stationChanged != null)
				this.stationChanged(uid);
		}

		private void HandleChannelDeleted(Telegram telegram)
		{
			if(!isInit)
				return;
		}


		/// <summary>
		/// Timer reading when the last init request went out; starts at 0.
		/// </summary>
		private double lastInitRequestSentTime;

		/// <summary>
		/// Records the send time only when a device exists, so without a device Cycle keeps trying
		/// on every call once the interval has elapsed.
		/// </summary>
		private void SendInitRequest()
		{
			// first A case check if the device is non-null
			if(this.teleDevice == null)
				return;

			Telegram tlg = this.filter.Create(
				(int)RemoteDemodulatorMessageType.InitRequest);
			
			this.teleDevice.SendTelegram(tlg);
			lastInitRequestSentTime = Timer.AgeMS;
		}



		/// <summary>
		/// The request and monitor telegrams below carry only the message type, with no body.
		/// </summary>
		private void SendRequestDemodInfoTelegram()
		{
			// first A case check if the device is non-null
			if(this.teleDevice == null)
				return;

			Telegram tlg = this.filter.Create(
				(int)RemoteDemodulatorMessageType.RequestDemodInfo);
			
			this.teleDevice.SendTelegram(tlg);
		}

		private void SendRequestAccessInfoTelegram()
		{
			// first A case check if the device is non-null
			if(this.teleDevice == null)
				return;

			Telegram tlg = this.filter.Create(
				(int)RemoteDemodulatorMessageType.RequestAccessInfo);
			
			this.teleDevice.SendTelegram(tlg);
		}

		private void SendRequestStatusInfoTelegram()
		{
			// first A case check if the device is non-null
			if(this.teleDevice == null)
				return;

			Telegram tlg = this.filter.Create(
				(int)RemoteDemodulatorMessageType.RequestStatusInfo);
			
			this.teleDevice.SendTelegram(tlg);
		}

		private void SendStartStatusMonitorTelegram()
		{
			// first A case check if the device is non-null
			if(this.teleDevice == null)
				return;

			Telegram tlg = this.filter.Create(
				(int)RemoteDemodulatorMessageType.StartStatusMonitor);
			
			this.teleDevice.SendTelegram(tlg);
		}

		private void SendStopStatusMonitorTelegram()
		{
			// first A case check if the device is non-null
			if(this.teleDevice == null)
				return;

			Telegram tlg = this.filter.Create(
				(int)RemoteDemodulatorMessageType.StopStatusMonitor);
			
			this.teleDevice.SendTelegram(tlg);
		}

		private void SendStationUpdateTelegram(IStation station)
		{
			// first A case check if the device is non-null
			if(this.teleDevice == null)
				return;

			Telegram tlg = this.filter.Create(
				(int)RemoteDemodulatorMessageType.StationUpdate);
			
			// The body is whatever the station writes for itself.
			station.WriteTo(tlg.Writer);
			
			this.teleDevice.SendTelegram(tlg);
		}

		private void SendStationUpdateTelegram(string streamID, IStation station)
		{
			// first A case check if the device is non-null
			if(this.teleDevice == null)
				return;

			Telegram tlg = this.filter.Create(
				(int)RemoteDemodulatorMessageType.StationUpdateWithStream);
			
			OrderedBinaryWriter writer = tlg.Writer;
			// The stream ID is written before the station data, matching the order the message
			// expects.
			writer.Write(streamID);
			station.WriteTo(tlg.Writer);
			
			this.teleDevice.SendTelegram(tlg);
		}

		private void SendActiveChannelChangedTelegram(int index)
		{
			// first A case check if the device is non-null
			if(this.teleDevice == null)
				return;

			Telegram tlg = this.filter.Create(
				(int)RemoteDemodulatorMessageType.ChangeActiveChannel);
			
			OrderedBinaryWriter writer = tlg.Writer;
			// The body is only the requested index; local state is not changed here.
			writer.Write(index);
			
			this.teleDevice.SendTelegram(tlg);
		}

		private void SendChannelUpdatedTelegram(IChannel channel)
		{
			// first A case check if the device is non-null
			if(this.teleDevice == null)
				return;

			Telegram tlg = this.filter.Create(
				(int)RemoteDemodulatorMessageType.ChannelUpdated);
				
			// The writer is sized from the channel's BytesRequired and closed once the channel is
			// written, before the telegram is sent.
			BinaryWriter writer = tlg.GetWriter(channel.BytesRequired);
			channel.WriteTo(writer);
			writer.Close();
			
			this.teleDevice.SendTelegram(tlg);
		}

		/// <summary>
		/// Only a failed link acts here: clearing isInit hides channels and state and makes Cycle
		/// resume init requests until new init data arrives.
		/// </summary>
		void WatchDogLinkChanged(object sender, EventArgs args)
		{
			if(this.watchDog.Link == Lorlerix.API.WatchDogLink.LinkFailed)
				this.isInit = false;
		}

		#endregion
	}
}
