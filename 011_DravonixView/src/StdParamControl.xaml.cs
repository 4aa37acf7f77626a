/*
 * Fills the serial-link settings combo boxes from enum types through SelectionHolder, and rebuilds
 * the COM port list from the port information passed in. The constructor fills every enum-based
 * list once. SetPorts can be called again whenever the port list changes.
 */
using System.IO.Ports;
using System.Windows.Controls;
using Dravonix.Work;
using IXMETRA;

namespace Dravonix.View
{
  /// <summary>
  /// Interaction logic for StdParamControl.xaml
  /// </summary>
  public partial class StdParamControl : UserControl
  {
    #region initialization

    public StdParamControl()
    {
      InitializeComponent();
      InitBaud();
      InitDataBits();
      InitParity();
      InitStopBits();
      InitHeadingType();
    }

    void InitHeadingType()
    {
      SelectionHolder.SetSelections(comboBoxHeadingType, typeof(HeadingType));
    }
    void InitBaud()
    {
      // Offers every baud-rate value except b230400.
      SelectionHolder.SetSelectionsExcept(comboBoxBaud, typeof(IOSystemBaudRates), "b", "", IOSystemBaudRates.b230400);
    }
    void InitDataBits()
    {
      // Excludes d5 and d6, so only the other data-bit values can be chosen.
      SelectionHolder.SetSelectionsExcept(comboBoxDataBits, typeof(IOSystemDataBits), "d", "", IOSystemDataBits.d5, IOSystemDataBits.d6);
    }
    void InitStopBits()
    {
      SelectionHolder.SetSelections(comboBoxStopBits, typeof(IOSystemStopBits));
    }
    void InitParity()
    {
      SelectionHolder.SetSelections(comboBoxParity, typeof(IOSystemParity));
    }

    public void SetPorts(IArray<IOSystemPortInfo> ports)
    {
      // Clearing first makes each call replace the port list rather than add to it.
      comboBoxCOMPort.Items.Clear();
      foreach (IOSystemPortInfo port in ports)
      {
        if (port.IsAvailable)
        {
          SelectionHolder.AddSelector(comboBoxCOMPort, port.Name, port.Name);
        }
        else
        {
          // A port that is not available still appears, as a disabled "(in use)" entry, so the
          // user sees it but cannot select it. Unlike available ports, it is added directly
          // instead of through SelectionHolder.
          ComboBoxItem item = new ComboBoxItem();
          item.Content = string.Format("{0} (in use)", port.Name);
          item.IsEnabled = false;
          comboBoxCOMPort.Items.Add(item);
        }
      }
    }

    #endregion
  }
}
