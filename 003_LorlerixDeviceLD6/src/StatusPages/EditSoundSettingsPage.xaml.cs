/*
 * Lets the user pick a sound volume from 0 to 10 on a wheel and write it to the shared sound
 * device. The constructor reads the device volume into currentVolume before building the list, so
 * the matching item can be marked. A half-second UI timer keeps refreshing currentVolume from the
 * device. Enter is enabled only while the wheel selection differs from that value. Enter writes
 * the chosen level and moves the check mark to it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using System.Windows;
using System.Windows.Controls;

using Lorlerix.API;
using Lorlerix.API.Logging;

using Lorlerix.Device.Generic.UI;
using Lorlerix.Device.TTP;

namespace Lorlerix.Device.LD6.StatusPages
{
    public partial class EditSoundSettingsPage : StaticLD6LCDWindow
    {
        private ObservableCollection<TextWheelItem> volumeLevels;
        private uint currentVolume;

        public EditSoundSettingsPage()
        {
            this.InitializeComponent();

            // Insert code required on object creation below this point.
            this.DataContext = TTP.TTP.TheSoundDevice;
            // This must run before populateList, which compares each level against currentVolume.
            currentVolume = TTP.TTP.TheSoundDevice.Volume;

            // Level v sits at index v, so the volume also serves as the start index; volume 4
            // starts on item "4".
            volume.loadList(populateList(), (int)currentVolume);
            IXMETRA.Timer.UI.FireEvery(TimeSpan.FromSeconds(0.5), new EventHandler(OnSoundTick));
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            title.Content = base.PageIndex + "-E: " + title.Content;
        }

        public ObservableCollection<TextWheelItem> populateList()
        {
            volumeLevels = new ObservableCollection<TextWheelItem>();
            try
            {
                // The loop is inclusive, giving eleven items, 0 through 10.
                for (int v = 0; v <= 10; v++)    // v = volume level
                {
                    TextWheelItem tempWheelItem = new TextWheelItem(v.ToString(),v);       // Need to show zero volume level
					tempWheelItem.IsSelectedItem = (v == currentVolume) ? true : false;
                    tempWheelItem.ShowCheckboxIcon = (v == currentVolume) ? true : false;
                    volumeLevels.Add(tempWheelItem);
                }
                return volumeLevels;
            }
            catch (Exception ex)
            {
                EventReport EReport = new EventReport("Caught Exception", EventType.Critical, "System", ex.Message);
                EventLogger.TheEventLog.Add(EReport);
            }

            // This is reached only after a logged exception, and the null then goes to loadList.
            return null;
        }

        protected void OnSoundTick()
        {
            try
            {
                // Only the field is refreshed; the wheel's check marks stay as they were.
                this.currentVolume = TTP.TTP.TheSoundDevice.Volume;
            }
            catch (Exception ex)
            {
                EventReport EReport = new EventReport("Caught Exception", EventType.Critical, "System", ex.Message);
                EventLogger.TheEventLog.Add(EReport);
            }
        }

        /// <summary>
        /// This adapts the timer's EventHandler signature to the parameterless overload.
        /// </summary>
        public void OnSoundTick(object sender, EventArgs args)
        {
            this.OnSoundTick();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Window.GetWindow(this).Close();
        }

        private void Enter_Click(object sender, RoutedEventArgs e)
        {
            TextWheelItem selectedItem = this.volume.SelectedItem;
            int newVolume = (int)selectedItem.Value;

            // currentVolume is not set here; it catches up on the next timer tick.
            TTP.TTP.TheSoundDevice.Volume = (uint)newVolume;
            UpdateSelection(selectedItem);
        }

        private void volume_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // This compares text, so item "3" with volume 3 disables Enter.
            btnEnter.IsEnabled = ((volume.SelectedItem.Name.ToString() == currentVolume.ToString()) ? false : true);    
        }

        private void UpdateSelection(TextWheelItem newSelection)
        {
            foreach (TextWheelItem item in this.volume.ItemList)
            {
				// Items are matched by reference, so exactly the chosen instance is checked.
				bool flag = item == newSelection;
                item.IsSelectedItem = flag;
                item.ShowCheckboxIcon = flag;
            }
        }

        private void StaticLD6LCDWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            IXMETRA.Timer.UI.Remove(new EventHandler(OnSoundTick));
        }
    }
}
