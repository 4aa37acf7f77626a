/*
 * Drives the five-page network setup wizard over one shared NetworkConfigSetup, moving through the
 * LAN, mode, address, subnet mask and gateway pages with relay commands. Next on the last page
 * stores the values per LAN name through App and sets DataReadyToSend. A half-second timer then
 * applies the configuration to the adapter, found by MAC address, under impersonation, and returns
 * to the first page. Cancel on the first page detaches from the pages and the timer and raises
 * RequestClose; on any other page it resets the setup and goes back to page one.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Net;
using System.Windows.Input;
using Lorlerix.API.Logging;
using Lorlerix.Device.Generic.UI;
using Lorlerix.LD6.Infrastructure;
using static Lorlerix.LD6.Infrastructure.Settings;
using Lorlerix.Utils;

namespace Lorlerix.Device.LD6.ViewModel
{
    public class NetworkConfigWizardViewModel : INotifyPropertyChanged
    {
        #region Fields
        RelayCommand _cancelCommand;
        NetworkConfigSetup networkConfigSetup;
        NetworkConfigWizardPageViewModelBase _currentPage;
        RelayCommand _moveNextCommand;
        RelayCommand _movePreviousCommand;
        Collection<NetworkConfigWizardPageViewModelBase> _pages;

        /// <summary>
        /// Prefix for page titles: page n is titled baseIndex.n.
        /// </summary>
        string baseIndex = "";
        #endregion

        #region Constructor

        public NetworkConfigWizardViewModel(string baseIndex)
        {
            // Add available pages
            networkConfigSetup = new NetworkConfigSetup();           
            // The setup and baseIndex must both exist before Pages is first read on the next line,
            // because CreatePages passes them into each page.
            this.baseIndex = baseIndex;
            // Making the LAN page current sets its IsCurrentPage, which makes it load the adapter
            // list.
            CurrentPage = Pages[0];
            CurrentPage.SetSelectedItem();
            DataReadyToSend = false;
            // 5,000,000 ticks of 100 ns is half a second; OnDataSendTick does nothing until
            // DataReadyToSend is set.
            IXMETRA.Timer.UI.FireEvery(new TimeSpan(5000000), this.OnDataSendTick);
        }
        #endregion // Constructor

        #region Cancel Command
        public ICommand CancelCommand
        {
            get
            {
                if (_cancelCommand == null)
                {
                    _cancelCommand = new RelayCommand(
                        () => CancelOrder());
                }
                return _cancelCommand;
            }
        }
        /// <summary>
        /// On the first page, cancel closes the wizard; on any later page it only resets the setup
        /// and returns to page one.
        /// </summary>
        private void CancelOrder()
        {
            if (IsOnFirstPage)
            {
                networkConfigSetup = null;
                OnRequestClose();
            }
            else
            {
                ReturnToFirstPage();
            }
        }

        #endregion // Cancel Command
        
        #region Move Back Command

        public ICommand MovePreviousCommand
        {
            get
            {
                if (_movePreviousCommand == null)
                {
                    _movePreviousCommand = new RelayCommand(
                        () => MoveToPreviousPage(),
                        () => CanMoveToPreviousPage);
                }
                return _movePreviousCommand;
            }
        }

        bool CanMoveToPreviousPage
        {
            get
            {                 
                // CurrentPageIndex is -1 when there is no current page, so this is false then as
                // well as on page 0.
                return CurrentPageIndex > 0;
            }
        }

        void MoveToPreviousPage()
        {
            // Going back clears a pending send, so the timer will not apply the configuration.
            DataReadyToSend = false;
            if (CanMoveToPreviousPage)
                CurrentPage = Pages[CurrentPageIndex - 1];
        }

        #endregion // Move Back Command

        #region Move Next Command

        public ICommand MoveNextCommand
        {
            get
            {
                if (_moveNextCommand == null)
                {
                    _moveNextCommand = new RelayCommand(
                        () => MoveToNextPage(),
                        () => CanMoveToNextPage);
                }
                return _moveNextCommand;
            }
        }

        bool CanMoveToNextPage
        {
            get
            {
                // Delegates to the current page, e.g. on the gateway page Next is allowed only
                // when the typed gateway parses as an IP address.
                return Pages[CurrentPageIndex].SettingsAreValid();
            }
        }

        void MoveToNextPage()
        {
            try
            {
                if (!IsOnLastPage)
                {
                    ////Update the setup with latest settings from the current Page
                    if (!Pages[CurrentPageIndex].SettingsAreValid())
                        return;

                    // Order matters: the page being left writes its values before the next page's
                    // SetSelectedItem reads them, e.g. the mode page preselects the Mode the LAN
                    // page just wrote.
                    Pages[CurrentPageIndex].GetNetworkSettings();
                    Pages[CurrentPageIndex + 1].SetSelectedItem();
                    CurrentPage = Pages[CurrentPageIndex + 1];
                    DataReadyToSend = false;
                }
                else
                {
                    // On the last page the wizard does not move; the values are stored under the
                    // selected LAN's name, where the LAN page reads them back with GetLanValue on
                    // a later run.
                    App.SetLanValue(NetworkSetup.LanName, "_Mode", NetworkSetup.Mode);
                    App.SetLanValue(NetworkSetup.LanName, "_IPAddress", NetworkSetup.IPAddress);
                    App.SetLanValue(NetworkSetup.LanName, "_SubnetMask", NetworkSetup.SubnetMask);
                    App.SetLanValue(NetworkSetup.LanName, "_GatewayAddress", NetworkSetup.GatewayAddress);
                    // Arms the timer-driven send and, through NextEnabled and PrevEnabled,
                    // disables both navigation buttons.
                    DataReadyToSend = true;                    
                }
            }
            catch(Exception Ex)
            {
                // Exceptions from page or storage calls are logged, not rethrown.
                AddInUI.LogEvent("Caught exception", Ex.ToString(), EventType.Error);
            }
        }

        private bool IsEqual(System.Collections.Generic.List<string> list1, System.Collections.Generic.List<string> list2)
        {
            if (list2.Count > list1.Count)
                return false;
            foreach (string v in list1)
            {
                if (!list2.Contains(v))
                    return false;
            }
            return true;
        }

        #endregion // Move Next Command

        #region Data Transmit Tick

        /// <summary>
        /// Runs on every timer tick but acts only while DataReadyToSend is true.
        /// </summary>
        protected void OnDataSendTick()
        {
            if (DataReadyToSend)
            {
                try
                {
                    // The adapter changes run inside an Impersonator scope built from the admin
                    // account values in App and are disposed at the end of the using block.
                    using (new Impersonator(App.AdminUser, Environment.UserDomainName, App.AdminPasswordClear))
                    {
                        if (NetworkSetup.Mode == "DHCP")
                        {
                            // DHCP mode enables DHCP on the adapter with this MAC and logs a
                            // nonzero error code as a warning. It still applies the address, mask
                            // and gateway as that LAN's alternate configuration.
                            uint error = NetworkConfigurator.SetDHCP(NetworkSetup.MACAddress);
                            if (error != 0)
                            {
                                EventReport evt = new EventReport(string.Format("Failed to set DHCP: Error code({0})", error), EventType.Warning, "MMI", NetworkSetup.MACAddress);
                                EventLogger.TheEventLog.Add(evt);
                            }
                            NetworkConfigurator.SetDHCPAlternate(NetworkSetup.LanName, NetworkSetup.IPAddress, NetworkSetup.SubnetMask, NetworkSetup.GatewayAddress);
                        }
                        else
                        {
                            // Static mode clears any alternate configuration first, then sets the
                            // static address; a nonzero result is logged with all four values.
                            NetworkConfigurator.DisableDHCPAlternate(NetworkSetup.LanName);
                            uint error = NetworkConfigurator.SetIP(NetworkSetup.MACAddress, NetworkSetup.IPAddress, NetworkSetup.SubnetMask, NetworkSetup.GatewayAddress);
                            if (error != 0)
                            {
                                EventReport evt = new EventReport(string.Format("Failed to set static IP: Error code({0})", error), EventType.Warning, "MMI", string.Format("{0}, {1}, {2}, {3}", NetworkSetup.MACAddress, NetworkSetup.IPAddress, NetworkSetup.SubnetMask, NetworkSetup.GatewayAddress));
                                EventLogger.TheEventLog.Add(evt);
                            }
                        }
                    }
                    // Resetting clears DataReadyToSend, so a successful pass applies the
                    // configuration once; nonzero error codes do not stop this, but an exception
                    // skips it and the next tick tries again.
                    ReturnToFirstPage();
                }
                catch (Exception Ex)
                {
                    EventReport evt = new EventReport("Caught Exception", EventType.Error, "System", Ex.Message);
                    EventLogger.TheEventLog.Add(evt);
                }                 
            }
        }
        public void OnDataSendTick(object sender, EventArgs args)
        {
            OnDataSendTick();
        }
        #endregion

        #region Properties
        public NetworkConfigSetup NetworkSetup
        {
            get { return networkConfigSetup; }
        }


        public NetworkConfigWizardPageViewModelBase CurrentPage
        {
            get
            {
                return _currentPage;
            }
            private set
            {
                // Reassigning the current page is a no-op, so returning to page one while already
                // there does not reload the LAN page.
                if (value == _currentPage)
                    return;
                // Ensure properties are turned off on the old page model
                if (_currentPage != null)
                    _currentPage.IsCurrentPage = false;

                _currentPage = value;

                // Turn on the properties for this new page model.
                if (_currentPage != null)
                    _currentPage.IsCurrentPage = true;
                OnPropertyChanged("CurrentPage");

                // Navigation Controls need to be updated
                OnPropertyChanged("IsOnLastPage");
                OnPropertyChanged("IsOnFirstPage");
            }
        }

        public bool IsOnLastPage
        {
            get
            {
                // Each read of this property also calls GetNetworkSettings on the current page,
                // copying that page's values into the setup.
                Pages[CurrentPageIndex].GetNetworkSettings();
                // With five pages, this is true only on index 4, the gateway page.
                return CurrentPageIndex == (Pages.Count - 1);
            }
        }

        public bool IsOnFirstPage
        {
            get
            {
                return CurrentPageIndex == 0;
            }
        }


        public bool DataReadyToSend
        {
            get { return dataReadyToSend; }
            set
            {
                // There is no equality check, so every assignment raises NextEnabled and
                // PrevEnabled again.
                dataReadyToSend = value;
                OnPropertyChanged("NextEnabled");
                OnPropertyChanged("PrevEnabled");
            }
        }
        public bool NextEnabled
        {
            get
            {
                // Next stays enabled on the last page until it is pressed; both buttons then stay
                // off until the send finishes and ReturnToFirstPage clears the flag.
                return !DataReadyToSend;
            }
        }

        public bool PrevEnabled
        {
            get
            {
                return CanMoveToPreviousPage && !DataReadyToSend;
            }
        }

        public Collection<NetworkConfigWizardPageViewModelBase> Pages
        {
            get { 
                // Pages are created on first access.
                if (_pages == null)
                    CreatePages();
                return _pages; 
            }
        }
        
        #endregion // Properties

        #region Private Helpers
        private bool dataReadyToSend;
        /// <summary>
        /// The order here defines both the wizard flow and the titles: with baseIndex 3 they run
        /// from 3.1 to 3.5. Every page is subscribed to ModelPropertyChanged, which OnRequestClose
        /// undoes.
        /// </summary>
        private void CreatePages()
        {
            _pages = new Collection<NetworkConfigWizardPageViewModelBase>();
            // Create the available pages
            int index = 1;
            NetworkConfigWizardPageViewModelBase model = new LanPageViewModel(NetworkSetup, baseIndex + "." + index);
            model.PropertyChanged += this.ModelPropertyChanged;
            _pages.Add(model);
            index++;
            model = new NetworkModePageViewModel(NetworkSetup, baseIndex + "." + index);
            model.PropertyChanged += this.ModelPropertyChanged;
            _pages.Add(model);
            index++;
            model = new IPAddressPageViewModel(NetworkSetup, baseIndex + "." + index);
            model.PropertyChanged += this.ModelPropertyChanged;
            _pages.Add(model);
            index++;
            model = new SubnetMaskPageViewModel(NetworkSetup, baseIndex + "." + index);
            model.PropertyChanged += this.ModelPropertyChanged;
            _pages.Add(model);
            index++;
            model = new GatewayPageViewModel(NetworkSetup, baseIndex + "." + index);
            model.PropertyChanged += this.ModelPropertyChanged;
            _pages.Add(model);
        }

        void ModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName== "LocalActionEnabled")
            {
                OnPropertyChanged("NextEnabled");
                OnPropertyChanged("PrevEnabled");
            }
            // Relays IsOnLastPage raised by a page, such as the mode page's RefreshDetails, as the
            // wizard's own property.
            if (e.PropertyName == "IsOnLastPage") {
                OnPropertyChanged("IsOnLastPage");
            }
        }


        int CurrentPageIndex
        {
            get
            {
                // Returns -1 before the constructor assigns the first page; IndexOf also gives -1
                // for a page not in the list.
                if (CurrentPage == null)
                    return -1;
                return Pages.IndexOf(CurrentPage);
            }

        }
        #endregion // Private Helpers

        #region RequestClose [event]
        public event EventHandler RequestClose;

        /// <summary>
        /// Detaches from every page and removes the timer callback before notifying listeners, so
        /// no send runs after close.
        /// </summary>
        void OnRequestClose()
        {
            foreach (var model in this.Pages)
            {
                model.PropertyChanged -= this.ModelPropertyChanged;
            }
            IXMETRA.Timer.UI.Remove(this.OnDataSendTick);
            EventHandler handler = this.RequestClose;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        void ReturnToFirstPage()
        {
            // Resets the shared object in place rather than replacing it, so every page, holding
            // the same reference, sees the reset values.
            networkConfigSetup.SetToDefault();
            CurrentPage = Pages[0];
            DataReadyToSend = false;
        }


        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion // INotifyPropertyChanged Members

    }
}
