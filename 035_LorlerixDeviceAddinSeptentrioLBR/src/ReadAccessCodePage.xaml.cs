/*
 * Shows the receiver's access state, its unit serial number, its service code and the names of
 * services derived from its RTCM message types, all read live from the SeptentrioLBR1 singleton.
 * On load, the page becomes its DataContainer's data context and subscribes one handler to four
 * controller change events. That handler raises PropertyChanged for every displayed property, so
 * the bindings read them again. Unload removes the same four subscriptions, so loads and unloads
 * must pair up to avoid duplicate handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.ComponentModel;
using Lorlerix.API.CorrectionDevice;
using Lorlerix.API;

namespace Lorlerix.DeviceAddin.SeptentrioLBR1
{
    public partial class ReadAccessCodePage : INotifyPropertyChanged
    {

        public bool WarningMessageVisible
        {
            get
            {
                // True while the device has no beam selected.
                return lbr1.CurrentBeam == null;
            }
        }
        /// <summary>
        /// Set when the page instance is created; every property reads through this singleton.
        /// </summary>
        SeptentrioLBR1 lbr1 = SeptentrioLBR1.Instance;
        
        public string UnitID
        {
            get
            {
                return lbr1.Controller.SerialNumber;
            }
        }

        public string AccessState
        {
            get
            {
                // Not enabled gives Disabled; enabled with NewFormatCode "8" gives Protected
                // Enabled; enabled with any other code gives Enabled.
                if (lbr1.Controller.AccessEnabled)
                {
                    if (lbr1.Controller.NewFormatCode == "8")
                    {
                        return "Protected Enabled";
                    }
                    return "Enabled";
                }
                return "Disabled";
            }
        }



        public string ServiceCode
        {
            get
            {
                return lbr1.ServiceCode;
            }
        }

        public string ServiceList
        {
            get
            {
                List<String> services = new List<string>();

                //Poll a directory for names that match types
                List<PositionService> enabled = ServiceDirectory.GetServiceList(lbr1.RTCMMessageTypes);
                // Only services with a description are named; two matched services where one has
                // no description give a single name.
                foreach (PositionService ser in enabled)
                {
                    IServiceDesc desc = ServiceDirectory.GetDesc(ser, PositionConstellation.NotApplicable);
                    if (desc != null)
                    {
                        services.Add(desc.Name);
                    }
                }
                // An empty type list, or no described services, gives this fixed text instead of
                // an empty string.
                if (services.Count == 0)
                {
                    return "No Lorlerix services";
                }

                return string.Join(", ", services.ToArray());
            }
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {

            try
            {
                // Any exception here is caught and discarded, so a failure can leave the page
                // without its data context or some of its subscriptions.
                InitializeComponent();
                DataContainer.DataContext = this;

                lbr1.Controller.AccessEnabledChanged += lbr1_AccessInfoChanged;
                lbr1.Controller.NewFormatCodeChanged += lbr1_AccessInfoChanged;
                lbr1.Controller.RTCMMessageTypesChanged += lbr1_AccessInfoChanged;
                lbr1.Controller.ServiceCodeChanged += lbr1_AccessInfoChanged;
            }
            catch (Exception ex)
            {
            }
        }

        void lbr1_AccessInfoChanged()
        {
            // Every change event refreshes all displayed values, whichever controller field
            // changed.
            RaisePropertyChanged("UnitID");
            RaisePropertyChanged("AccessState");
            RaisePropertyChanged("ServiceCode");
            RaisePropertyChanged("ServiceList");
            RaisePropertyChanged("NewFormat");
            RaisePropertyChanged("WarningMessageVisible");
        }

        void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            lbr1.Controller.AccessEnabledChanged -= lbr1_AccessInfoChanged;
            lbr1.Controller.NewFormatCodeChanged -= lbr1_AccessInfoChanged;
            lbr1.Controller.RTCMMessageTypesChanged -= lbr1_AccessInfoChanged;
            lbr1.Controller.ServiceCodeChanged -= lbr1_AccessInfoChanged;

        }


        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string propertyName)
        {
            // The null check covers the case where no binding has subscribed yet.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
