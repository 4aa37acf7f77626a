/*
 * Shows signal-to-noise details for satellites in the most recent position received from the
 * VeltaVel observation. Each PositionReceived event stores that position and rebuilds the selector
 * wheel from the tracked GPS, GLONASS and other satellites, passing along the previous selection's
 * name. Picking a wheel item fills a dictionary of ID, type and L1/L2 SNR values, which the viewer
 * lays out following dataOrder. The subscription is made on load and dropped on unload.
 */
using System;
using IXMETRA.GNSS;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Lorlerix.API;
using System.Collections.ObjectModel;
using Lorlerix.API.Tools;
using Lorlerix.API.Logging;
using Lorlerix.Device.Generic;
using Lorlerix.Device.Generic.UI;

namespace Lorlerix.DeviceAddin.RalvoZo
{
    /// <summary>
    /// Interaction logic for ViewSNRPage.xaml
    /// </summary>
    public partial class ViewSNRPage : StaticLD6LCDWindow, INotifyPropertyChanged
    {
        private VeltaVel oem6;
        /// <summary>
        /// Null until the first PositionReceived event; while it is null the wheel is built empty.
        /// </summary>
        private IPosition lastPosition = null;

        private enum SatType
        {
            GPS,
            GLONASS,
            GALILEO,
            SBAS,
            Unknown
        }

        /// <summary>
        /// Replaced as a whole by ReloadWheel on every refresh rather than edited in place.
        /// </summary>
        private ObservableCollection<TextWheelItem> svIDs = new ObservableCollection<TextWheelItem>();

        /// <summary>
        /// Display order of the viewer rows; the Pos source and Direction entries filled for
        /// other-constellation satellites are not in it.
        /// </summary>
        private string[] dataOrder = new string[] { 
            idKey, 
            typeKey, 
            snr1Key,
            snr2Key 
        };

        private const string idKey = "ID";
        private const string typeKey = "Type";
        private const string snr1Key = "SNR L1";
        private const string snr2Key = "SNR L2";
        private const string sourceKey = "Pos source";
        private const string directionKey = "Direction";

        //Constructor
        public ViewSNRPage()
        {
            InitializeComponent();
            oem6 = VeltaVel.Instance;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Prefixes the title with the page index; for example, index 3 and title "SNR" give
            // "3-V: SNR".
            this.title.Content = PageIndex.ToString() + "-V: " + this.title.Content;

            try
            {
                // Subscribed here and removed in StaticLD6LCDWindow_Unloaded; without that removal
                // the singleton's event would keep calling this page after it closes.
                oem6.Observation.PositionReceived += OnPosition;

                // At first load lastPosition is still null, so this gives an empty wheel until a
                // position arrives.
                RefreshWheel();                
                DataContainer.DataContext = this;
            }
            catch (Exception eae)
            {
                EventLogger.TheEventLog.ReportEvent(
                    "System", "Caught exception", eae.ToString(), 
                    EventType.Error);
            }
        }

        public void RefreshWheel()
        {
            ObservableCollection<TextWheelItem> U = ConstructSVList();
            ReloadWheel(U);
        }

        private void ReloadWheel(ObservableCollection<TextWheelItem> newItems)
        {
            // The previous selection is captured by name before the list is replaced, because the
            // new list holds new TextWheelItem objects. An empty string is passed when nothing was
            // selected.
            string selText = "";
            if (svSelector.SelectedItem != null)
            {
                selText = svSelector.SelectedItem.Name;
            }

            svIDs = newItems;
            svSelector.loadList(newItems, selText);
        }

        private ObservableCollection<TextWheelItem> ConstructSVList()
        {
            ObservableCollection<TextWheelItem> retVal = new ObservableCollection<TextWheelItem>();
            // Without a position there is nothing to list, so an empty collection is returned
            // rather than null.
            if (lastPosition == null)
            {
                return retVal;
            }
            
            IGPSSVInfoSet gpsSet = lastPosition.Constellation.GPS;
            if (gpsSet != null)
            {
                for (int i = 0; i < gpsSet.NmrSV; ++i)
                {
                    IGPSSVInfo sv = gpsSet.GetSV(i);
                    // Only tracked satellites are listed. GPS items are labelled by PRN and carry
                    // the SV object as their value, which DisplaySelected reads back.
                    if (sv.IsTracked)
                    {
                        TextWheelItem thing = new TextWheelItem(sv.PRN.ToString(), sv);
                        retVal.Add(thing);
                    }
                }
            }
        
            IGlonassSVInfoSet glonassSet = lastPosition.Constellation.Glonass;
            if (glonassSet != null)
            {
                for (int i = 0; i < glonassSet.NmrSV; ++i)
                {
                    IGlonassSVInfo sv = glonassSet.GetSV(i);
                    if (sv.IsTracked)
                    {
                        // GLONASS items are labelled by slot with an " R" suffix, so slot 7
                        // becomes "7 R" and stays distinct from a GPS PRN of 7.
                        TextWheelItem thing = new TextWheelItem(sv.Slot.ToString() + " R", sv);
                        retVal.Add(thing);
                    }
                }
            }

            // Satellites in the Other set are keyed by an int Ident and labelled by that number
            // alone.
            SVInfoSet<int> beidouSet = lastPosition.Constellation.Other;
            if (beidouSet != null)
            {
                for (int i = 0; i < beidouSet.NmrSV; ++i)
                {
                    ISVInfo<int> sv = beidouSet.GetSV(i);
                    if (sv.IsTracked)
                    {
                        TextWheelItem thing = new TextWheelItem(sv.Ident.ToString(), sv);
                        retVal.Add(thing);
                    }
                }
            }

            return retVal;
        }

