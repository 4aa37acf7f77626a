/*
 * Shows details for each satellite the receiver is tracking. On load the page subscribes to the
 * shared instance's PositionReceived event. Each position is stored, and the selector wheel is
 * rebuilt from its GPS, GLONASS and other constellation sets, with the previously selected name
 * passed back to the wheel. Choosing an entry fills dictionaries of values and labels and passes
 * them to svViewer, in the row order set by dataOrder. Unloading removes the position handler.
 */
#region using
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

using Lorlerix.Device.Generic.UI;
using Lorlerix.API;
using Lorlerix.API.Tools;
using IXMETRA.GNSS;
using Lorlerix.API.Logging;
using Lorlerix.LD6.Infrastructure;

#endregion

namespace Lorlerix.DeviceAddin.SeptentrioAsteRx
{
    /// <summary>
    /// Interaction logic for ViewSNRPage.xaml
    /// </summary>
    public partial class ViewSNRPage : StaticLD6LCDWindow, INotifyPropertyChanged
    {
        #region variables
        /// <summary>
        /// Keys shared by the data dictionary, the label dictionary and dataOrder.
        /// </summary>
        private const string idKey = "ID";
        private const string typeKey = "Type";
        private const string aziKey = "Azimuth";
        private const string elevKey = "Elevation";
        private const string snr1Key = "SNR L1";
        private const string snr2Key = "SNR L2";
        private const string sourceKey = "Pos source";
        private const string directionKey = "Direction";

        private SeptentrioAsteRx2 asterx;
        /// <summary>
        /// Latest position from the device. It stays null until the first PositionReceived, and
        /// while it is null the wheel is empty.
        /// </summary>
        private IPosition lastPosition;

        /// <summary>
        /// Row order shown by svViewer: ID, type, elevation, azimuth, then the L1 and L2 SNR
        /// values.
        /// </summary>
        private string[] dataOrder = new string[] { idKey, typeKey, elevKey, aziKey, snr1Key, snr2Key };
        enum SatType { GPS, GLONASS, GALILEO, SBAS, Unknown };
        #endregion

        private ObservableCollection<TextWheelItem> svIDs = new ObservableCollection<TextWheelItem>();

        /// <summary>
        /// Constructor
        /// </summary>
        public ViewSNRPage()
        {
            InitializeComponent();
            this.asterx = SeptentrioAsteRx2.Instance;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // E.g. PageIndex 2 and title "SNR" give "2-V: SNR".
            title.Content = PageIndex + "-V: " + title.Content;
            try
            {
                // The first RefreshWheel runs before any position arrives, so it loads an empty
                // list.
                asterx.Observation.PositionReceived += new PositionHandler(OnPosition);
                RefreshWheel();
              
                this.DataContainer.DataContext = this;                
            }
            catch (Exception ex)
            {
                EventLogger.TheEventLog.ReportEvent("System", "Caught exception", ex.ToString(), EventType.Error);
            }
        }       

        public void RefreshWheel()
        {
            ObservableCollection<TextWheelItem> svList = ConstructSVList();
            
            ReloadWheel(svList);            
        }

        private void ReloadWheel(ObservableCollection<TextWheelItem> newItems)
        {
            // Stays empty when nothing is selected; the name is passed back to loadList.
            string current = "";
            if (svSelector.SelectedItem != null)
            {
                current = svSelector.SelectedItem.Name;
            }
            svIDs = newItems;
            svSelector.loadList(newItems, current);
        }

        private ObservableCollection<TextWheelItem> ConstructSVList()
        {
            ObservableCollection<TextWheelItem> items = new ObservableCollection<TextWheelItem>();
            if (lastPosition == null)
            {
                return items;
            }
            // A null constellation set skips that group only.
            IGPSSVInfoSet gps = lastPosition.Constellation.GPS;
            if (gps != null)
            {
                for (int i = 0; i < gps.NmrSV; i++)
                {                                        
                    IGPSSVInfo sv = gps.GetSV(i);
                    // Only tracked satellites are listed; e.g. GPS PRN 12 becomes the entry "12".
                    if (sv.IsTracked)
                    {
                        TextWheelItem item = new TextWheelItem(sv.PRN.ToString(), sv);
                        items.Add(item);
                    }                    
                }
            }

            IGlonassSVInfoSet glo = lastPosition.Constellation.Glonass;
            if (glo != null)
            {
                for (int i = 0; i < glo.NmrSV; i++)
                {                    
                    IGlonassSVInfo sv = glo.GetSV(i);
                    if (sv.IsTracked)
                    {
                        // GLONASS entries carry the slot and a " R" suffix, e.g. slot 5 becomes "5
                        // R", which keeps them apart from GPS labels with the same number.
                        TextWheelItem item = new TextWheelItem(sv.Slot.ToString() + " R", sv);
                        items.Add(item);
                    }
                }
            }

            SVInfoSet<int> other = lastPosition.Constellation.Other;
            if (other != null)
            {
                for (int i = 0; i < other.NmrSV; i++)
                {
                    var sv = other.GetSV(i);
                    if (sv.IsTracked)
                    {
                        TextWheelItem item = new TextWheelItem(sv.Ident.ToString(), sv);
                        items.Add(item);
                    }
                }
            }
            return items;
        }

