/*
 * Shows the shared sound device's settings and lets the user toggle mute or open the editor. On
 * load, DataContainer is bound to TTP.TheSoundDevice and the mute label is taken from the device's
 * MuteLabel. The mute button then switches the device state directly.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Lorlerix.API.Logging;
using Lorlerix.Device.Generic;
using Lorlerix.Device.TTP;

namespace Lorlerix.Device.LD6.StatusPages
{

    public partial class ReadSoundSettingsPage : Page
    {

        public ReadSoundSettingsPage()
        {   
            InitializeComponent();
        }

        /// <summary>
        /// The label names the action the button will perform next: after unmuting it reads "Mute",
        /// and after muting it reads "Unmute". The device's IsMuted decides the branch, so each
        /// press flips whatever state the device reports at that moment.
        /// </summary>
        public void ToggleMute()
        {
            //if muted ...
            if(Lorlerix.Device.TTP.TTP.TheSoundDevice.IsMuted)
            {
                muteLabel.Content = "Mute";
                Lorlerix.Device.TTP.TTP.TheSoundDevice.UnMute();
            }
            else
            {
                muteLabel.Content = "Unmute";
                Lorlerix.Device.TTP.TTP.TheSoundDevice.Mute();
            }
        }

		private void Page_Loaded(object sender, RoutedEventArgs e)
		{
		    try
		    {
                InitializeComponent();

                DeviceWindow wnd = (DeviceWindow)Window.GetWindow(this);
               //Update UI to check current mute state

                muteLabel.Content = Lorlerix.Device.TTP.TTP.TheSoundDevice.MuteLabel;
                {
                    DataContainer.DataContext = Lorlerix.Device.TTP.TTP.TheSoundDevice;
               }

		    }
			catch (Exception ex)
			{
                EventReport eventReport = new EventReport("Caught Exception", EventType.Error, "System", ex.Message);
                EventLogger.TheEventLog.Add(eventReport);
			}
		}

       


        /// <summary>
        /// Opens EditSoundSettingsPage as its own window and passes the navigator's current index
        /// as PageIndex.
        /// </summary>
        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            DeviceWindow wnd = (DeviceWindow)Window.GetWindow(this);
            EditSoundSettingsPage est = new EditSoundSettingsPage();
            est.PageIndex = DeviceWindow.Navigator.CurrentIndex;
            est.Show();
        }

        private void Mute_Click(object sender, RoutedEventArgs e)
        {
            ToggleMute();           
        }
    }

}
