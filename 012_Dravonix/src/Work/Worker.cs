/*
 * Coordinates the receiver side. It loads four config files, registers four named devices with the
 * I/O system, and feeds them to a Converter, whose status drives target positions and satellite
 * tracking. The constructor order matters. Configs are loaded before InitDevices reads them, and
 * InitDevices sets the devices and Converter.UseLorlerixSubscriptionMessage before the converter
 * is wired. Connection changes from the I/O system, and changes found by the state monitors during
 * Cycle, are filtered through one ConnectionStateMonitor per device before cached states are
 * updated and events raised. The SetPort methods change the user config, push it to the devices,
 * and save it only when the update succeeds.
 */
namespace Dravonix.Work
{
	using System;
	using IXMETRA;
	using IXMETRA.Coord;
	using IXMETRA.IO;
	using IXMETRA.Sharp;

	/*========================================================================*/

	public class Worker : IWorker
	{
		/// <summary>
		/// Registration names for the devices. UpdateDevice and ReconnectDevice look devices up by
		/// these names, so they must match the names used in InitDevices.
		/// </summary>
		private const string DeviceName = "NMEAInput";
		private const string HeadingDeviceName = "HeadingInput";
		private const string RTCMDeviceName = "RTCMInput";
		private const string LBandDeviceName = "LBandInput";

		private IOSystemConnectionState connectState;
		private IOSystemConnectionState headingConnectState;
		private IOSystemConnectionState rtcmConnectState;
		private IIOSystem ioSystem;
		private IIOSystemDevice device;
		private IIOSystemDevice headingDevice;
		private IIOSystemDevice rtcmDevice;
		private Converter converter;
		private LorlerixConfig lorlerixConfig;
		private UserConfig userConfig;
		private LBandBeamsConfig beamsConfig;
		private TargetsConfig targetsConfig;
		private SVTracker svTracker;
		private event EventHandler ConnectionStateChangedEvent;
		private event EventHandler HeadingConnectionStateChangedEvent;
		private event EventHandler RTCMConnectionStateChangedEvent;
		private event EventHandler IdentifierChangedEvent;
		private TargetManager targetManager;
		private IIOSystemDevice lbandDevice;
		private LBandBeams lBandBeams;
		private ILBandBeams iLBandBeams;
		private ConnectionStateMonitor deviceStateMonitor;
		private ConnectionStateMonitor headingDeviceStateMonitor;
		private ConnectionStateMonitor rtcmDeviceStateMonitor;


		/*======================================================================*/

		public Worker(IIOSystem ioSystem, IFileSystem fileSystem)
		{
			this.ioSystem = ioSystem;
			this.svTracker = new SVTracker();

			var lorlerixConfigPath = System.IO.Path.Combine(fileSystem.CommonFilesPath, "LorlerixConfig.cfg");
			var userConfigPath = System.IO.Path.Combine(fileSystem.CommonFilesPath, "UserConfig.cfg");
			var beamsConfigPath = System.IO.Path.Combine(fileSystem.CommonFilesPath, "BeamsConfig.cfg");
			var targetsConfigPath = System.IO.Path.Combine(fileSystem.CommonFilesPath, "TargetsConfig.cfg");


			this.lorlerixConfig = new LorlerixConfig(lorlerixConfigPath, fileSystem);
			this.userConfig = new UserConfig(userConfigPath, fileSystem);
			this.beamsConfig = new LBandBeamsConfig(beamsConfigPath, fileSystem);
			this.targetsConfig = new TargetsConfig(targetsConfigPath, fileSystem);

			// This switch is static on StandardIOSystem, so the receiver type of this config
			// affects every client socket that system creates.
			if (this.userConfig.ReceiverType == ReceiverType.LD5)
				StandardIOSystem.UseUncheckedClientSockets = true;
			else
				StandardIOSystem.UseUncheckedClientSockets = false;

			this.targetManager = new TargetManager(this);
			this.lBandBeams = new LBandBeams(this.beamsConfig);

			// The devices must exist before the converter below reads them.
			this.InitDevices();

			ioSystem.Changed += this.OnConnectionChanged;

			this.converter = new Converter(this);
			this.converter.Device = this.device.Device;
			this.converter.HeadingDevice = this.headingDevice.Device;
			// UseLorlerixSubscriptionMessage was set inside InitDevices; when it is true the RTCM
			// device was added with IOSystemParam.None and is not passed to the converter.
			if (!Converter.UseLorlerixSubscriptionMessage)
				this.converter.RTCMDevice = this.rtcmDevice.Device;
			this.converter.LBandDevice = this.lbandDevice.Device;
			this.converter.StatusChanged += this.converter_StatusChanged;

			// The handler has an empty body, so bytes from the heading device cause no action
			// here.
			this.headingDevice.Device.OnBytes += this.Device_OnBytes;

			this.deviceStateMonitor = new ConnectionStateMonitor();
			this.headingDeviceStateMonitor = new ConnectionStateMonitor();
			this.rtcmDeviceStateMonitor = new ConnectionStateMonitor();
		}

