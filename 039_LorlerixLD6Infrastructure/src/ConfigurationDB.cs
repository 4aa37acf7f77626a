/*
 * Keeps the device configuration in a typed DataSet that is loaded from an XML file, and writes
 * the whole DataSet back after each change. A shared instance, created on first use, may save to
 * the file. Each snapshot request builds a new instance that rereads the file and never writes it.
 * Each set method finds a row by its key and adds one if none exists, or updates it only when a
 * stored value differs. It calls SaveToFile only when something was added or changed, and the get
 * methods hand out the DataSet's tables directly.
 */
using System;
using System.Data;
using System.IO;
using Lorlerix.API.Logging;

namespace Lorlerix.LD6.Infrastructure
{
    public sealed class ConfigurationDB : IConfigurationDB, IConfigurationSnapshot
    {
        /// <summary>
        /// SaveToFile checks this flag. The constructor sets it only after the file has been read,
        /// so the value passed in decides whether this instance can ever write the file.
        /// </summary>
        bool IsWritable = true;
        /// <summary>
        /// Set once by the first access to TheConfigurationDB and kept for the rest of the process.
        /// Snapshot instances are never stored here.
        /// </summary>
        static ConfigurationDB theConfigDB = null;
        /// <summary>
        /// Every table lives in this one DataSet, and SaveToFile writes all of it. So a change left
        /// in memory in any table reaches the file with the next successful save from any set
        /// method.
        /// </summary>
        DataSetConfiguration theData = null;

        /// <summary>
        /// Builds an empty DataSet and fills it from the file. If the file is absent or cannot be
        /// read, the tables start empty.
        /// </summary>
        private ConfigurationDB(bool writeAccess)
        {
            // Load System Config DB
            theData = new DataSetConfiguration();
            // Reading happens whatever the access mode, so a snapshot holds the file's contents as
            // they were when the snapshot was requested.
            ReadFromFile();
            IsWritable = writeAccess;
        }

        // Singleton with write access
        public static ConfigurationDB TheConfigurationDB
        {
            get
            {
                if (theConfigDB == null)
                {
                    // The first caller creates the writable instance, and every later call returns
                    // that same object with its in-memory state.
                    theConfigDB = new ConfigurationDB(true);
                }
                return theConfigDB;
            }
        }

        // Return a read only snapshot
        public static ConfigurationDB CurrentSnapshot
        {
            get
            {
                // Each get builds a new instance and rereads the file, so two snapshots do not
                // share data. Because IsWritable is false, set calls on a snapshot change only its
                // memory and never the file.
                return new ConfigurationDB(false);
            }
        }

        /// <summary>
        /// Recomputed on every use, so a changed LD6Paths.MMIConfigPath takes effect on the next
        /// read or save. When MMIConfigPath is null, the file is LD6Config.XML in the current
        /// working directory.
        /// </summary>
        private string FilePath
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
                string atFilePath = Path.Combine(atPath, "LD6Config.XML");

