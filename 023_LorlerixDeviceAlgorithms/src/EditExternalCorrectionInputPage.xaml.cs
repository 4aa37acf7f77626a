/*
 * Builds a settings page that lists each enabled external correction input (1 to 3) on a text
 * wheel, with a checkmark when that input's stream type is externalAt1sec. The constructor fills
 * the wheel from the shared Algorithms instance and records which inputs exist in the hasExt
 * flags. The toggle button and the two bulk buttons each ask for confirmation, write the new
 * stream type, call ReloadIniFile, and then update the checkmarks. SetButtonStates runs after
 * every such change to refresh the toggle label and the bulk buttons.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Lorlerix.API.Logging;
using Lorlerix.Device.Generic.UI;
using Lorlerix.LD6.Infrastructure;

namespace Lorlerix.Device.Algorithms
{
    /// <summary>
    /// Interaction logic for EditExternalCorrectionInputPage.xaml
    /// </summary>
    public partial class EditExternalCorrectionInputPage : StaticLD6LCDWindow
    {

        #region privates

        /// <summary>
        /// Item names must end in the input's digit, because the click and selection handlers
        /// recover the input number from the name's last character.
        /// </summary>
        private const String cExt1 = "External 1";
        private const String cExt2 = "External 2";
        private const String cExt3 = "External 3";
        private const String cLorlerix = "Lorlerix";
        private const String cThirdParty = "3rd party";

        #endregion

        #region Public Members

        public Lorlerix.LD6.Infrastructure.Navigation nav;

        private Algorithms algorithms;

        /// <summary>
        /// Set only in populateList, once per constructor call, and never cleared; the bulk update
        /// writes only to inputs flagged here.
        /// </summary>
        private Boolean hasExt1, hasExt2, hasExt3;

        #endregion

        /// <summary>
        /// Initializes a new instance of the EditExternalCorrectionInputPage class.
        /// </summary>
        public EditExternalCorrectionInputPage()

        {
            InitializeComponent();

            algorithms = Algorithms.Instance;

            // Binds the page's data container to the same instance that the handlers read and
            // write.
            DataContainer.DataContext = algorithms;

            var nameValuePairs = populateList();
            this.input.loadList(nameValuePairs, 0);
            SetButtonStates();
        }

        /// <summary>
        /// Displays all enabled external correction inputs on the TextWheel
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<TextWheelItem> populateList()
        {

            // On any exception the error is logged and null is returned instead of a list.
            try
            {
                var nvList = new System.Collections.ObjectModel.ObservableCollection<TextWheelItem>();

                if (algorithms.GetXRTCMEnabled(1))
                {
                    TextWheelItem item = new TextWheelItem(cExt1);

                    XRTCMType type = algorithms.GetXRTCMStreamType(1);
                    // The checkmark means the stream type is externalAt1sec; any other type leaves
                    // it unchecked.
                    item.IsSelectedItem = type == XRTCMType.externalAt1sec;
                    item.ShowCheckboxIcon = true;


                    nvList.Add(item);
                    hasExt1 = true;
                }
                if (algorithms.GetXRTCMEnabled(2))
                {
                    TextWheelItem item = new TextWheelItem(cExt2);

                    XRTCMType type = algorithms.GetXRTCMStreamType(2);
                    item.IsSelectedItem = type == XRTCMType.externalAt1sec;
                    item.ShowCheckboxIcon = true;

                    nvList.Add(item);
                    hasExt2 = true;
                }
                if (algorithms.GetXRTCMEnabled(3))
                {
                    TextWheelItem item = new TextWheelItem(cExt3);

                    XRTCMType type = algorithms.GetXRTCMStreamType(3);
                    item.IsSelectedItem = type == XRTCMType.externalAt1sec;
                    item.ShowCheckboxIcon = true;

                    nvList.Add(item);
                    hasExt3 = true;
                }

                return nvList;
            }
            catch (Exception ex)
            {
                EventReport er = new EventReport("Caught Exception", EventType.Error, "Algorithms", ex.ToString());
                EventLogger.TheEventLog.Add(er);
            }
            return null;
        }

        private void SetButtonStates()
        {
            // With an empty list, allSelected stays true and anySelected stays false, so both bulk
            // buttons end up disabled.
            Boolean anySelected = false, allSelected = true;

            foreach (TextWheelItem item in input.ItemList)
            {
                Boolean state = item.IsSelectedItem;
                anySelected = anySelected || state;
                allSelected = allSelected && state;

                if (item == input.SelectedItem)
                {
                    // The label follows the checkmark of the wheel's current item: checked shows
                    // the third-party text, unchecked shows the Lorlerix text.
                    btnEnable.Content = state ? cThirdParty : cLorlerix;
                }
            }

            // Disabled once every item is checked, because its handler checks every item; the
            // other bulk button clears them and is enabled only while at least one item is
            // checked.
            btnAllLorlerix.IsEnabled = !allSelected;
            btnAllExternal.IsEnabled = anySelected;
        }

        /// <summary>
        /// Updates the page numbering to show where we are in the menu structure
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Adds the page index and "-E: " in front of the title text from XAML; for example,
            // index 4 gives "4-E: " followed by that title.
            this.title.Content = PageIndex + "-E: " + this.title.Content;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).Close();
        }

        private void Insert_Click(object sender, RoutedEventArgs e)
        {
            DialogPage dp = new DialogPage("This change requires a restart of the algorithm engine and may lead to a loss of position data.");
            dp.ShowDialog();

            // DialogResult is a nullable bool, so a dialog closed without an explicit answer
            // counts as a refusal.
            if (dp.DialogResult == true)
            {
                TextWheelItem twi = input.SelectedItem;
                // Subtracting 48, the code of '0', turns the last digit into a number: "External
                // 2" ends in '2' (50), which gives input 2.
                int myInput = twi.Name[twi.Name.Length - 1] - 48;
                XRTCMType currentType = algorithms.GetXRTCMStreamType(myInput);

                // Only intertialAt1sec switches to externalAt1sec; externalAt1sec or any other
                // type switches to intertialAt1sec.
                XRTCMType nextType = currentType == XRTCMType.intertialAt1sec ? XRTCMType.externalAt1sec : XRTCMType.intertialAt1sec;

                // The checkmark changes before SetButtonStates runs, so the toggle label and the
                // bulk buttons reflect the new type.
                twi.IsSelectedItem = nextType == XRTCMType.externalAt1sec;
                algorithms.SetXRTCMStreamType(myInput, nextType);

                algorithms.ReloadIniFile();

                SetButtonStates();
            }
        }

        private void btnUpdateAll_Click(object sender, RoutedEventArgs e)
        {

            Boolean setLorlerix = sender == btnAllLorlerix;
            // The "All Lorlerix" button sets externalAt1sec and checks every item, so the checkbox
            // state here matches the single-input toggle.
            XRTCMType nextType = setLorlerix ? XRTCMType.externalAt1sec : XRTCMType.intertialAt1sec;

            DialogPage dp = new DialogPage("This change requires a restart of the algorithm engine and may lead to a loss of position data.");
            dp.ShowDialog();

            // Nothing is written unless the user confirms.
            if (dp.DialogResult != true)
            {
                return;
            }

            if(hasExt1)
            {
                algorithms.SetXRTCMStreamType(1, nextType);
            }
            if (hasExt2)
            {
                algorithms.SetXRTCMStreamType(2, nextType);
            }
            if (hasExt3)
            {
                algorithms.SetXRTCMStreamType(3, nextType);
            }

            algorithms.ReloadIniFile();

            // Checkmarks are set directly rather than re-read, so they match nextType for every
            // listed input.
            for (int i=0; i < input.ItemList.Count; i++)
            {
                input.ItemList[i].IsSelectedItem = setLorlerix;
            }

            SetButtonStates();

        }

        private void input_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            LD6LCDTextWheel textWheel = (LD6LCDTextWheel)sender;

            TextWheelItem twi = textWheel.SelectedItem;
            // This local int hides the wheel field of the same name for the rest of the method.
            int input = twi.Name[twi.Name.Length - 1] - 48;

            // The label comes from the stored stream type, not from the item's checkmark.
            bool state = algorithms.GetXRTCMStreamType(input) == XRTCMType.externalAt1sec;

            btnEnable.Content = state ? cThirdParty : cLorlerix;
        }
    }
}
