/*
 * Holds a network interface's settings as plain strings, which the constructor resets to empty
 * through SetToDefault. The Static and DHCP constants are named text values for the mode.
 */
using System.ComponentModel;
using System.Runtime;

namespace Lorlerix.Device.LD6
{
    public class NetworkConfigSetup : INotifyPropertyChanged
    {
        public NetworkConfigSetup()
        {
            SetToDefault();
        }


        /// <summary>
        /// Empty strings rather than nulls, so readers of these properties never receive null after
        /// a reset.
        /// </summary>
        public void SetToDefault()
        {
            this.LanName = "";
            this.MACAddress = "";
            this.IPAddress = "";
            this.GatewayAddress = "";
            this.SubnetMask = "";
            this.Mode = "";
        }

        public string LanName
        {
            get;
            set;
        }
        public string MACAddress
        {
            get;
            set;
        }
        public string IPAddress
        {
            get;
            set;
        }
        public string GatewayAddress
        {
            get;
            set;
        }
        public string SubnetMask
        {
            get;
            set;
        }
        public string Mode
        {
            get;
            set;
        }

        public const string Static = "Static";
        public const string DHCP = "DHCP";



        #region INotifyPropertyChanged Members

        /// <summary>
        /// The empty delegate means PropertyChanged can be raised without a null check, even when
        /// nothing is subscribed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        #endregion

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