        private void DisplaySelected()
        {
            if (svSelector.SelectedItem == null)
            {
                return;
            }
            Dictionary<string, string> units = new Dictionary<string, string>();
            Dictionary<string, string> rawVals = new Dictionary<string, string>();    
      
            Dictionary<string, object> knownData = new Dictionary<string, object>();

            // The wheel item's value is the SV object stored by ConstructSVList; its interface
            // type picks which ExtractData overload fills knownData.
            object o = svSelector.SelectedItem.Value;

            IGPSSVInfo gpsSV = o as IGPSSVInfo;
            if (gpsSV != null)
            {
                ExtractData(gpsSV, knownData);
                units[idKey] = "PRN";
            }

            // These checks are not else-if, so an object matching more than one interface would
            // have the shared keys overwritten by the later extraction.
            IGlonassSVInfo glonassSV = o as IGlonassSVInfo;
            if (glonassSV != null)
            {
                ExtractData(glonassSV, knownData);
                units[idKey] = "Slot";
            }

            // No unit is set for the ID of these satellites.
            ISVInfo<int> beidouSV = o as ISVInfo<int>;
            if (beidouSV != null)
            {
                ExtractData(beidouSV, knownData);
            }
                
            // units and knownData are filled above, while rawVals is passed empty.
            svViewer.LoadDictionary(dataOrder, knownData, units, rawVals);
        }

        private void ExtractData(IGPSSVInfo sv, IDictionary<string, object> svData)
        {
            svData[ViewSNRPage.idKey] = sv.PRN;
            svData[ViewSNRPage.typeKey] = SatType.GPS;
            // SNR is shown with at least two integer digits and exactly two decimals, so 7.5
            // becomes "07.50dB/Hz". A missing value shows as "-".
            svData[ViewSNRPage.snr1Key] = sv.HasSNR? sv.SNR.ToString("00.00") + "dB/Hz": "-";
            svData[ViewSNRPage.snr2Key] = sv.HasSNRL2? sv.SNR_L2.ToString("00.00") + "dB/Hz": "-";
        }

        private void ExtractData(IGlonassSVInfo sv, IDictionary<string, object> svData)
        {
            svData[ViewSNRPage.idKey] = sv.Slot;
            svData[ViewSNRPage.typeKey] = SatType.GLONASS;
            svData[ViewSNRPage.snr1Key] = sv.HasSNR ? sv.SNR.ToString("00.00") + "dB/Hz" : "-";
            svData[ViewSNRPage.snr2Key] = sv.HasSNRL2 ? sv.SNR_L2.ToString("00.00") + "dB/Hz" : "-";
        }

        private void ExtractData(ISVInfo<int> sv, IDictionary<string, object> svData)
        {
            svData[ViewSNRPage.idKey] = sv.Ident;
            // The type is derived from the Ident number by GetSatType instead of being fixed as in
            // the GPS and GLONASS overloads.
            svData[ViewSNRPage.typeKey] = GetSatType(sv.Ident.ToString());
            svData[ViewSNRPage.snr1Key] = sv.HasSNR ? sv.SNR.ToString("00.00") + "dB/Hz" : "-";
            svData[ViewSNRPage.snr2Key] = sv.HasSNRL2 ? sv.SNR_L2.ToString("00.00") + "dB/Hz" : "-";
            svData[ViewSNRPage.sourceKey] = "-";
            svData[ViewSNRPage.directionKey] = "-";
        }

        private ObservableCollection<TextWheelItem> populateDemoList()
        {
            // Adds one placeholder name per counted satellite to svIDs, or a single "-" item when
            // the count is zero.
            int cnt = oem6.GPSCount + oem6.GlonassCount;

            if (cnt > 0)
            {
                string[] names = new string[] 
                {
                "1",
                 "3",
                 "4",
                 "5",
                 "8",
                 "9",
                 "12",
                 "13",
                 "18",
                 "24"
                };

                for (int i = 0; i < cnt; ++i)
                {
                    TextWheelItem item = new TextWheelItem(names[i]);
                    svIDs.Add(item);
                }

            }
            else
            {
                svIDs.Add( new TextWheelItem("-"));
            }
            return svIDs;
        }

        private SatType GetSatType(string idAsString)
        {
            // id starts at -1, so if the conversion leaves it untouched the result is Unknown.
            int id = -1;
            Lorlerix.API.Tools.StringTo.Int(idAsString, ref id);

            if (id < 0)
            {
                return SatType.Unknown;
            }

            // Upper bounds are inclusive: up to 37 is GPS, 38–70 GLONASS, 71–119 Galileo, 120–138
            // SBAS, and anything higher is Unknown. For example, 45 maps to GLONASS and 0 to GPS.
            if (id <= 37)
            {
                return SatType.GPS;
            }
            if (id > 37 && id <= 70)
            {
                return SatType.GLONASS;
            }
            if ( id > 70 && id <= 119)
            {
                return SatType.GALILEO;
            }
            if (id > 119 && id <= 138)
            {
                return SatType.SBAS;
            }
            return SatType.Unknown;
        }

        private void Back_Click(object sender, RoutedEventArgs e)
        {
            // Closes the whole containing window rather than stepping back one page.
            Window w = Window.GetWindow(this);
            w.Close();
        }

        private void OnPosition(IPosition position)
        {
            // Each new position replaces the stored one and rebuilds the wheel immediately.
            this.lastPosition = position;
            RefreshWheel();
        }

        private void svSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (svSelector.SelectedItem != null)
            {
                DisplaySelected();
            }
        }

        private void StaticLD6LCDWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            oem6.Observation.PositionReceived -= OnPosition;
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string propertyName)
        {
            // The handler is checked for null because there may be no subscribers.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
