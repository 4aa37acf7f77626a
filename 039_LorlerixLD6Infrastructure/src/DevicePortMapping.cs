using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using Lorlerix.API.Logging;

namespace Lorlerix.LD6.Infrastructure
{
	/// <summary>
	/// Descibes port mappings between Device LD6 TCP Ports
	/// </summary>
	[Serializable()]
	public sealed class DevicePortMapping : ISerializable
	{
		#region Fields
		static ILookup<DeviceType, DevicePortMapping> portMappings;                  // Port mappings to use over station
		static List<DevicePortMapping> portMappingList;                                 // Port mappings retrieved from file
		DeviceType deviceType;
		DevicePort devicePort;
		string serviceName;
		int tcpPort;
		#endregion

		#region Properties
		public DeviceType DeviceType
		{
			get { return deviceType; }
			set { deviceType = value; }
		}

		public DevicePort DevicePort
		{
			get { return devicePort; }
			set { devicePort = value; }
		}

		public string ServiceName
		{
			get { return serviceName; }
			set { serviceName = value; }
		}

		public int TcpPort
		{
			get { return tcpPort; }
			set { tcpPort = value; }
		}
		#endregion

		#region Construction (DevicePortMapping not Constructed locally only by Serializer)
		/// <summary>
		/// XmlSerializer needs this public parameterless constructor to rebuild the list from the
		/// file.
		/// </summary>
		public DevicePortMapping()
		{
		}

		/// <summary>
		/// Only the type, port and TCP port are read here. ServiceName is not part of this binary
		/// form, but XmlSerializer still writes it as a public property.
		/// </summary>
		public DevicePortMapping(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext ctxt)
		{
			deviceType = (DeviceType)info.GetInt32("DeviceType");
			devicePort = (DevicePort)info.GetInt32("DevicePort");
			tcpPort = info.GetInt32("TCPPort");
		}

		public DevicePortMapping(DeviceType deviceType, DevicePort devicePort, int tcpPort) : this(deviceType, devicePort, tcpPort, "") { }
		public DevicePortMapping(DeviceType deviceType, DevicePort devicePort, int tcpPort, string serviceName)
		{
			this.deviceType = deviceType;
			this.devicePort = devicePort;
			this.tcpPort = tcpPort;
			this.serviceName = serviceName;
		}
		#endregion

		#region Public Properties

		/// <summary>
		/// Falls back to the working directory when the device manager has no configuration path.
		/// </summary>
		private static string FilePath => Path.Combine(LD6Paths.MMIConfigPath ?? Environment.CurrentDirectory, "LD6DeviceMappings.XML");

		/// <summary>
		/// Return set of port mappings
		/// </summary>
		public static ILookup<DeviceType, DevicePortMapping> PortMappings
		{
			get
			{
				// A null lookup means either the first access or a FactoryReset. Either way the
				// list is reloaded from the file if one exists, and the defaults are merged in.
				if (portMappings == null)
					RunOnceInitiliasation();

				// The lookup is rebuilt from the list on every read, so entries added to
				// portMappingList after the first load show up in the next result.
				portMappings = portMappingList.ToLookup(p => p.DeviceType, p => p);
				return portMappings;
			}
		}
		#endregion

		#region Public Functions
		/// <summary>
		/// Return corresponding Port Mapping for given TCP Port
		/// </summary>
		/// <param name="tcpPort">TCP Port</param>
		/// <returns>Matching port mapping, or null if none</returns>
		public static DevicePortMapping GetPortMapping(int tcpPort)
		{
			// Returns the first mapping found with this TCP port. A duplicate port number in the
			// file hides the later entries.
			foreach (var devicePorts in PortMappings)
			{
				foreach (DevicePortMapping mapping in devicePorts)
				{
					if (mapping.TcpPort == tcpPort)
						return mapping;
				}
			}
			return null;
		}

		/// <summary>
		/// Remove previously saved Port Mapping file, thus reverting to default ports
		/// </summary>
		public static void FactoryReset()
		{
			try
			{
				// Clearing the lookup makes the next PortMappings read run initialisation again.
				// With the file gone, that rebuilds the list from defaults only and writes a new
				// file.
				portMappings = null;
				var PMFilePath = FilePath;
				if (File.Exists(PMFilePath))
					File.Delete(PMFilePath);		   
			}
			catch (Exception ex)
			{
				// Failures are logged rather than thrown, so a reset that cannot delete the file
				// still clears the in-memory lookup.
				EventReport rep = new EventReport("Error resetting mapping file", EventType.Error, "System", ex.Message);
				EventLogger.TheEventLog.Add(rep);
			}
	
		}
		#endregion 

