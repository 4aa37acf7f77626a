/*
 * Lets the user choose how many days the logger's rolling interval spans, by reading and writing
 * the RollingIntervalDays node of an XML configuration file. The constructor loads the stored
 * value into currentPeriod, fills the wheel with fixed choices and marks the stored one. Enter
 * re-reads the file, writes the chosen value only when it differs from the file, and saves.
 * currentPeriod decides which wheel item carries the checkbox and whether Enter is enabled.
 * bUpdate starts false for each window and becomes true once a change is written, which keeps the
 * reboot warning visible.
 */
namespace Lorlerix.Device.LD6
{
    using System;
    using System.Collections.ObjectModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media.Animation;

	

	using Lorlerix.Device.Generic.UI;


	/// <summary>
	/// Interaction logic for EditLoggingSettings.xaml
	/// </summary>
	public partial class EditLoggingSettings : StaticLD6LCDWindow
	{
        /// <summary>
        /// Interval in days as last read from or written to the configuration file; enableButtons
        /// compares the wheel selection against it.
        /// </summary>
        int currentPeriod;

        /// <summary>
        /// Set to true when a new value is written and never reset, so the warning stays visible
        /// after later saves in the same window.
        /// </summary>
        bool bUpdate;
		public EditLoggingSettings()
		{
			this.InitializeComponent();

            String Cfgfile = ""; 

            bUpdate = false;

            Cfgfile = "D:\\Lorlerix\\Logging\\Lorlerix.Logger.Service.exe.cfg";

            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            doc.Load(Cfgfile);

            // int.Parse throws if the node text is not an integer, and a missing node makes
            // SelectSingleNode return null, so the property access throws.
            currentPeriod = int.Parse(doc.SelectSingleNode("Settings/RollingIntervalDays").InnerText.ToString());

            period.loadList(populateList(), currentPeriod);


            // UpdateSelection moves the wheel to the stored value before enableButtons compares
            // them, so Enter starts disabled when the two match.
            UpdateSelection();
            enableButtons();
            displayWarningMsg();

      
		}




        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Prefixes the title with the page index, e.g. index '0.18' and title 'Logging' give
            // '0.18-E: Logging'.
            title.Content = PageIndex + "-E: " + title.Content;
        }

        private ObservableCollection<TextWheelItem> populateList()
        {
            ObservableCollection<TextWheelItem> items = new ObservableCollection<TextWheelItem>();

            // Each number is both label and value of its item, so item '7' carries the int 7 that
            // later code casts back.
            foreach (int i in new int[] { 1, 3, 7,14,31 })
            {
                TextWheelItem item = new TextWheelItem(i.ToString(), i);
                items.Add(item);
            }

            return items;
        }



        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).Close();
            return;
        }


        private void Enter_Click(object sender, RoutedEventArgs e)
        {

            TextWheelItem selectedItem = period.SelectedItem;

            string saveFile = "";



            saveFile =  "D:\\Lorlerix\\Logging\\Lorlerix.Logger.Service.exe.cfg";

            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            doc.Load(saveFile);

            // The file is read again at save time, so the comparison is against what is on disk
            // rather than the value loaded when the window opened.
            currentPeriod = int.Parse(doc.SelectSingleNode("Settings/RollingIntervalDays").InnerText.ToString());


            string currentPeriodstring = String.Empty;
            currentPeriodstring = doc.SelectSingleNode("Settings/RollingIntervalDays").InnerText.ToString();

            // Compares text forms: choosing 7 when the file holds '7' skips the update, while
            // stored text ' 7' with spaces would count as different.
            if (((int)selectedItem.Value).ToString() != currentPeriodstring)
            {
                doc.SelectSingleNode("Settings/RollingIntervalDays").InnerText = ((int)selectedItem.Value).ToString();
                bUpdate = true;
                currentPeriod = int.Parse(((int)selectedItem.Value).ToString());
            }

             // The document is saved even when no value changed.
             doc.Save(@saveFile);

             // The checkmarks follow the new currentPeriod, and because the selection now equals
             // it, enableButtons disables Enter.
             UpdateSelection();

             enableButtons();
             displayWarningMsg();
        }



        private void period_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            enableButtons();
        }


        private void enableButtons()
        {
                // Enter is enabled only when the selection differs from currentPeriod; e.g. stored
                // 7 and selected 14 enables it.
                btnEnter.IsEnabled = (int)period.SelectedItem.Value == currentPeriod ? false : true;
        }

        private void UpdateSelection()
        {
            foreach (TextWheelItem item in period.ItemList)
            {
                bool selected = (int)item.Value == currentPeriod;
                item.IsSelectedItem = selected;
                item.ShowCheckboxIcon = selected; // Don't want to show it unless we are selected
            }

            period.SelectValue(currentPeriod.ToString());
        } 


        private void StaticLD6LCDWindow_Unloaded(object sender, RoutedEventArgs e)
        {
        }

    
                private delegate void NoParamDelegate();


   private void displayWarningMsg()
        {

            // Set up the Message



            if (bUpdate)
            {
                warningLine1.Content = "Reboot LD6 required";
                warningLine2.Content = "to apply the new";
                warningLine3.Content = "changes!";

                DisplayWarning = true;
            }

            else
            {
                DisplayWarning = false;
            }

        }

  private bool DisplayWarning
        {
            get { return warningMessage.Visibility == Visibility.Visible; }
            // Hidden rather than Collapsed keeps the panel's layout space while the warning is
            // off.
            set { warningMessage.Visibility = value ? Visibility.Visible : Visibility.Hidden; }
        }

    }
}