		/*======================================================================*/

		private void InitDevices()
		{
			// Every name is added even when disabled, using IOSystemParam.None. Later UpdateDevice
			// calls can then change the parameters of an existing entry by name.
			this.device = this.ioSystem.AddDevice(Worker.DeviceName, this.userConfig.IOParam);

			if (this.userConfig.HeadingInputEnabled)
				this.headingDevice = this.ioSystem.AddDevice(Worker.HeadingDeviceName, this.userConfig.IOParamHeading);
			else
				this.headingDevice = this.ioSystem.AddDevice(Worker.HeadingDeviceName, IOSystemParam.None);

			// Only LD7 takes RTCM from its own configured port. Every other receiver type gets an
			// RTCM device of type None.
			Converter.UseLorlerixSubscriptionMessage = this.userConfig.ReceiverType != ReceiverType.LD7;

			if (Converter.UseLorlerixSubscriptionMessage)
				this.rtcmDevice = this.ioSystem.AddDevice(Worker.RTCMDeviceName, IOSystemParam.None);
			else
				this.rtcmDevice = this.ioSystem.AddDevice(Worker.RTCMDeviceName, this.userConfig.IOParamRTCM);

			this.lbandDevice = this.ioSystem.AddDevice(Worker.LBandDeviceName, this.userConfig.IOParamLBand);
		}

		/*======================================================================*/

		private bool UpdateDevices()
		{
			// All four updates run before the results are combined. No device is skipped because
			// an earlier update returned true.
			var t1 = this.ioSystem.UpdateDevice(Worker.DeviceName, this.userConfig.IOParam);

			bool t2;
			if (this.userConfig.HeadingInputEnabled)
				t2 = this.ioSystem.UpdateDevice(Worker.HeadingDeviceName, this.userConfig.IOParamHeading);
			else
				t2 = this.ioSystem.UpdateDevice(Worker.HeadingDeviceName, IOSystemParam.None);

			Converter.UseLorlerixSubscriptionMessage = this.userConfig.ReceiverType != ReceiverType.LD7;

			var t3 = false;
			if (Converter.UseLorlerixSubscriptionMessage)
				t3 = this.ioSystem.UpdateDevice(Worker.RTCMDeviceName, IOSystemParam.None);
			else
				t3 = this.ioSystem.UpdateDevice(Worker.RTCMDeviceName, this.userConfig.IOParamRTCM);

			var t4 = this.ioSystem.UpdateDevice(Worker.LBandDeviceName, this.userConfig.IOParamLBand);

			// Keeps the converter's RTCM link in line with the RTCM device choice just made.
			if (Converter.UseLorlerixSubscriptionMessage)
				this.converter.RTCMDevice = null;
			else
				this.converter.RTCMDevice = this.rtcmDevice.Device;

			// Returns true if any device update reported true.
			if (t1 || t2 || t3)
				return true;
			else
				return t4;
		}

		/*======================================================================*/

		private void converter_StatusChanged(object sender, EventArgs e)
		{
			// The target manager gets a new position only when the GGA arrival state is OK. The
			// satellite tracker is updated on every status change.
			if (this.converter.Status.GGA == ArrivalState.OK)
			{
				this.targetManager.UpdatePosition(this.converter.Status.Latitude, this.converter.Status.Longitude);
			}

			this.svTracker.Update(this.converter.Status.Constellation,
				TimeManager.UTCNow);
		}

		/*======================================================================*/

		private void Device_OnBytes(Bytes bytes)
		{
		}

		/*======================================================================*/

		public void ShutDown()
		{
			this.ioSystem.Changed -= this.OnConnectionChanged;
		}

		/*======================================================================*/

		public IXMETRA.Coord.Geog RefPosition
		{
			get
			{
				return this.targetManager.GetCurrentRefPosition();
			}
		}

		/*======================================================================*/

		public event EventHandler ConnectionStateChanged
		{
			add
			{
				this.ConnectionStateChangedEvent += value;
			}
			remove
			{
				this.ConnectionStateChangedEvent -= value;
			}
		}

		/*======================================================================*/

		public IOSystemConnectionState ConnectionState
		{
			get
			{
				return this.connectState;
			}
		}

		/*======================================================================*/

		public event EventHandler HeadingConnectionStateChanged
		{
			add
			{
				this.HeadingConnectionStateChangedEvent += value;
			}
			remove
			{
				this.HeadingConnectionStateChangedEvent -= value;
			}
		}

