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
    /// Port mapping class Class is serializable containing methods to handle
    /// port filenames.
    /// </summary>
    [Serializable]
    public sealed class DataPortMapping : ISerializable
    {
        /// <summary>
        /// Port mapping lookup table
        /// </summary>
        private static ILookup<string, DataPortMapping> portMappings;

        /// <summary>
        /// Port mapping list
        /// </summary>
        private static List<DataPortMapping> portMappingList;

        /// <summary>
        /// The data name.
        /// </summary>
        private string data;

        /// <summary>
        /// The TCP port.
        /// </summary>
        private int tcpPort;

        /// <summary>
        /// The later version TCP port.
        /// </summary>
        private int tcpPort2;

        /// <summary>
        /// Gets or sets the data.
        /// </summary>
        /// <value>The data.</value>
        public string Data
        {
            get { return data; }
            set { data = value; }
        }

        /// <summary>
        /// Gets or sets the TCP port.
        /// </summary>
        /// <value>The TCP port.</value>
        public int TcpPort
        {
            get { return tcpPort; }
            set { tcpPort = value; }
        }

        /// <summary>
        /// Serves as a later version port for those ports that have been updated in the device.
        /// If an older device is attached then the default/mapped port is used.
        /// </summary>
        public int TcpPort2
        {
            get { return tcpPort2; }
            set { tcpPort2 = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataPortMapping"/> class.
        /// </summary>
        public DataPortMapping()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataPortMapping"/> class.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="ctxt">The CTXT.</param>
        public DataPortMapping(SerializationInfo info, StreamingContext ctxt)
        {
            data = (string)info.GetValue("Data", typeof(string));
            tcpPort = (int)info.GetValue("TCPPort", typeof(int));
            // An archive written before TcpPort2 existed has no "TCPPort2" entry, and GetValue
            // then throws rather than returning zero.
            tcpPort2 = (int)info.GetValue("TCPPort2", typeof(int));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataPortMapping"/> class.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="tcpPort">The TCP port.</param>
        public DataPortMapping(string data, int tcpPort)
        {
            this.data = data;
            this.tcpPort = tcpPort;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataPortMapping"/> class.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="tcpPort">The TCP port.</param>
        /// <param name="tcpPort2">The TCP port2.</param>
        public DataPortMapping(string data, int tcpPort, int tcpPort2)
        {
            this.data = data;
            this.tcpPort = tcpPort;
            this.tcpPort2 = tcpPort2;
        }

        /// <summary>
        /// Gets the path for the port mapping XML file.
        /// </summary>
        /// <value>The file path.</value>
        static string FilePath
        {
            get
            {
                // Get the correct Path
                string atPath = LD6Paths.MMIConfigPath;

                // Check if this is available
                if (atPath == null)
                {
                    // Failed, use application directory
                    atPath = Environment.CurrentDirectory;
                }

                // Join the two around here until further notice
                string atFilePath = Path.Combine(atPath, "LD6DataMappings.XML");

                // Return the print out
                return atFilePath;
            }
        }

        /// <summary>
        /// Gets the data port mappings.
        /// </summary>
        /// <value>The port mappings.</value>
        public static ILookup<string, DataPortMapping> PortMappings
        {
            get
            {
                // Initialisation runs only while the cached lookup is null; FactoryReset clears
                // it, so the next read reloads from disk and re-seeds the defaults.
                if (portMappings == null)
                    RunOnceInitiliasation();

                // The lookup is rebuilt from the list on every read, so changes made to the list
                // after initialisation are still seen.
                portMappings = portMappingList.ToLookup(p => p.Data, p => p);
                return portMappings;
            }
        }

        /// <summary>
        /// Gets the port mapping associatied with the TCP port.
        /// </summary>
        /// <param name="tcpPort">The TCP port.</param>
        /// <returns></returns>
        public static DataPortMapping GetPortMapping(int tcpPort)
        {
            // Only TcpPort is compared, never TcpPort2, and the first match in lookup order wins
            // when two entries share a port.
            foreach (var grouping in DataPortMapping.PortMappings)
                foreach (var mapping in grouping)
                    if (mapping.TcpPort == tcpPort)
                        return mapping;

            // Null means no entry has this TcpPort; callers must handle it.
            return null;
        }

        /// <summary>
        /// Factory reset the port mappings.
        /// </summary>
        public static void FactoryReset()
        {
            try
            {
                // The in-memory list is kept until the next PortMappings read rebuilds it, because
                // clearing the lookup triggers reinitialisation there.
                portMappings = null;
                string filename = FilePath;
                if (File.Exists(FilePath))
                    File.Delete(FilePath);
            }
            catch (Exception e)
            {
                EventReport report = new EventReport("Error resetting mapping file", EventType.Error, LogEventCategories.System, e.Message);
                EventLogger.TheEventLog.Add(report);
            }
        }

        /// <summary>
        /// Runs the once initiliasation for the port mapping class.
        /// </summary>
        private static void RunOnceInitiliasation()
        {
            // Setup the basic system
            portMappingList = new List<DataPortMapping>();
            {
                if (File.Exists(FilePath))
                {
                    XmlSerializer dataSpecificationSerializer = new XmlSerializer(typeof(List<DataPortMapping>));
                    FileStream fs = null;
                    try
                    {
                        // Opened for reading only, after File.Exists; a file deleted in between
                        // throws, and the defaults alone are kept.
                        fs = new FileStream(FilePath, FileMode.Open, FileAccess.Read);
                        // If deserialisation throws, portMappingList stays the empty list made
                        // above, so only the seeded defaults are used and then written back over
                        // the file.
                        portMappingList = (List<DataPortMapping>)dataSpecificationSerializer.Deserialize(fs);
                    }
                    catch (UnauthorizedAccessException unauthorized)
                    {
                        EventLogger.TheEventLog.ReportEvent(LogEventCategories.System, "No read access to folder", unauthorized.ToString(), EventType.Error);
                    }
                    catch (IOException ioException)
                    {
                        EventLogger.TheEventLog.ReportEvent(LogEventCategories.System, "Error accessing data port mapping file", ioException.ToString(), EventType.Error);
                    }
                    catch (Exception exception)
                    {
                        EventLogger.TheEventLog.ReportEvent(LogEventCategories.System, "Caught exception", exception.ToString(), EventType.Error);
                    }
                    finally
                    {
                        if (fs != null)
                            fs.Close();
                    }
                }

                // Make a note of port file changes
                bool needSaving = false;

                // Create MMI file if it does not contain the client messaging port
                List<DataPortMapping> pmGenerate = new List<DataPortMapping>();
                pmGenerate.Add(new DataPortMapping("Head.", 9062, 9061));
                pmGenerate.Add(new DataPortMapping("XRtcm1", 19113, 19013));
                pmGenerate.Add(new DataPortMapping("XRtcm2", 19114, 19014));

                // Adds VerifyQC1 to VerifyQC6 on ports 11009 to 11014, for example rover index 2
                // gives "VerifyQC3" on 11011; these have no TcpPort2, so it stays 0.
                for (int iRoverId = 0; iRoverId < 6/*Rover IDs 1-6*/; ++iRoverId)
                {
                    pmGenerate.Add(new DataPortMapping("VerifyQC" + (iRoverId + 1).ToString(), 11009 + iRoverId));
                }

                PortMappingExistenceTester eq = new PortMappingExistenceTester();
                foreach (DataPortMapping pm in pmGenerate)
                {
                    // Matching is by Data name only, ignoring case, so a stored entry with the
                    // same name keeps its saved ports and the default ports are not applied.
                    if (!portMappingList.Contains(pm, eq))
                    {
                        portMappingList.Add(pm);
                        needSaving = true;
                    }
                }

                // In case anything got changed
                if (needSaving == true)
                {
                    XmlSerializer dataSpecificationSerializer = new XmlSerializer(typeof(List<DataPortMapping>));
                    FileStream fs = null;
                    try
                    {
                        // Create truncates any existing file, so no old trailing bytes remain
                        // after the new XML.
                        fs = new FileStream(FilePath, FileMode.Create);
                        dataSpecificationSerializer.Serialize(fs, portMappingList);
                    }
                    catch (UnauthorizedAccessException unauthorized)
                    {
                        EventLogger.TheEventLog.ReportEvent(LogEventCategories.System, "No write access to folder", unauthorized.ToString(), EventType.Error);
                    }
                    catch (IOException ioException)
                    {
                        EventLogger.TheEventLog.ReportEvent(LogEventCategories.System, "Error accessing data port mapping file", ioException.ToString(), EventType.Error);
                    }
                    catch (Exception exception)
                    {
                        EventLogger.TheEventLog.ReportEvent(LogEventCategories.System, "Caught exception", exception.ToString(), EventType.Error);
                    }
                    finally
                    {
                        if (fs != null)
                            fs.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Exposes the <see cref="T:System.Runtime.Serialization.SerializationInfo"/> class with the data needed to serialize the target object.
        /// </summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"/> object to populate with data.</param>
        /// <param name="context">The destination (see <see cref="T:System.Runtime.Serialization.StreamingContext"/>) for this serialization.</param>
        /// <exception cref="T:System.Security.SecurityException">
        /// The caller does not have the required permission.
        /// </exception>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Data", Data);
            info.AddValue("TCPPort", TcpPort);
            info.AddValue("TCPPort2", TcpPort2);
        }

        /// <summary>
        /// Port mapping exists tester.
        /// </summary>
        private class PortMappingExistenceTester : IEqualityComparer<DataPortMapping>
        {
            /// <summary>
            /// Equalses the specified x.
            /// </summary>
            /// <param name="x">The x.</param>
            /// <param name="y">The y.</param>
            /// <returns></returns>
            public bool Equals(DataPortMapping x, DataPortMapping y)
            {
                // Case is ignored here
                return string.Compare(x.Data, y.Data, true) == 0;
            }

            /// <summary>
            /// Gets the hash code.
            /// </summary>
            /// <param name="obj">The obj.</param>
            /// <returns></returns>
            public int GetHashCode(DataPortMapping obj)
            {
                // Contains calls Equals on each element rather than hashing; a hashed lookup would
                // miss case-insensitive matches because this hash is per instance.
                return obj.GetHashCode();
            }
        }
    }
}
