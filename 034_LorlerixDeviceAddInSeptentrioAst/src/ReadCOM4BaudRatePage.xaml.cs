/*
 * Shows the receiver's COM4 baud rate and keeps it current: on load the page sets itself as its
 * own data context and subscribes to the shared device's ValueChanged event. Each change is passed
 * on as PropertyChanged for COM4BaudRate, so bindings read the value again. Unloading removes the
 * handler. The Edit button opens an edit page that carries the navigator's current index.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Lorlerix.APISupport;

namespace Lorlerix.DeviceAddin.SeptentrioAsteRx
{

    public partial class ReadCOM4BaudRatePage : Page, INotifyPropertyChanged
    {

        private SeptentrioAsteRx2 asterx;

        public event PropertyChangedEventHandler PropertyChanged;

        public ReadCOM4BaudRatePage()
        {

        }

    /// <summary>
    /// Only valid once Page_Loaded has set asterx.
    /// </summary>
    public string COM4BaudRate => asterx.Control.COM4BaudRate.Value;

    private void Page_Loaded(object sender, RoutedEventArgs e)
    {
      InitializeComponent();
      DataContext = this;
      asterx = SeptentrioAsteRx2.Instance;
      asterx.Control.COM4BaudRate.ValueChanged += COM4BaudRate_ValueChanged;
    }

    private void Page_Unloaded(object sender, RoutedEventArgs e)
    {
      // Detaching keeps the shared instance from holding on to this page or raising change
      // notifications for it after it leaves view.
      asterx.Control.COM4BaudRate.ValueChanged -= COM4BaudRate_ValueChanged;
    }

    private void COM4BaudRate_ValueChanged(object sender, EventArgs e)
    {
      RaisePropertyChanged("COM4BaudRate");
    }

    private void Edit_Click(object sender, RoutedEventArgs e)
    {
  EditCOM4BaudRatePage editCOM4BaudRatePage = new EditCOM4BaudRatePage();
      editCOM4BaudRatePage.PageIndex = DeviceWindow.Navigator.CurrentIndex;
      editCOM4BaudRatePage.Show();
    }

    private void RaisePropertyChanged(string propertyName)
    {
      if (this.PropertyChanged == null)
        return;
      this.PropertyChanged((object) this, new PropertyChangedEventArgs(propertyName));
    }
  }
}