		#region Member Function - Load and Save port mappings
		/// <summary>
		/// Initialisation expected to run once only
		/// </summary>
		static void RunOnceInitiliasation()
		{
			portMappingList = new List<DevicePortMapping>();
			if (File.Exists(FilePath))
			{
				loadPortMappings();
			}

			ensureDefaultMappings();
		}

		/// <summary>
		/// Loads mappings from the user-specific location
		/// </summary>
		static void loadPortMappings()
		{
			XmlSerializer ser = new XmlSerializer(typeof(List<DevicePortMapping>));
			FileStream fs = null;
			try
			{
				fs = new FileStream(FilePath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
				// If reading fails, the list stays empty from RunOnceInitiliasation, and
				// ensureDefaultMappings then fills it with every default.
				portMappingList = (List<DevicePortMapping>)ser.Deserialize(fs);
			}
			catch (System.UnauthorizedAccessException unAccessExc)
			{
				EventLogger.TheEventLog.ReportEvent("System", "No read access to folder", unAccessExc.ToString(), EventType.Error);
			}
			catch (System.IO.IOException ioeExc)
			{
				EventLogger.TheEventLog.ReportEvent("System", "Error accessing data port mapping file", ioeExc.ToString(), EventType.Error);
			}
			catch (Exception exc)
			{
				EventLogger.TheEventLog.ReportEvent("System", "Caught exception", exc.ToString(), EventType.Error);
			}
			finally
			{
				if (fs != null)
					fs.Close();
			}
		}

		/// <summary>
		/// LD6 Default Port Mappings
		/// </summary>
		/// <returns>List of Default Port Mappings</returns>
		static List<DevicePortMapping> getDefaultMappings()
		{
			// Each device type and port pair is expected to appear only once. The data logger
			// service carries TCP port 0, so a lookup of port 0 returns it.
			return new List<DevicePortMapping>() {	// Default Port Mappings
				new DevicePortMapping( DeviceType.LBAND, DevicePort.DATA1, 9001),
				new DevicePortMapping( DeviceType.LBAND, DevicePort.DATA2, 9002),
				new DevicePortMapping( DeviceType.LBAND, DevicePort.CONFIG, 9003),
				new DevicePortMapping( DeviceType.LBAND, DevicePort.SERVICE, 7003, "Lorlerix LBR1 Service"),
				new DevicePortMapping( DeviceType.LBAND, DevicePort.LOGGING, 9005),

				new DevicePortMapping( DeviceType.GNSS1, DevicePort.DATA1, 19016),
				new DevicePortMapping( DeviceType.GNSS1, DevicePort.DATA2, 9012),
				new DevicePortMapping( DeviceType.GNSS1, DevicePort.DATA3, 19017),
				new DevicePortMapping( DeviceType.GNSS1, DevicePort.DATA4, 19018),

				new DevicePortMapping( DeviceType.GNSS1, DevicePort.CONFIG, 9013),
				new DevicePortMapping( DeviceType.GNSS1, DevicePort.SERVICE, 7013, "Lorlerix VeltaVel Service"),
				new DevicePortMapping( DeviceType.GNSS1, DevicePort.LOGGING, 9015),

				new DevicePortMapping( DeviceType.GNSS2, DevicePort.DATA1, 9021),
				new DevicePortMapping( DeviceType.GNSS2, DevicePort.DATA2, 9022),
				new DevicePortMapping( DeviceType.GNSS2, DevicePort.CONFIG, 9023),
				new DevicePortMapping( DeviceType.GNSS2, DevicePort.LOGGING, 9025),

				new DevicePortMapping( DeviceType.IALA, DevicePort.DATA1, 9031),
				new DevicePortMapping( DeviceType.IALA, DevicePort.CONFIG, 9033),
				new DevicePortMapping( DeviceType.IALA, DevicePort.SERVICE, 7033, "Lorlerix SBX4 Service"),
				new DevicePortMapping( DeviceType.IALA, DevicePort.LOGGING, 9035),

				new DevicePortMapping( DeviceType.HF, DevicePort.DATA1, 9041),
				new DevicePortMapping( DeviceType.HF, DevicePort.CONFIG, 9043),
				new DevicePortMapping( DeviceType.HF, DevicePort.SERVICE, 7043, "Lorlerix HFMF Service"),
				new DevicePortMapping( DeviceType.HF, DevicePort.LOGGING, 9045),

				new DevicePortMapping( DeviceType.UHF, DevicePort.DATA1, 9051), 
				new DevicePortMapping( DeviceType.UHF, DevicePort.DATA2, 9052),
				new DevicePortMapping( DeviceType.UHF, DevicePort.CONFIG, 9053),
				new DevicePortMapping( DeviceType.UHF, DevicePort.SERVICE, 7053, "Lorlerix ADL Service"),
				new DevicePortMapping( DeviceType.UHF, DevicePort.LOGGING, 9055),

				new DevicePortMapping( DeviceType.LD6, DevicePort.SERVICE, 9403, "LD6 Routing Service"),
				new DevicePortMapping( DeviceType.EVENTLOGGER, DevicePort.SERVICE, 9101, "Lorlerix Event Logger Service"),
				new DevicePortMapping( DeviceType.DATALOGGER, DevicePort.SERVICE, 0, "Lorlerix Data Logger Service"),
				new DevicePortMapping( DeviceType.Algorithms, DevicePort.SERVICE, 0, "rtmfvc"),
				new DevicePortMapping( DeviceType.VDPAux, DevicePort.SERVICE, 0, "Lorlerix VDPAux Service"),
		};
		}

		/// <summary>
		/// Adds any missing default mappings and saves them to the user-specific location
		/// </summary>
		static void ensureDefaultMappings()
		{		
			bool missingMappings = false;
			List<DevicePortMapping> defaultMappings = getDefaultMappings();
			PortMappingExistenceTester testForMissingMappings = new PortMappingExistenceTester();
			foreach (DevicePortMapping mapping in defaultMappings)
			{
				// A default counts as present when an entry with the same device type and port
				// already exists, whatever its TCP port. A user's changed port number is therefore
				// kept, and only absent pairs are added.
				if (!portMappingList.Contains(mapping, testForMissingMappings))
				{
					portMappingList.Add(mapping);
					missingMappings = true;
				}
			}			
			// The file is written only when at least one default was added. An unchanged file is
			// left as it is.
			if (missingMappings)
				savePortMappings();
		}

		/// <summary>
		/// Saves the port mappings to the user-specific location
		/// </summary>
		static void savePortMappings()
		{
			XmlSerializer ser = new XmlSerializer(typeof(List<DevicePortMapping>));
			FileStream fs = null;
			try
			{
				fs = new FileStream(FilePath, System.IO.FileMode.Create);//Creates the file, or truncates it if present
				ser.Serialize(fs, portMappingList);
			}
			catch (System.UnauthorizedAccessException unAccessExc)
			{
				EventLogger.TheEventLog.ReportEvent("System", "No write access to folder", unAccessExc.ToString(), EventType.Error);
			}
			catch (System.IO.IOException ioeExc)
			{
				EventLogger.TheEventLog.ReportEvent("System", "Error accessing device port mapping file", ioeExc.ToString(), EventType.Error);
			}
			catch (Exception exc)
			{
				EventLogger.TheEventLog.ReportEvent("System", "Caught exception", exc.ToString(), EventType.Error);
			}
			finally
			{
				if (fs != null)
					fs.Close();
			}
		}
		#endregion

		#region ISerializable implementation - serializes the default constructor
		/// <summary>
		/// The enums are stored as int under the same keys the deserialising constructor reads.
		/// Renaming a key on one side breaks the other.
		/// </summary>
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("DeviceType", (int)this.DeviceType);
			info.AddValue("DevicePort", (int)this.DevicePort);
			info.AddValue("TCPPort", this.TcpPort);
		}
		#endregion

		/// <summary>
		/// Class used to detect the existence in the current persisted port mappings of each of the default mappings
		/// </summary>
		private class PortMappingExistenceTester : IEqualityComparer<DevicePortMapping>
		{
			public bool Equals(DevicePortMapping x, DevicePortMapping y)
			{
				// Only the device type and port are compared, so two mappings with different TCP
				// ports or service names count as equal here.
				return (x.deviceType == y.deviceType) && (x.devicePort == y.devicePort);
			}

			/// <summary>
			/// Contains with this comparer walks the list calling Equals, so the hash value does
			/// not decide matches in ensureDefaultMappings.
			/// </summary>
			public int GetHashCode(DevicePortMapping obj)
			{
				return obj.GetHashCode();
			}
		}
	}

}
