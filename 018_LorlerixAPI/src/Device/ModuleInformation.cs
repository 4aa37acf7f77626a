/*
 * Holds the descriptive data of one device module, a slot number and five text fields, and
 * notifies listeners each time one of the text fields really changes. Each text property sends its
 * setter through a protected virtual On... method, which compares the new value with the stored
 * one, stores it, and then calls that field's own parameterless handler list. The events use
 * explicit add and remove accessors over private delegate fields. Slot has no notification.
 */
using System;
namespace Lorlerix.API.Device
{
    public class ModuleInformation :
        IModuleInformation
    {
        /// <summary>
        /// All five strings start empty, so the getters return empty strings rather than null
        /// before the first set. Setting a field to an empty string then raises no event.
        /// </summary>
        public ModuleInformation()
        {
            displayName = String.Empty;
            serialNumber = String.Empty;
            firmwareVersion= String.Empty;
            bootloaderVersion = String.Empty;
            decoderVersion = String.Empty;
        }
        /// <summary>
        /// A plain auto-property: changing Slot raises no event.
        /// </summary>
        public int Slot { get; set; }

        private string displayName;
        /// <summary>
        /// Backing delegate for DisplayNameChanged. Only OnDisplayName invokes it.
        /// </summary>
        private DataUpdateHandler displayNameChanged;
        public string DisplayName
        {
            get { return displayName; }
            set { this.OnDisplayName(value); }
        }
        public event DataUpdateHandler DisplayNameChanged
        {
            add { displayNameChanged += value; }
            remove { displayNameChanged -= value; }
        }
        /// <summary>
        /// This is the setter's only path. An override that does not call the base method leaves
        /// the field unstored and raises no event.
        /// </summary>
        protected virtual void OnDisplayName(string value)
        {
            // String.Compare does a culture-sensitive comparison. An equal value returns before
            // storing or notifying. A null value sorts below any non-null string, so setting null
            // on an empty field stores null and fires the event.
            if (String.Compare(value, displayName) == 0)
            {
                return;
            }
            displayName = value;
            // The delegate is read once into a local, so the null check and the call use the same
            // handler list.
            DataUpdateHandler e = displayNameChanged;
            // Handlers get no arguments and must read the new value back from the property.
            if (e != null) e();
        }

        private string serialNumber;
        private DataUpdateHandler serialNumberChanged;
        public string SerialNumber
        {
            get { return serialNumber; }
            set { this.OnSerialNumber(value); }
        }
        public event DataUpdateHandler SerialNumberChanged
        {
            add { serialNumberChanged += value; }
            remove { serialNumberChanged -= value; }
        }
        /// <summary>
        /// Same compare, store and notify sequence as OnDisplayName, applied to the serial number.
        /// </summary>
        protected virtual void OnSerialNumber(string value)
        {
            if (String.Compare(value, serialNumber) == 0)
            {
                return;
            }
            serialNumber = value;
            DataUpdateHandler e = serialNumberChanged;
            if (e != null) e();

        }

        private string firmwareVersion;
        private DataUpdateHandler firmwareVersionChanged;
        public string FirmwareVersion
        {
            get { return firmwareVersion; }
            set { OnFirmwareVersion(value); }
        }
        public event DataUpdateHandler FirmwareVersionChanged
        {
            add { firmwareVersionChanged += value; }
            remove { firmwareVersionChanged -= value; }
        }
        /// <summary>
        /// Same sequence for the firmware version. Its setter calls the method without the this.
        /// prefix, with the same effect.
        /// </summary>
        protected virtual void OnFirmwareVersion(string value)
        {
            if (String.Compare(value, firmwareVersion) == 0)
            {
                return;
            }
            firmwareVersion = value;
            DataUpdateHandler e = firmwareVersionChanged;
            if (e != null) e();

        }

        private string bootloaderVersion;
        private DataUpdateHandler bootloaderVersionChanged;
        public string BootloaderVersion
        {
            get { return bootloaderVersion; }
            set { this.OnBootloaderVersion(value); }
        }
        public event DataUpdateHandler BootloaderVersionChanged
        {
            add { bootloaderVersionChanged += value; }
            remove { bootloaderVersionChanged -= value; }
        }
        /// <summary>
        /// Same sequence for the bootloader version.
        /// </summary>
        protected virtual void OnBootloaderVersion(string value)
        {
            if (String.Compare(value, bootloaderVersion) == 0)
            {
                return;
            }
            bootloaderVersion = value;
            DataUpdateHandler e = bootloaderVersionChanged;
            if (e != null) e();
        }

        private string decoderVersion;
        private DataUpdateHandler decoderVersionChanged;
        public string DecoderVersion
        {
            get { return decoderVersion; }
            set { this.OnDecoderVersion(value); }
        }
        public event DataUpdateHandler DecoderVersionChanged
        {
            add { decoderVersionChanged += value; }
            remove { decoderVersionChanged -= value; }
        }
        /// <summary>
        /// Unlike the other four fields, this one uses the string inequality operator, an ordinal
        /// comparison. Two strings that differ ordinally but compare equal under the culture rules
        /// therefore still count as a change here.
        /// </summary>
        protected virtual void OnDecoderVersion(string value)
        {
            if (value != decoderVersion)
            {
                decoderVersion = value;
                DataUpdateHandler e = decoderVersionChanged;
                if (e != null) e();
            }
        }
    }
}