		/*======================================================================*/

		public IOSystemConnectionState HeadingConnectionState
		{
			get
			{
				return this.headingConnectState;
			}
		}

		/*======================================================================*/

		public event EventHandler RTCMConnectionStateChanged
		{
			add { this.RTCMConnectionStateChangedEvent += value; }
			remove { this.RTCMConnectionStateChangedEvent -= value; }
		}

		/*======================================================================*/

		public IOSystemConnectionState RTCMConnectionState
		{
			get
			{
				return this.rtcmConnectState;
			}
		}

		/*======================================================================*/

		private void OnConnectionChanged(object sender, EventArgs args)
		{
			// Same pattern for each of the three devices. When a device's state differs from the
			// cached one, the change is adopted and its event fired only if that device's monitor
			// returns false. Otherwise the cached state stays as it is, and a later change can
			// trigger the comparison again.
			if (this.device != null)
			{
				if (this.device.ConnectionState != this.connectState)
				{
					if (!this.deviceStateMonitor.OnConnectionChanged())
					{
						this.connectState = this.device.ConnectionState;
						Utility.FireHandler(this.ConnectionStateChangedEvent, this);
					}
				}
			}

			if (this.headingDevice != null)
			{
				if (this.headingDevice.ConnectionState != this.headingConnectState)
				{
					if (!this.headingDeviceStateMonitor.OnConnectionChanged())
					{
						this.headingConnectState = this.headingDevice.ConnectionState;
						Utility.FireHandler(this.HeadingConnectionStateChangedEvent, this);
					}
				}
			}

			if (this.rtcmDevice != null)
			{
				if (this.rtcmDevice.ConnectionState != this.rtcmConnectState)
				{
					if (!this.rtcmDeviceStateMonitor.OnConnectionChanged())
					{
						this.rtcmConnectState = this.rtcmDevice.ConnectionState;
						Utility.FireHandler(this.RTCMConnectionStateChangedEvent, this);
					}
				}
			}
		}

		/*======================================================================*/

		public ILorlerixConfig LorlerixConfig
		{
			get
			{
				return this.lorlerixConfig;
			}
		}

		/*======================================================================*/

		public IUserConfig UserConfig
		{
			get
			{
				return this.userConfig;
			}
		}

		/*======================================================================*/

		public ILBandBeamsConfig BeamsConfig
		{
			get
			{
				return this.beamsConfig;
			}
		}

		/*======================================================================*/

		public ITargetsConfig TargetsConfig
		{
			get
			{
				return this.targetsConfig;
			}
		}

		/*======================================================================*/

		public void UpdateConfig(IUserConfig config)
		{
			// The identifiers are compared before the copy, because afterwards they would match.
			// String.Compare treats two nulls as equal.
			bool wasIdentifierChanged = false;

			if (String.Compare(this.userConfig.Identifier,
				config.Identifier) != 0)
			{
				wasIdentifierChanged = true;
			}

			// The converter is told after the copy, so it reads the new settings.
			this.userConfig.Copy(config);
			this.converter.UpdateConfig();

			if (wasIdentifierChanged)
			{
				Utility.FireHandler(this.IdentifierChangedEvent, null);
			}
		}

		/*======================================================================*/

		public void UpdateConfig(ITargetsConfig config)
		{
			this.targetsConfig.Copy(config);
			this.targetManager.SetFromConfig(config);
		}

		/*======================================================================*/

		public ILBandBeams LBandBeams
		{
			// An injected set from SetLBandBeams takes priority over the set built from the beams
			// config. Passing null there returns to the built-in set.
			get
			{
				if (this.iLBandBeams != null)
					return this.iLBandBeams;
				else
					return this.lBandBeams;
			}
		}

		/*======================================================================*/

		public void SetLBandBeams(ILBandBeams beams)
		{
			this.iLBandBeams = beams;
		}

		/*======================================================================*/

		public void SetConfig(LorlerixConfig cfg)
		{
			this.lorlerixConfig.Copy(cfg);
		}

		/*======================================================================*/

		public void SetConfig(UserConfig cfg)
		{
			this.UpdateConfig(cfg);
		}

		/*======================================================================*/

		public void OnCycle(object sender, EventArgs args)
		{
			this.Cycle();
		}

		/*======================================================================*/

		public void Cycle()
		{
			var deviceStateChanged = false;

			// Both monitors are always checked, because the second check does not depend on the
			// first.
			if (this.deviceStateMonitor.CheckForChange())
				deviceStateChanged = true;

			if (this.headingDeviceStateMonitor.CheckForChange())
				deviceStateChanged = true;

			if (deviceStateChanged)
			{
				// Re-runs the full comparison for all three devices. The main device is passed as
				// sender, even if only the heading monitor reported a change.
				this.OnConnectionChanged(this.device, EventArgs.Empty);
			}

			this.converter.Cycle();
		}