        private void DisplaySelected()
        {
            if (svSelector.SelectedItem == null)
            {
                return;
            }

            var keys = new Dictionary<string, string>();
            var units = new Dictionary<string, string>();
            var data = new Dictionary<string, object>();

            // Value is the satellite object stored by ConstructSVList; each cast below matches one
            // kind of satellite.
            var svObj = svSelector.SelectedItem.Value;
            var sv = svObj as IGPSSVInfo;
            if (sv != null)
            {
                ExtractData(sv, data);
                // The ID row label is "PRN" for GPS and "Slot" for GLONASS; other satellites set
                // no label.
                keys[idKey] = "PRN";
            }

            var gloSV = svObj as IGlonassSVInfo;
            if (gloSV != null)
            {
                ExtractData(gloSV, data);
                keys[idKey] = "Slot";
            }

            var other = svObj as ISVInfo<int>;
            if (other != null)
            {
                ExtractData(other, data);
            }

            // now load the GUI
            svViewer.LoadDictionary(dataOrder, data, keys, units);
        }

        private void ExtractData(IGPSSVInfo sv, IDictionary<string, object> svData)
        {
            svData[idKey] = sv.PRN;
            svData[typeKey] = SatType.GPS;
            // Two decimals with a degree sign, or "-" without a position, e.g. 45.5 gives
            // "45.50°". The SNR format pads to two integer digits, e.g. 7.3 gives "07.30dB/Hz".
            svData[elevKey] = (sv.HasPosition) ? sv.Elev.AsDegree.Value.ToString("0.00") + "°" : "-";
            svData[aziKey] = (sv.HasPosition) ? sv.Azi.AsHeading.Value.ToString("0.00") + "°" : "-";
            svData[snr1Key] = (sv.HasSNR) ? sv.SNR.ToString("00.00") + "dB/Hz" : "-";
            svData[snr2Key] = (sv.HasSNRL2) ? sv.SNR_L2.ToString("00.00") + "dB/Hz" : "-";
        }

        private void ExtractData(IGlonassSVInfo sv, IDictionary<string, object> svData)
        {
            svData[idKey] = sv.Slot;
            svData[typeKey] = SatType.GLONASS;
            svData[elevKey] = (sv.HasPosition) ? sv.Elev.AsDegree.Value.ToString("0.00") + "°" : "-";
            svData[aziKey] = (sv.HasPosition) ? sv.Azi.AsHeading.Value.ToString("0.00") + "°" : "-";
            svData[snr1Key] = (sv.HasSNR) ? sv.SNR.ToString("00.00") + "dB/Hz" : "-";
            svData[snr2Key] = (sv.HasSNRL2) ? sv.SNR_L2.ToString("00.00") + "dB/Hz" : "-";
        }

        private void ExtractData(ISVInfo<int> sv, IDictionary<string, object> svData)
        {
            svData[idKey] = sv.Ident;
            // The type is derived from the identifier's number by GetSatType, not from the set the
            // satellite came from.
            svData[typeKey] = GetSatType(sv.Ident.ToString());
            svData[elevKey] = (sv.HasPosition) ? sv.Elev.AsDegree.Value.ToString("0.00") + "°" : "-";
            svData[aziKey] = (sv.HasPosition) ? sv.Azi.AsHeading.Value.ToString("0.00") + "°" : "-";
            svData[snr1Key] = (sv.HasSNR) ? sv.SNR.ToString("00.00") + "dB/Hz" : "-";
            svData[snr2Key] = (sv.HasSNRL2) ? sv.SNR_L2.ToString("00.00") + "dB/Hz" : "-";
            svData[sourceKey] = "-";
            svData[directionKey] = "-";
        }

        private ObservableCollection<TextWheelItem> populateDemoList()
        {
            int count = asterx.GPSCount + asterx.GlonassCount;
            if (count > 0)
            {
                string[] dummyValues = { "1", "3", "4", "5", "8", "9", "12", "13", "18", "24" };
                for (int i = 0; i < count; i++)
                {
                    TextWheelItem item = new TextWheelItem(dummyValues[i]);
                    svIDs.Add(item);
                }
            }
            else
            {
                svIDs.Add(new TextWheelItem("-"));
            }
            return svIDs;
        }

        /// <summary>
        /// Maps an identifier to a system by number range, e.g. 37 gives GPS, 38 GLONASS, 100
        /// GALILEO, 120 SBAS and 139 Unknown. If parsing leaves id at -1, the result is Unknown.
        /// </summary>
        private SatType GetSatType(string idAsString)
        {
            int id = -1;
            StringTo.Int(idAsString, ref id);
            if (id < 0)
            {
                return SatType.Unknown;
            }
            // GPS: 1-37
            if (id <= 37)
            {
                return SatType.GPS;
            }

            // GLONASS: 38-70
            if (id > 37 && id <= 70)
            {
                return SatType.GLONASS;
            }

            // GALILEO: 71-119
            if (id > 70 && id <= 119)
            {
                return SatType.GALILEO;
            }

            // SBAS: 120-138
            if (id > 119 && id <= 138)
            {
                return SatType.SBAS;
            }

            return SatType.Unknown;
        }

        #region event handlers

        private void Back_Click(object sender, RoutedEventArgs e)
        {
            // Closes the window that hosts this page.
            Window.GetWindow(this).Close();
        }

        private void OnPosition(IPosition position)
        {
            // Stored before the refresh, because ConstructSVList reads lastPosition.
            lastPosition = position;
            RefreshWheel();
        }

        private void svSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Changes that leave nothing selected are ignored.
            if (svSelector.SelectedItem != null)
            {
                DisplaySelected();
            }
        }
        #endregion

        private void StaticLD6LCDWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            // The fresh delegate matches the one added in Page_Loaded, so the subscription is
            // removed.
            asterx.Observation.PositionReceived -= new PositionHandler(OnPosition);
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion INotifyPropertyChanged Members
    }
}
