/*
 * Abstract base for the network wizard pages. Each page holds a reference to one
 * NetworkConfigSetup shared by all pages, plus a page index used in its title and a current-page
 * flag that raises change notification. Subclasses implement SettingsAreValid to gate Next,
 * GetNetworkSettings to copy their choices into the setup, and SetSelectedItem to prepare the page
 * before it is shown. When the wizard moves forward, it validates the current page, calls
 * GetNetworkSettings on it, then calls SetSelectedItem on the next page.
 */
using System;
using System.Net.NetworkInformation;
using Lorlerix.APISupport;
using Lorlerix.Device.Generic.UI;
using Lorlerix.LD6.Infrastructure;
using Lorlerix.Utils;
using EventType = Lorlerix.API.Logging.EventType;

namespace Lorlerix.Device.LD6
{
    using System.ComponentModel;
    

    public abstract class NetworkConfigWizardPageViewModelBase : INotifyPropertyChanged
    {
        public event EventHandler ModelChanged;

        /// <summary>
        /// The same instance is passed to every page, so one page's writes are what the next page
        /// reads.
        /// </summary>
        private readonly NetworkConfigSetup networkConfigSetup;
        
        private bool _isCurrentPage;

        private string pageIndex;
        
        private bool localActionEnabled;

        protected NetworkConfigWizardPageViewModelBase(NetworkConfigSetup setup, string pageIndex)
        {
            networkConfigSetup = setup;
            this.pageIndex = pageIndex;
        }

        public abstract string PageDisplayName { get; }
        public NetworkConfigSetup NetworkSetup
        {
            get { return networkConfigSetup; }
        }

        public string BaseIndex { get; set; }
        public string DisplayName
        {
            // Example: index 3.2 with the title Set Mode gives "3.2: Set Mode".
            get { return pageIndex + ": " + PageDisplayName; }
        }

        public bool IsCurrentPage
        {
            get { return _isCurrentPage; }
            set
            {
                // Setting the same value is ignored, so listeners such as the LAN page react only
                // to real transitions.
                if (value == _isCurrentPage) return;
                _isCurrentPage = value;
                OnPropertyChanged("IsCurrentPage");
            }
        }

        public abstract void GetNetworkSettings();
        public abstract bool SettingsAreValid();
        public abstract void SetSelectedItem();


        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion // INotifyPropertyChanged Members

        protected void FireModelChanged()
        {
            var handler = ModelChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }
}
