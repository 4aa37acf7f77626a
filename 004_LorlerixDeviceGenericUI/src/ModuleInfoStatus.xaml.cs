/*
 * Shows the slot, display name, serial number and firmware, bootloader and decoder versions of one
 * module, collapsing each text item that is empty. HookEvents moves the five change-event
 * subscriptions from the old module to the new one. The ModuleInfo setter calls it on assignment,
 * Loaded re-hooks the same module, and Unloaded drops the hooks, so changes made while unloaded
 * are picked up by the full refresh on the next load. Each change event raises the value and its
 * visibility together; Slot has no event and is refreshed only by the full refresh on assignment
 * and on load.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

using Lorlerix.API;
using Lorlerix.API.Device;

namespace Lorlerix.Device.Generic.UI
{
    /// <summary>
    /// Interaction logic for ModuleInfoStatus.xaml
    /// </summary>
    public partial class ModuleInfoStatus : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Null until assigned; every text property then returns an empty string, which collapses
        /// the matching row.
        /// </summary>
        IModuleInformation moduleInfo;

        public ModuleInfoStatus()
        {
            InitializeComponent();
            // Loaded is hooked in code, so each reload re-subscribes to the module.
            Loaded += UserControl_Loaded;
        }

        public IModuleInformation ModuleInfo
        {
            get 
            {
                return moduleInfo; 
            }
            set 
            {
                // Unhooks the previous module before hooking the new one, so events from a
                // replaced module no longer refresh this view.
                HookEvents(moduleInfo, value);

                moduleInfo = value;

                this.DataContext = this;
                // An empty property name tells WPF bindings that all properties changed, so every
                // value and visibility is read again.
                RaisePropertyChanged(String.Empty);
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Hooks the module's events again after an unload, and shows what changed meanwhile.
            HookEvents(moduleInfo, moduleInfo);
            RaisePropertyChanged(String.Empty);
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Passing null only unhooks and leaves moduleInfo set, ready for the next Loaded.
            HookEvents(moduleInfo, null);
        }

        /// <summary>
        /// Removal works with new delegate instances because delegates compare equal by target and
        /// method. When Loaded passes the same module as both old and new, each handler is removed
        /// and added once, so an existing subscription is not doubled.
        /// </summary>
        private void HookEvents(IModuleInformation oldInfo, IModuleInformation newInfo)
        {
            if (oldInfo != null)
            {
                oldInfo.BootloaderVersionChanged -= new DataUpdateHandler(moduleInfo_BootloaderVersionChanged);
                oldInfo.DisplayNameChanged -= new DataUpdateHandler(moduleInfo_DisplayNameChanged);
                oldInfo.FirmwareVersionChanged -= new DataUpdateHandler(moduleInfo_FirmwareVersionChanged);
                oldInfo.SerialNumberChanged -= new DataUpdateHandler(moduleInfo_SerialNumberChanged);
                oldInfo.DecoderVersionChanged -= new DataUpdateHandler(moduleInfo_DecoderVersionChanged);
            }

            if (newInfo != null)
            {
                newInfo.BootloaderVersionChanged += new DataUpdateHandler(moduleInfo_BootloaderVersionChanged);
                newInfo.DisplayNameChanged += new DataUpdateHandler(moduleInfo_DisplayNameChanged);
                newInfo.FirmwareVersionChanged += new DataUpdateHandler(moduleInfo_FirmwareVersionChanged);
                newInfo.SerialNumberChanged += new DataUpdateHandler(moduleInfo_SerialNumberChanged);
                newInfo.DecoderVersionChanged += new DataUpdateHandler(moduleInfo_DecoderVersionChanged);
            }
        }

        private void moduleInfo_DisplayNameChanged()
        {
            RaisePropertyChanged("DisplayName");
            RaisePropertyChanged("DisplayNameVisibility");
        }

        private void moduleInfo_BootloaderVersionChanged()
        {
            RaisePropertyChanged("BootloaderVersion");
            RaisePropertyChanged("BootloaderVersionVisibility");
        }

        private void moduleInfo_FirmwareVersionChanged()
        {
            RaisePropertyChanged("FirmwareVersion");
            RaisePropertyChanged("FirmwareVersionVisibility");
        }

        private void moduleInfo_SerialNumberChanged()
        {
            RaisePropertyChanged("SerialNumber");
            RaisePropertyChanged("SerialNumberVisibility");
        }

        private void moduleInfo_DecoderVersionChanged()
        {
            RaisePropertyChanged("DecoderVersion");
            RaisePropertyChanged("DecoderVersionVisibility");
        }


        public String Slot
        {
            get { return moduleInfo == null ? "" : moduleInfo.Slot.ToString(); }
        }

        public String DisplayName
        {
            get { return moduleInfo == null ? "" : moduleInfo.DisplayName; }
        }


        public String SerialNumber
        {
            get { return moduleInfo == null ? "" : moduleInfo.SerialNumber; }
        }

        public String FirmwareVersion
        {
            get { return moduleInfo == null ? "" : moduleInfo.FirmwareVersion; }
        }

        public String BootloaderVersion
        {
            get { return moduleInfo == null ? "" : moduleInfo.BootloaderVersion; }
        }
        public String DecoderVersion
        {
            get { return moduleInfo == null ? "" : moduleInfo.DecoderVersion; }
        }
        

        public Visibility DisplayNameVisibility
        {
            // Each visibility reads its text property, so a missing module or an empty value
            // collapses the row.
            get { return DisplayName.Length > 0 ? Visibility.Visible : Visibility.Collapsed;  }
        }


        public Visibility SerialNumberVisibility
        {
            get { return SerialNumber.Length > 0 ? Visibility.Visible : Visibility.Collapsed; }
        }

        public Visibility FirmwareVersionVisibility
        {
            get { return FirmwareVersion.Length > 0 ? Visibility.Visible : Visibility.Collapsed; }
        }

        public Visibility BootloaderVersionVisibility
        {
            get { return BootloaderVersion.Length > 0 ? Visibility.Visible : Visibility.Collapsed; }
        }

        public Visibility DecoderVersionVisibility
        {
            get { return DecoderVersion.Length > 0 ? Visibility.Visible : Visibility.Collapsed; }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(String propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