                // Return the print out
                return atFilePath;
            }
        }


        private void ReadFromFile()
        {
            // Do not affect the dataset if missing or in error
            if (File.Exists(FilePath))
            {
                try
                {
                    // ReadSchema restores the table schema that SaveToFile writes inline with the
                    // rows.
                    theData.ReadXml(FilePath, XmlReadMode.ReadSchema);
                }
                catch (Exception e)
                {
                    // The failure is only logged. The caller gets no exception and the instance
                    // carries on with whatever the DataSet holds.
                    EventLogger.TheEventLog.Add(new EventReport("Error reading DB file", EventType.Error, LogEventCategories.System, e.Message));
                }
            }
        }

        private void SaveToFile()
        {
            // Snapshot instances stop here, so nothing they change reaches the file.
            if (IsWritable == true)
            {
                try
                {
                    // WriteSchema stores the schema inline so that ReadFromFile can rebuild the
                    // tables with ReadSchema. The full DataSet is written each time, not just the
                    // changed row.
                    theData.WriteXml(FilePath, XmlWriteMode.WriteSchema);
                }
                catch (Exception e)
                {
                    // The change stays in memory; the next save writes the whole dataset again,
                    // so it also carries this change once the file can be written.
                    EventLogger.TheEventLog.Add(new EventReport("Error saving DB file", EventType.Error, LogEventCategories.System, e.Message));
                }
            }
        }

        /// <summary>
        /// Stores the state of one serial port as the enum value's name, keyed by the port's name
        /// from comPort.ToString().
        /// </summary>
        void IConfigurationDB.setSerialLine(COMPorts comPort, COMPortState state)
        {
            // Starts true so that adding a new row also saves. Only an existing row whose state
            // name already matches skips the write.
            bool dataChanged = true;

            // Get port from DB
            DataSetConfiguration.SerialLineRow row = theData.SerialLine.FindByPortNum(comPort.ToString());

            if (row != null)
            {
                // Don't write if the same
                string strState = state.ToString();
                // The comparison is between strings: when the stored State equals
                // state.ToString(), the result is false and neither the row nor the file changes.
                dataChanged = (row.State != strState);

                // Update if new
                if (dataChanged == true)
                {
                    row.State = strState;
                }
            }
            else
            {
                // Create new
                row = theData.SerialLine.NewSerialLineRow();
                row.PortNum = comPort.ToString();
                row.State = state.ToString();

                // Add to DB
                theData.SerialLine.AddSerialLineRow(row);
            }

            if (dataChanged == true)
            {
                SaveToFile();
            }
        }

        public DataSetConfiguration.SerialLineDataTable getSerialLine()
        {
            return theData.SerialLine;
        }

        /// <summary>
        /// Stores baud rate, data bits, stop bits and parity for one port, each as its enum name,
        /// keyed by the port name.
        /// </summary>
        void IConfigurationDB.setSerialExt(COMPorts comPort, BaudRate baud, DataBits dataBits, StopBits stopBits, Parity parity)
        {
            // Get port from DB
            DataSetConfiguration.SerialExtRow row = theData.SerialExt.FindByPortNum(comPort.ToString());

            bool isUpdated = true;
            if (row != null)
            {
                string strBaud = baud.ToString();
                string strDataBits = dataBits.ToString();
                string strStopBits = stopBits.ToString();
                string strParity = parity.ToString();

                // All four settings are compared together. If only the parity name differs, for
                // example, the result is true, all four columns are rewritten and the file is
                // saved once.
                isUpdated = (strBaud != row.Rate || strDataBits != row.DataBits || strStopBits != row.StopBits || strParity != row.Parity);

                if (isUpdated == true)
                {
                    row.Rate = baud.ToString();
                    row.DataBits = dataBits.ToString();
                    row.StopBits = stopBits.ToString();
                    row.Parity = parity.ToString();
                }
            }
            else
            {
                // Create new
                row = theData.SerialExt.NewSerialExtRow();
                row.PortNum = comPort.ToString();
                row.Rate = baud.ToString();
                row.DataBits = dataBits.ToString();
                row.StopBits = stopBits.ToString();
                row.Parity = parity.ToString();

                // Add to DB
                theData.SerialExt.AddSerialExtRow(row);
            }

            if (isUpdated == true)
            {
                SaveToFile();
            }
        }

        public DataSetConfiguration.SerialExtDataTable getSerialExt()
        {
            return theData.SerialExt;
        }

        /// <summary>
        /// Maps a COM port name to a TCP port number. Passing the number already stored leaves both
        /// the row and the file untouched.
        /// </summary>
        public void setSerialMapping(COMPorts comPort, int port)
        {
            // Get port from DB
            DataSetConfiguration.SerialMappingRow row = theData.SerialMapping.FindByPortNum(comPort.ToString());

            bool isUpdated = true;
            if (row != null)
            {
                // Only save on diff
                isUpdated = (port != row.TCPPort);
                if (isUpdated == true)
                {
                    row.TCPPort = port;
                }
            }
            else
            {
                // Create new
                row = theData.SerialMapping.NewSerialMappingRow();
                row.PortNum = comPort.ToString();
                row.TCPPort = port;

                // Add to theDB
                theData.SerialMapping.AddSerialMappingRow(row);
            }

            if (isUpdated == true)
            {
                SaveToFile();
            }
        }

        public DataSetConfiguration.SerialMappingDataTable getSerialMapping()
        {
            return theData.SerialMapping;
        }

        /// <summary>
        /// Rows are keyed by the pair in the order given. Calling twice with the same pair adds one
        /// row and writes the file once, and an existing pair returns without saving.
        /// </summary>
        public void setTCPBridge(int portA, int portB)
        {
            // Find bridge
            DataSetConfiguration.TCPBridgeRow row = theData.TCPBridge.FindByPortAPortB(portA, portB);

            if (row == null)
            {
                // Create new one
                row = theData.TCPBridge.NewTCPBridgeRow();
                row.PortA = portA;
                row.PortB = portB;

                // Add to theData
                theData.TCPBridge.AddTCPBridgeRow(row);

                // Save
                SaveToFile();
            }
        }

        /// <summary>
        /// Removing a pair that is not present does nothing and does not save.
        /// </summary>
        public void delTCPBridge(int portA, int portB)
        {
            // Find bridge
            DataSetConfiguration.TCPBridgeRow row = theData.TCPBridge.FindByPortAPortB(portA, portB);

            if (row != null)
            {
                // Delete
                theData.TCPBridge.RemoveTCPBridgeRow(row);

                // Save
                SaveToFile();
            }
        }

        public DataSetConfiguration.TCPBridgeDataTable getTCPBridge()
        {
            return theData.TCPBridge;
        }

        /// <summary>
        /// Clear empties every table. On the writable instance the file is then rewritten with the
        /// schema and no rows, so later snapshots also start empty.
        /// </summary>
        public void FactoryReset()
        {
            // Wipe everything
            theData.Clear();

            // Update file
            SaveToFile();
        }

        /// <summary>
        /// Only the ModuleControl table is emptied; all other tables keep their rows. The file is
        /// rewritten if this instance is writable.
        /// </summary>
        public void ModuleControlReset()
        {
            theData.ModuleControl.Clear();

            // Update file
            SaveToFile();
        }

        /// <summary>
        /// Rows are keyed by the integer values of devicePort and deviceType together, so the same
        /// port number on two device types gives two separate rows. The change check and the save
        /// follow setSerialExt.
        /// </summary>
        public void setSerialInt(DeviceType deviceType, DevicePort devicePort, BaudRate baud, DataBits dataBits, StopBits stopBits, Parity parity)
        {
            // Try to find the interface
            DataSetConfiguration.SerialIntRow row = theData.SerialInt.FindByPortModule((int)devicePort, (int)deviceType);

            bool isUpdated = true;
            if (row != null)
            {
                string strBaud = baud.ToString();
                string strDataBits = dataBits.ToString();
                string strStopBits = stopBits.ToString();
                string strParity = parity.ToString();

                isUpdated = (strBaud != row.Rate || strDataBits != row.DataBits || strStopBits != row.StopBits || strParity != row.Parity);

                if (isUpdated == true)
                {
                    row.Rate = baud.ToString();
                    row.DataBits = dataBits.ToString();
                    row.StopBits = stopBits.ToString();
                    row.Parity = parity.ToString();
                }
            }
            else
            {
                // Create new
                row = theData.SerialInt.NewSerialIntRow();
                row.Port = (int)devicePort;
                row.Module = (int)deviceType;
                row.Rate = baud.ToString();
                row.DataBits = dataBits.ToString();
                row.StopBits = stopBits.ToString();
                row.Parity = parity.ToString();

                // Add to DB
                theData.SerialInt.AddSerialIntRow(row);
            }

            if (isUpdated == true)
            {
                SaveToFile();
            }
        }

        public DataSetConfiguration.SerialIntDataTable getSerialInt()
        {
            return theData.SerialInt;
        }

        /// <summary>
        /// ModuleState holds one row per device type with several optional columns. This method,
        /// setModuleReset and setConfigAccess each fill only their own column, and a row created
        /// here sets only Module and AntennaBias.
        /// </summary>
        public void setAntennaBias(DeviceType deviceType, bool onOff)
        {
            // Try to find the interface
            DataSetConfiguration.ModuleStateRow row = theData.ModuleState.FindByModule((int)deviceType);

            bool isUpdated = true;
            if (row == null)
            {
                // Create new
                row = theData.ModuleState.NewModuleStateRow();
                row.Module = (int)deviceType;
                row.AntennaBias = onOff;

                // Add to DB
                theData.ModuleState.AddModuleStateRow(row);
            }
            else
            {
                // Null Check on populate
                if (row.IsAntennaBiasNull())
                {
                    // A null column counts as a change: isUpdated stays true, so filling the
                    // column also saves the file.
                    row.AntennaBias = onOff;
                }
                else
                {
                    // Update and Save
                    isUpdated = (onOff != row.AntennaBias);
                    if (isUpdated == true)
                    {
                        row.AntennaBias = onOff;
                    }
                }
            }

            if (isUpdated == true)
            {
                SaveToFile();
            }
        }

        /// <summary>
        /// Follows setAntennaBias for the Reset column: a new row, a null column or a different
        /// value saves, while an equal value does not.
        /// </summary>
        public void setModuleReset(DeviceType deviceType, bool onOff)
        {
            // Try to find the interface
            DataSetConfiguration.ModuleStateRow row = theData.ModuleState.FindByModule((int)deviceType);

            bool isUpdated = true;
            if (row == null)
            {
                // Create new
                row = theData.ModuleState.NewModuleStateRow();
                row.Module = (int)deviceType;
                row.Reset = onOff;

                // Add to DB
                theData.ModuleState.AddModuleStateRow(row);
            }
            else
            {
                // Null Check on populate
                if (row.IsResetNull())
                {
                    row.Reset = onOff;
                }
                else
                {
                    // Update and Save
                    isUpdated = (row.Reset != onOff);
                    if (isUpdated == true)
                    {
                        row.Reset = onOff;
                    }
                }
            }

            if (isUpdated == true)
            {
                SaveToFile();
            }
        }

        /// <summary>
        /// Follows setAntennaBias for the ConfigAccess column, sharing the same ModuleState row for
        /// the device type.
        /// </summary>
        public void setConfigAccess(DeviceType deviceType, bool onOff)
        {
            // Try to find the interface
            DataSetConfiguration.ModuleStateRow row = theData.ModuleState.FindByModule((int)deviceType);

            bool isUpdated = true;
            if (row == null)
            {
                // Create new
                row = theData.ModuleState.NewModuleStateRow();
                row.Module = (int)deviceType;
                row.ConfigAccess = onOff;

                // Add to DB
                theData.ModuleState.AddModuleStateRow(row);
            }
            else
            {
                // Null Check on populate
                if (row.IsConfigAccessNull())
                {
                    row.ConfigAccess = onOff;
                }
                else
                {
                    // Update and Save
                    isUpdated = (row.ConfigAccess != onOff);
                    if (isUpdated == true)
                    {
                        row.ConfigAccess = onOff;
                    }
                }
            }

            if (isUpdated == true)
            {
                SaveToFile();
            }
        }

        public DataSetConfiguration.ModuleStateDataTable getModuleState()
        {
            return theData.ModuleState;
        }

        /// <summary>
        /// Each position goes through the two-argument overload, which saves on its own. One call
        /// can therefore write the file up to six times, and positions that already hold the same
        /// value are skipped.
        /// </summary>
        public void setThermalControl(int setPoint1, int setPoint2, int setPoint3, int setPoint4, int setPoint5, int setPoint6)
        {
            setThermalControl(1, setPoint1);
            setThermalControl(2, setPoint2);
            setThermalControl(3, setPoint3);
            setThermalControl(4, setPoint4);
            setThermalControl(5, setPoint5);
            setThermalControl(6, setPoint6);
        }

        public void setThermalControl(int setPointPosition, int setPointValue)
        {
            DataSetConfiguration.ThermalControlRow row;

            bool isUpdated = true;
            // The post-decrement yields the value before decrementing, so the key is the position
            // as passed. For example, setThermalControl(3, 40) looks up and stores SetPoint 3.
            int internalSetPointPosition = setPointPosition--;

            row = theData.ThermalControl.FindBySetPoint(internalSetPointPosition);

            if (row == null)
            {
                // Create new
                row = theData.ThermalControl.NewThermalControlRow();
                row.SetPoint = internalSetPointPosition;
                row.Value = setPointValue;

                // Add to DB
                theData.ThermalControl.AddThermalControlRow(row);
            }
            else
            {
                // Update and Save

                isUpdated = (row.Value != setPointValue);
                if (isUpdated == true)
                {
                    row.Value = setPointValue;
                }
            }
        

            if (isUpdated == true)
            {
                SaveToFile();
            }
        }

        public DataSetConfiguration.ThermalControlDataTable getThermalControl()
        {
            return theData.ThermalControl;
        }

        public DataSetConfiguration.ModuleControlDataTable getModuleControl()
        {
            return theData.ModuleControl;
        }

        /// <summary>
        /// Keeps one row per slot, storing module and model as their enum names. The file is
        /// written when the slot is new or when either name differs from the stored one.
        /// </summary>
        public void setModuleControl(int slot, DeviceType module, DeviceModel model)
        {
            // Find slot
            DataSetConfiguration.ModuleControlRow row = theData.ModuleControl.FindBySlot(slot);
            bool isUpdated = true;

            if (row == null)
            {
                // Create new one
                row = theData.ModuleControl.NewModuleControlRow();
                row.Slot = slot;
                row.Module = (module).ToString();
                row.Model = (model).ToString();
                theData.ModuleControl.AddModuleControlRow(row);
            }
            else
            {
                // Only save on diff
                string strModule = module.ToString();
                string strModel = model.ToString();
                // The two names are compared as strings: a changed model with an unchanged module
                // still gives true, so both columns are rewritten and the file is saved.
                isUpdated = (strModule != row.Module || strModel != row.Model);
                if (isUpdated == true)
                {
                    row.Module = (module).ToString();
                    row.Model = (model).ToString();
                }
            }

            if (isUpdated == true)
            {
                SaveToFile();
            }
        }
    }
}
