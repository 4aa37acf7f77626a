/*
 * A typed DataSet with eight tables. Each table is a subclass of TypedTable that declares its key
 * columns, then its other columns, and supplies its own row class. DataTable calls
 * NewRowFromBuilder whenever it creates a row, so NewRow returns the table's row type and the
 * casts in the NewXRow and FindByX methods hold. CreateInstance makes a clone of a table keep its
 * typed class. Each row class reads and writes its columns by name through the DataRow indexer, so
 * the column names in a table and its row class must match.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

namespace Lorlerix.LD6.Infrastructure
{
    /// <summary>
    /// Typed data set holding the LD6 configuration: serial lines, serial settings, serial
    /// mapping, TCP bridges, module state, thermal set points and the module list.
    /// </summary>
    public class DataSetConfiguration : DataSet
    {
        public DataSetConfiguration()
        {
            // WriteXml and ReadXml use DataSetName and the table names as element names, so
            // renaming any of them changes the saved layout.
            DataSetName = "DataSetConfiguration";
            // Each property is set inside the Add call, so it refers to the same table object that
            // Tables holds.
            Tables.Add(SerialLine = new SerialLineDataTable());
            Tables.Add(SerialExt = new SerialExtDataTable());
            Tables.Add(SerialInt = new SerialIntDataTable());
            Tables.Add(SerialMapping = new SerialMappingDataTable());
            Tables.Add(TCPBridge = new TCPBridgeDataTable());
            Tables.Add(ModuleState = new ModuleStateDataTable());
            Tables.Add(ThermalControl = new ThermalControlDataTable());
            Tables.Add(ModuleControl = new ModuleControlDataTable());
        }

        public SerialLineDataTable SerialLine { get; private set; }
        public SerialExtDataTable SerialExt { get; private set; }
        public SerialIntDataTable SerialInt { get; private set; }
        public SerialMappingDataTable SerialMapping { get; private set; }
        public TCPBridgeDataTable TCPBridge { get; private set; }
        public ModuleStateDataTable ModuleState { get; private set; }
        public ThermalControlDataTable ThermalControl { get; private set; }
        public ModuleControlDataTable ModuleControl { get; private set; }

        /// <summary>
        /// A table whose rows are of one row class.
        /// </summary>
        public abstract class TypedTable<TRow> : DataTable, IEnumerable<TRow> where TRow : DataRow
        {
            protected TypedTable(string name, params DataColumn[] key)
                : base(name)
            {
                // Key columns are added first, so in every table the key columns come before the
                // others. A column already attached to a table is not added again.
                foreach (DataColumn column in key)
                {
                    if (column.Table == null)
                    {
                        Columns.Add(column);
                    }
                }
                // Setting PrimaryKey makes the key columns unique and non-null. Adding a second
                // row with the same key throws ConstraintException, and adding a row with a null
                // key throws as well.
                PrimaryKey = key;
            }

            protected DataColumn Column(string name, Type type)
            {
                // Creates a column of the given type and appends it after the key columns.
                return Columns.Add(name, type);
            }

            /// <summary>
            /// Rows.Count includes rows marked deleted until AcceptChanges, and the enumerator
            /// below still yields those rows.
            /// </summary>
            public int Count
            {
                get { return Rows.Count; }
            }

            public TRow this[int index]
            {
                // The index is a position in Rows, in the order rows were added, not a key value.
                get { return (TRow)Rows[index]; }
            }

            /// <summary>
            /// DataTable uses this type when it creates arrays of rows, so those arrays are typed
            /// as TRow.
            /// </summary>
            protected override Type GetRowType()
            {
                return typeof(TRow);
            }

            protected TRow Find(params object[] key)
            {
                // Rows.Find looks a row up by primary key and returns null when none matches; the
                // cast passes null through, so every FindByX returns null for a missing key. Give
                // the values in key column order.
                return (TRow)Rows.Find(key);
            }

            public IEnumerator<TRow> GetEnumerator()
            {
                // Each row is cast as it is yielded, so a foreach over the table gets typed rows
                // directly.
                foreach (DataRow row in Rows)
                {
                    yield return (TRow)row;
                }
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }

        public class SerialLineDataTable : TypedTable<SerialLineRow>
        {
            /// <summary>
            /// PortNum is the key. With the data set's default case-insensitive comparison,
            /// FindByPortNum("com1") finds a row keyed "COM1", and the two could not both be added.
            /// </summary>
            public SerialLineDataTable() : base("SerialLine", new DataColumn("PortNum", typeof(string)))
            {
                Column("State", typeof(string));
            }
            protected override DataTable CreateInstance() { return new SerialLineDataTable(); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new SerialLineRow(builder); }
            public SerialLineRow NewSerialLineRow() { return (SerialLineRow)NewRow(); }
            /// <summary>
            /// Fill in the new row, key included, before adding it; Rows.Add throws on a null or
            /// duplicate key.
            /// </summary>
            public void AddSerialLineRow(SerialLineRow row) { Rows.Add(row); }
            public SerialLineRow FindByPortNum(string portNum) { return Find(portNum); }
        }

        public class SerialLineRow : DataRow
        {
            /// <summary>
            /// Internal, so code outside this assembly gets rows only through NewSerialLineRow.
            /// </summary>
            internal SerialLineRow(DataRowBuilder builder) : base(builder) { }
            public string PortNum { get { return (string)this["PortNum"]; } set { this["PortNum"] = value; } }
            /// <summary>
            /// The cast throws InvalidCastException when State still holds DBNull, which a new row
            /// has until the column is set.
            /// </summary>
            public string State { get { return (string)this["State"]; } set { this["State"] = value; } }
        }

        public class SerialExtDataTable : TypedTable<SerialExtRow>
        {
            /// <summary>
            /// One row per external port name. Rate, DataBits, StopBits and Parity are stored as
            /// text, so only the code that reads them decides whether they name valid settings.
            /// </summary>
            public SerialExtDataTable() : base("SerialExt", new DataColumn("PortNum", typeof(string)))
            {
                Column("Rate", typeof(string));
                Column("DataBits", typeof(string));
                Column("StopBits", typeof(string));
                Column("Parity", typeof(string));
            }
            protected override DataTable CreateInstance() { return new SerialExtDataTable(); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new SerialExtRow(builder); }
            public SerialExtRow NewSerialExtRow() { return (SerialExtRow)NewRow(); }
            public void AddSerialExtRow(SerialExtRow row) { Rows.Add(row); }
            public SerialExtRow FindByPortNum(string portNum) { return Find(portNum); }
        }

        public class SerialExtRow : DataRow
        {
            internal SerialExtRow(DataRowBuilder builder) : base(builder) { }
            public string PortNum { get { return (string)this["PortNum"]; } set { this["PortNum"] = value; } }
            public string Rate { get { return (string)this["Rate"]; } set { this["Rate"] = value; } }
            public string DataBits { get { return (string)this["DataBits"]; } set { this["DataBits"] = value; } }
            public string StopBits { get { return (string)this["StopBits"]; } set { this["StopBits"] = value; } }
            public string Parity { get { return (string)this["Parity"]; } set { this["Parity"] = value; } }
        }

        public class SerialIntDataTable : TypedTable<SerialIntRow>
        {
            /// <summary>
            /// A composite key of Port then Module: FindByPortModule(2, 1) finds the row with Port
            /// 2 and Module 1, and the same port number may appear once for each module.
            /// </summary>
            public SerialIntDataTable() : base("SerialInt", new DataColumn("Port", typeof(int)), new DataColumn("Module", typeof(int)))
            {
                Column("Rate", typeof(string));
                Column("DataBits", typeof(string));
                Column("StopBits", typeof(string));
                Column("Parity", typeof(string));
            }
            protected override DataTable CreateInstance() { return new SerialIntDataTable(); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new SerialIntRow(builder); }
            public SerialIntRow NewSerialIntRow() { return (SerialIntRow)NewRow(); }
            public void AddSerialIntRow(SerialIntRow row) { Rows.Add(row); }
            public SerialIntRow FindByPortModule(int port, int module) { return Find(port, module); }
        }

        public class SerialIntRow : DataRow
        {
            internal SerialIntRow(DataRowBuilder builder) : base(builder) { }
            /// <summary>
            /// Like the other int properties, this throws InvalidCastException if read while the
            /// column is still DBNull.
            /// </summary>
            public int Port { get { return (int)this["Port"]; } set { this["Port"] = value; } }
            public int Module { get { return (int)this["Module"]; } set { this["Module"] = value; } }
            public string Rate { get { return (string)this["Rate"]; } set { this["Rate"] = value; } }
            public string DataBits { get { return (string)this["DataBits"]; } set { this["DataBits"] = value; } }
            public string StopBits { get { return (string)this["StopBits"]; } set { this["StopBits"] = value; } }
            public string Parity { get { return (string)this["Parity"]; } set { this["Parity"] = value; } }
        }

        public class SerialMappingDataTable : TypedTable<SerialMappingRow>
        {
            public SerialMappingDataTable() : base("SerialMapping", new DataColumn("PortNum", typeof(string)))
            {
                // TCPPort has no unique constraint, so two port names may map to the same TCP
                // port.
                Column("TCPPort", typeof(int));
            }
            protected override DataTable CreateInstance() { return new SerialMappingDataTable(); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new SerialMappingRow(builder); }
            public SerialMappingRow NewSerialMappingRow() { return (SerialMappingRow)NewRow(); }
            public void AddSerialMappingRow(SerialMappingRow row) { Rows.Add(row); }
            public SerialMappingRow FindByPortNum(string portNum) { return Find(portNum); }
        }

        public class SerialMappingRow : DataRow
        {
            internal SerialMappingRow(DataRowBuilder builder) : base(builder) { }
            public string PortNum { get { return (string)this["PortNum"]; } set { this["PortNum"] = value; } }
            public int TCPPort { get { return (int)this["TCPPort"]; } set { this["TCPPort"] = value; } }
        }

        public class TCPBridgeDataTable : TypedTable<TCPBridgeRow>
        {
            /// <summary>
            /// Both columns together form the key, so the table holds each ordered pair only once;
            /// (1, 2) and (2, 1) are different rows.
            /// </summary>
            public TCPBridgeDataTable() : base("TCPBridge", new DataColumn("PortA", typeof(int)), new DataColumn("PortB", typeof(int)))
            {
            }
            protected override DataTable CreateInstance() { return new TCPBridgeDataTable(); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new TCPBridgeRow(builder); }
            public TCPBridgeRow NewTCPBridgeRow() { return (TCPBridgeRow)NewRow(); }
            public void AddTCPBridgeRow(TCPBridgeRow row) { Rows.Add(row); }
            /// <summary>
            /// Rows.Remove takes the row out at once rather than marking it deleted, so the removal
            /// is not kept as a pending change.
            /// </summary>
            public void RemoveTCPBridgeRow(TCPBridgeRow row) { Rows.Remove(row); }
            public TCPBridgeRow FindByPortAPortB(int portA, int portB) { return Find(portA, portB); }
        }

        public class TCPBridgeRow : DataRow
        {
            internal TCPBridgeRow(DataRowBuilder builder) : base(builder) { }
            public int PortA { get { return (int)this["PortA"]; } set { this["PortA"] = value; } }
            public int PortB { get { return (int)this["PortB"]; } set { this["PortB"] = value; } }
        }

        public class ModuleStateDataTable : TypedTable<ModuleStateRow>
        {
            public ModuleStateDataTable() : base("ModuleState", new DataColumn("Module", typeof(int)))
            {
                // Three bool flags that may stay DBNull; check them with the IsXNull methods
                // before reading.
                Column("AntennaBias", typeof(bool));
                Column("Reset", typeof(bool));
                Column("ConfigAccess", typeof(bool));
            }
            protected override DataTable CreateInstance() { return new ModuleStateDataTable(); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new ModuleStateRow(builder); }
            public ModuleStateRow NewModuleStateRow() { return (ModuleStateRow)NewRow(); }
            public void AddModuleStateRow(ModuleStateRow row) { Rows.Add(row); }
            public ModuleStateRow FindByModule(int module) { return Find(module); }
        }

        public class ModuleStateRow : DataRow
        {
            internal ModuleStateRow(DataRowBuilder builder) : base(builder) { }
            public int Module { get { return (int)this["Module"]; } set { this["Module"] = value; } }
            /// <summary>
            /// Read through Flag, which throws StrongTypingException naming the column rather than
            /// InvalidCastException when the value is DBNull.
            /// </summary>
            public bool AntennaBias { get { return Flag("AntennaBias"); } set { this["AntennaBias"] = value; } }
            public bool Reset { get { return Flag("Reset"); } set { this["Reset"] = value; } }
            public bool ConfigAccess { get { return Flag("ConfigAccess"); } set { this["ConfigAccess"] = value; } }
            /// <summary>
            /// Let callers test for DBNull before reading a flag. The setters always store a bool,
            /// so a flag once set cannot return to DBNull through these properties.
            /// </summary>
            public bool IsAntennaBiasNull() { return IsNull("AntennaBias"); }
            public bool IsResetNull() { return IsNull("Reset"); }
            public bool IsConfigAccessNull() { return IsNull("ConfigAccess"); }

            private bool Flag(string column)
            {
                if (IsNull(column))
                {
                    throw new StrongTypingException("The value for column '" + column + "' in table 'ModuleState' is DBNull.", null);
                }
                return (bool)this[column];
            }
        }

        public class ThermalControlDataTable : TypedTable<ThermalControlRow>
        {
            /// <summary>
            /// Keyed by set point, with one Value for each set point; FindBySetPoint returns null
            /// for a set point with no row.
            /// </summary>
            public ThermalControlDataTable() : base("ThermalControl", new DataColumn("SetPoint", typeof(int)))
            {
                Column("Value", typeof(int));
            }
            protected override DataTable CreateInstance() { return new ThermalControlDataTable(); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new ThermalControlRow(builder); }
            public ThermalControlRow NewThermalControlRow() { return (ThermalControlRow)NewRow(); }
            public void AddThermalControlRow(ThermalControlRow row) { Rows.Add(row); }
            public ThermalControlRow FindBySetPoint(int setPoint) { return Find(setPoint); }
        }

        public class ThermalControlRow : DataRow
        {
            internal ThermalControlRow(DataRowBuilder builder) : base(builder) { }
            public int SetPoint { get { return (int)this["SetPoint"]; } set { this["SetPoint"] = value; } }
            public int Value { get { return (int)this["Value"]; } set { this["Value"] = value; } }
        }

        public class ModuleControlDataTable : TypedTable<ModuleControlRow>
        {
            /// <summary>
            /// Keyed by slot number. Module and Model are plain text and may repeat across slots.
            /// </summary>
            public ModuleControlDataTable() : base("ModuleControl", new DataColumn("Slot", typeof(int)))
            {
                Column("Module", typeof(string));
                Column("Model", typeof(string));
            }
            /// <summary>
            /// DataTable calls this when it clones the table, so the clone is again a
            /// ModuleControlDataTable with the same columns.
            /// </summary>
            protected override DataTable CreateInstance() { return new ModuleControlDataTable(); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new ModuleControlRow(builder); }
            public ModuleControlRow NewModuleControlRow() { return (ModuleControlRow)NewRow(); }
            public void AddModuleControlRow(ModuleControlRow row) { Rows.Add(row); }
            public ModuleControlRow FindBySlot(int slot) { return Find(slot); }
        }

        public class ModuleControlRow : DataRow
        {
            internal ModuleControlRow(DataRowBuilder builder) : base(builder) { }
            /// <summary>
            /// Slot and the other properties cast the raw column value, so reading a column that is
            /// still DBNull throws InvalidCastException.
            /// </summary>
            public int Slot { get { return (int)this["Slot"]; } set { this["Slot"] = value; } }
            public string Module { get { return (string)this["Module"]; } set { this["Module"] = value; } }
            public string Model { get { return (string)this["Model"]; } set { this["Model"] = value; } }
        }
    }
}
