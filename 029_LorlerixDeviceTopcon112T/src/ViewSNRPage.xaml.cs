/*
 * Lets the user pick one tracked satellite on a text wheel and makes it the Topcon112T instance's
 * CurrentSV; DataContainer is bound to that instance. The constructor fills the wheel through
 * populateList. It labels each satellite by PRN plus " G " if it is GPS, and by slot number plus "
 * R " otherwise. snr_SelectionChanged reverses this: it reads the number back with GetEmbeddedInt
 * and matches it against SatelliteList.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Lorlerix.Device.Generic.UI;
using Lorlerix.API.Logging;
namespace Lorlerix.Device.Topcon112T
{
    /// <summary>
    /// Interaction logic for ViewSNRPage.xaml
    /// </summary>
    public partial class ViewSNRPage : StaticLD6LCDWindow
    {
        Topcon112T topcon;

        public ObservableCollection<TextWheelItem> possibleChars;

        public ViewSNRPage()
        {
            try
            {
                InitializeComponent();
                // topcon must be set before populateList runs, because populateList returns null
                // when it is missing.
                topcon = Topcon112T.Instance;
                snr.loadList(populateList());   
                DataContainer.DataContext = topcon;
            }

            catch (Exception err)
            {
                EventReport report = new EventReport("Caught Exception", EventType.Error, "System", err.Message);
                EventLogger.TheEventLog.Add(report);
            }
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// populateList assigns only IsGPS or IsGLO, so every non-GPS satellite takes the GLONASS
        /// branch.
        /// </summary>
        private enum SatType
        {
            IsGPS, IsGLO, IsGAL, IsSBAS, IsUnknown
        }

        /// <summary>
        /// Returns the reused, cleared collection filled with one label per satellite. It holds a
        /// single "-" item when no satellites are listed, or is null if topcon is null or an
        /// exception is logged.
        /// </summary>
        public ObservableCollection<TextWheelItem> populateList()
        {

            if (possibleChars == null)
            {
                possibleChars = new ObservableCollection<TextWheelItem>();
            }
            else
            {
                possibleChars.Clear();
            }

            try
            {

                if (topcon != null)
                {
                    if (topcon.SatelliteList != null && topcon.SatelliteList.Count > 0)
                    {
                        for (int i = 0; i < topcon.SatelliteList.Count; i++)
                        {
                            GNSSStatus.SV sv = topcon.SatelliteList[i];
                            SatType currentType = SatType.IsUnknown;
                            if (sv.IsGPS)
                            {
                                currentType = SatType.IsGPS;
                            }
                            else
                            {
                                currentType = SatType.IsGLO;
                            }

                            switch (currentType)
                            {

                                case SatType.IsGPS:
                                    // Example: a GPS satellite with PRN 12 becomes "12 G ", and a
                                    // satellite in slot 5 on the other branch becomes "5 R ". The
                                    // spaced markers are what snr_SelectionChanged searches for.
                                    TextWheelItem satWheeleItem = new TextWheelItem(sv.sub.prn.NoPRN.ToString() + " G ");
                                    possibleChars.Add(satWheeleItem);
                                    break;

                                case SatType.IsGLO:
                                    TextWheelItem satWheeleItems = new TextWheelItem(sv.sub.slotno.ToString() + " R ");
                                    possibleChars.Add(satWheeleItems);
                                    break;

                                default:
                                    TextWheelItem satWheeleItemHC = new TextWheelItem(sv.sub.slotno.ToString());
                                    possibleChars.Add(satWheeleItemHC);
                                    break;
                            }
                        }
                        // Items were appended in list order, so the first satellite matches the
                        // wheel's first entry.
                        topcon.CurrentSV = topcon.SatelliteList[0];
                    }
                    else
                    {
                        possibleChars.Add(new TextWheelItem("-"));
                    }

                    snr.resetWidth(170);
                    return possibleChars;
                }

            }
            catch (Exception err)
            {
                EventReport report = new EventReport("Caught Exception", EventType.Error, "System", err.Message);
                EventLogger.TheEventLog.Add(report);
            }
            return null;
        }

        /// <summary>
        /// Joins every digit in the string, plus a minus sign only at index 0, then parses the
        /// result. So "12 G " gives 12 and "-3 R " gives -3. If nothing parses, as for "-" or too
        /// many digits, int.TryParse sets x to 0 and 0 is returned.
        /// </summary>
        private static int GetEmbeddedInt(string value)
        {
            StringBuilder sb = new StringBuilder();
            int length = value.Length;
            for (int i = 0; i < length; i++)
            {
                char c = value[i];
                if ((c >= '0' && c <= '9') || (i == 0 && c == '-'))
                {
                    sb.Append(c);
                }
            }
            int x = -1;
            int.TryParse(sb.ToString(), out x);
            return x;
        }
        private void Back_Click(object sender, RoutedEventArgs e)
        {
            Window parent = Window.GetWindow(this);
            parent.Close();
        }

        private void snr_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            LD6LCDTextWheel senderWheel = (LD6LCDTextWheel)sender;
            // The selected item's Name is the label built in populateList, such as "12 G ".
            string curr = senderWheel.SelectedItem.Name;
            // Every satellite is checked without stopping, so if two match, the later one becomes
            // CurrentSV. The "-" placeholder matches none and leaves CurrentSV unchanged.
            for (int i = 0; i < topcon.SatelliteList.Count; i++)
            {
                // Non-GPS entries match only " R " labels by slot number, and GPS entries only " G
                // " labels by PRN. A PRN and a slot with the same number therefore stay distinct.
                if (!topcon.SatelliteList[i].IsGPS)
                {
                    if (curr.Contains(" R ") && topcon.SatelliteList[i].sub.slotno == GetEmbeddedInt(curr))
                    {
                        topcon.CurrentSV = topcon.SatelliteList[i];
                    }

                }
                else
                {
                    if (curr.Contains(" G ") && topcon.SatelliteList[i].sub.prn.NoPRN == GetEmbeddedInt(curr))
                    {
                        topcon.CurrentSV = topcon.SatelliteList[i];
                    }
                }
            }



        }

       
        private void StaticLD6LCDWindow_Unloaded(object sender, System.Windows.RoutedEventArgs e)
        {

        }
    }
}