		/*======================================================================*/

		public void UpdateStatus(ISystemStatus statusUpdate)
		{
			this.converter.SetStatus(statusUpdate);
		}

		/*======================================================================*/

		public ISystemStatus Status
		{
			get
			{
				return this.converter.Status;
			}
		}

		/*======================================================================*/

		public event EventHandler StatusChanged
		{
			add { this.converter.StatusChanged += value; }
			remove { this.converter.StatusChanged -= value; }
		}

		/*======================================================================*/

		public void ReConnectPorts()
		{
			// Only for LD5 receivers, and only the main and L-band devices are reconnected.
			if (this.userConfig.ReceiverType == ReceiverType.LD5)
			{
				this.ioSystem.ReconnectDevice(Worker.DeviceName);
				this.ioSystem.ReconnectDevice(Worker.LBandDeviceName);
			}
		}

		/*======================================================================*/

		public bool SetPort(IOSystemParam param)
		{
			// Uses the same parameter for L-band, so the RTCM and L-band hosts follow
			// param.SocketHost.
			return this.SetPort(param, param);
		}

		/*======================================================================*/

		public bool SetPort(IOSystemParam param, IOSystemParam lBandParam)
		{
			// The monitor is told of the new parameters before the device is updated, so it can
			// account for the connection change that follows.
			this.deviceStateMonitor.SetParam();

			this.userConfig.IOParam = param;
			// Only the host is taken from lBandParam. Both sockets keep their configured ports.
			// For example, with an RTCM port of 5000 and lBandParam host H, RTCM becomes a client
			// socket to H:5000.
			this.userConfig.IOParamRTCM = IOSystemParam.CreateClientSocket(lBandParam.SocketHost,
				this.userConfig.IOParamRTCM.SocketPort);
			this.userConfig.IOParamLBand = IOSystemParam.CreateClientSocket(lBandParam.SocketHost,
				this.userConfig.IOParamLBand.SocketPort);

			// The new parameters stay in the in-memory config even when this returns false. They
			// are just not saved.
			var ret = this.UpdateDevices();
			if (!ret)
				return false;

			this.SaveUserConfig();

			return true;
		}

		/*======================================================================*/

		public bool SetHeadingPort(IOSystemParam param)
		{
			this.headingDeviceStateMonitor.SetParam();

			// Disabling heading input writes None to the device, and the update result is not
			// checked. The config is saved and true is returned either way.
			if (param.Type == IOSystemType.None)
			{
				this.userConfig.HeadingInputEnabled = false;
				this.ioSystem.UpdateDevice(Worker.HeadingDeviceName, IOSystemParam.None);
			}
			else
			{
				this.userConfig.HeadingInputEnabled = true;
				this.userConfig.IOParamHeading = param;
				var t = this.ioSystem.UpdateDevice(Worker.HeadingDeviceName, param);

				if (!t)
					return false;
			}

			this.SaveUserConfig();
			return true;
		}

		/*======================================================================*/

		public void SetDayNightMode(bool isNight)
		{
			this.userConfig.IsNightMode = isNight;
		}

		/*======================================================================*/

		public void SaveUserConfig()
		{
			this.userConfig.Save();
		}

		/*======================================================================*/

		public void SaveTargetsConfig()
		{
			this.targetsConfig.Save();
		}

		/*======================================================================*/

		public IPositionBuffer PositionBuffer
		{
			get
			{
				return this.converter.PositionBuffer;
			}
		}

		/*======================================================================*/

		public ITargetManager TargetManager
		{
			get
			{
				return this.targetManager;
			}
		}

		/*======================================================================*/

		public event EventHandler IdentifierChanged
		{
			add
			{
				this.IdentifierChangedEvent += value;
			}
			remove
			{
				this.IdentifierChangedEvent -= value;
			}
		}

		/*======================================================================*/

		public string Identifier
		{
			get
			{
				return this.userConfig.Identifier;
			}
		}

		/*======================================================================*/

		public ArrivalState HeadingState
		{
			get
			{
				return this.converter.Status.HeadingArrival;
			}
		}

		/*======================================================================*/

		public Heading Heading
		{
			get
			{
				// The configured heading sentence type picks which converter heading is returned.
				// Any other type yields zero.
				if (this.userConfig.HeadingInputType == HeadingType.HDT)
					return this.converter.Status.HeadingHDT;
				else if (this.userConfig.HeadingInputType == HeadingType.THS)
					return this.converter.Status.HeadingTHS;
				else
					return (Heading)0.0;
			}
		}

		/*======================================================================*/

	}
}
