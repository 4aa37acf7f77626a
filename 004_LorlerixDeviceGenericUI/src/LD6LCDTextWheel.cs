/*
 * Shows a list of TextWheelItem entries as a rotating wheel in the charList ListBox. The chosen
 * entry sits at row 1, with the entry before it above, or at row 0 when there is only one entry.
 * The loadList overloads and AccessCodeChars fill the listItems collection, and initialiseItemList
 * copies it into charList in rotated order so the requested entry lands at row 1. The up and down
 * buttons then rotate charList itself by moving one item between its ends, leaving listItems in
 * its original order. SelectValue drives that rotation to reach a named entry, and DisplayedItem
 * and SelectedItem read the current row back out of charList.
 */
namespace Lorlerix.Device.Generic.UI
{
    using System;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;

    using Lorlerix.API.Logging;
    using Lorlerix.LD6.Infrastructure;

    /// <summary>
    /// Interaction logic for LD6LCDTextWheel.xaml
    /// </summary>
    public partial class LD6LCDTextWheel : UserControl
    {
        double rowHeight;
        public Selector wheelSelector;

        public LD6LCDTextWheel()
        {
            this.InitializeComponent();

            MillimeterToPixelConverter mm = new MillimeterToPixelConverter();
            double buttonSize = (double)mm.Convert(3.5, typeof(double), new object(), System.Globalization.CultureInfo.CurrentUICulture);

            // Button size is 3.5 mm converted to pixels, and a row is one and a half button sizes,
            // so the initial scroll of three quarters of a button equals half a row.
            rowHeight = (buttonSize) * 1.5;
            this.scrollview.ScrollToVerticalOffset(buttonSize *.75);
        }

        public void resetWidth(int newWidth)
        {
            charList.Width = newWidth;
        }
        public void resetWidth(double newWidth)
        {
            charList.Width = newWidth;
        }
      

        /// <summary>
        /// Appends the sixteen digit items to whatever listItems already holds and appends them to
        /// charList without clearing it, so calling it on a loaded wheel adds the items a second
        /// time.
        /// </summary>
        public void loadList()
        {
            this.AccessCodeChars();
        }
        /// <summary>
        /// Source collection read by every method; the loadList overloads store the caller's
        /// collection here by reference, while rotation only reorders charList.
        /// </summary>
        private ObservableCollection<TextWheelItem> listItems = new ObservableCollection<TextWheelItem>();


        public void loadList(ObservableCollection<TextWheelItem> list)
        {
            this.loadList(list, 0);
        }
        /// <summary>
        /// Takes the first item whose Name equals selectedItem; when none matches, SelectedIndex
        /// stays 0 and the wheel opens on the first item.
        /// </summary>
        public void loadList(ObservableCollection<TextWheelItem> list, string selectedItem)
        {
            int index = 0;
            int SelectedIndex = 0;
            foreach (TextWheelItem item in list)
            {
                if (item.Name == selectedItem)
                {
                    SelectedIndex = index;
                    break; 
                }
                index++;
            }
            this.loadList(list, SelectedIndex);
        }
        public void loadList(ObservableCollection<TextWheelItem> list, int selectedIndex)
        {
            // Clearing first matters because initialiseItemList only appends to charList.
            this.charList.Items.Clear();
            this.listItems = list;
            // Only indexes past the end are clamped, to the last item. An empty list gives -1,
            // which does nothing because initialiseItemList skips empty lists. Any index of 0 or
            // below is laid out the same as 0.
            if(selectedIndex >= list.Count)
            {
                selectedIndex = list.Count - 1;
            }
            this.initialiseItemList(selectedIndex);
        }


        [Conditional("DEBUG")]
        private void DebugListCheck()
        {
            if (this.listItems != null)
            {
                int i = this.listItems.Count;
            }
        }



        /// <summary>
        /// Inserts the list of character inputs to the control. Eg: for Access Code
        /// </summary>
        public void AccessCodeChars()
        {
            this.listItems.Add(new TextWheelItem("0"));
            this.listItems.Add(new TextWheelItem("1"));
            this.listItems.Add(new TextWheelItem("2"));
            this.listItems.Add(new TextWheelItem("3"));
            this.listItems.Add(new TextWheelItem("4"));
            this.listItems.Add(new TextWheelItem("5"));
            this.listItems.Add(new TextWheelItem("6"));
            this.listItems.Add(new TextWheelItem("7"));
            this.listItems.Add(new TextWheelItem("8"));
            this.listItems.Add(new TextWheelItem("9"));
            this.listItems.Add(new TextWheelItem("A"));
            this.listItems.Add(new TextWheelItem("B"));
            this.listItems.Add(new TextWheelItem("C"));
            this.listItems.Add(new TextWheelItem("D"));
            this.listItems.Add(new TextWheelItem("E"));
            this.listItems.Add(new TextWheelItem("F"));
            
            // Starting at index 0 puts the last item of listItems in row 0 and its first item in
            // row 1; on an empty collection beforehand that means F above a selected 0.
            this.initialiseItemList(0);
        }

        
        /// <summary>
        /// Called when the down arrow is pressed
        /// Rotates the list by one position or it sets the index
        /// to 0 in the case that there is only 1 item in the ListBox
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">Object</param>
        private void btn_down_Click(object sender, RoutedEventArgs e)
        {
            if (this.charList.Items.Count > 1)
            {
                try
                {
                    // Moving the top row to the bottom shifts every row up one, so re-selecting
                    // row 1 picks the next item in list order. Example: rows F,0,1 with 0 selected
                    // become 0,1,…,F with 1 selected.
                    object temp = this.charList.Items[0];
                    this.charList.Items.RemoveAt(0);
                    this.charList.Items.Add(temp);
                    this.charList.SelectedIndex = 1;
                }
                catch (Exception ex)
                {
                    // Failures are logged as trace events and swallowed, leaving charList as far
                    // as the failed step got.
                    EventLogger.TheEventLog.ReportEvent("System", "Caught Exception", ex.ToString(), EventType.Trace);
                } 
            }
            else
            {
                // With a single item there is nothing to rotate, so that item just stays selected.
                this.charList.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Called when the up arrow is pressed
        /// Rotates the list by one position or it sets the index
        /// to 0 in the case that there is only 1 item in the ListBox
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">Object</param>
        private void btn_up_Click(object sender, RoutedEventArgs e)
        {
            if (this.charList.Items.Count > 1)
            {
                try
                {
                    // Moving the bottom row to the top steps the selection back one item. Example:
                    // rows F,0,1 with 0 selected become E,F,0 with F selected.
                    object temp = this.charList.Items[this.charList.Items.Count - 1];
                    // Moving the selection to row 0 first means the row about to be removed is not
                    // the selected one, since at least two rows exist here.
                    this.charList.SelectedIndex = 0;
                    this.charList.Items.RemoveAt(this.charList.Items.Count - 1);
                    this.charList.Items.Insert(0, temp);
                    this.charList.SelectedIndex = 1;
                }
                catch (Exception ex)
                {
                    EventLogger.TheEventLog.ReportEvent("System", "Caught Exception", ex.ToString(), EventType.Trace);
                } 
            }
            else
            {
                this.charList.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// The Listbox and each ListItem need to be initialized
        /// Adds entire list to the ListBox 
        /// with the selected item in the middle
        /// </summary>
        /// <param name="SelectedIndex">int</param>
        public void initialiseItemList(int SelectedIndex)
        {
            try
            {
                if (this.listItems != null && this.listItems.Count > 0)
                {
                    // min is the item for row 0, the one before the selection, and max is the last
                    // item of the main run.
                    int min = SelectedIndex - 1;
                    int max = (this.listItems.Count) - 1;

                    // When the selection is the first item, nothing comes before it, so the last
                    // item goes into row 0 and is dropped from the end of the main run.
                    if (min < 0)
                    {
                        this.charList.Items.Add(this.listItems[this.listItems.Count - 1]);
                        min = 0;
                        max--;
                    }

                    // The run from min to the end, followed by the wrap from the start up to min,
                    // places every item exactly once. Example with 16 items and SelectedIndex 3:
                    // rows are 2..15 then 0,1, so row 1 holds item 3.
                    for (int i = min; i <= max; i++)
                    {
                        this.charList.Items.Add(this.listItems[i]);
                    }

                    for (int i = 0; i < min; i++)
                    {
                        this.charList.Items.Add(this.listItems[i]);
                    }

                    if (this.listItems.Count == 1)
                    {
                        this.charList.SelectedIndex = 0; // Select the only item
                    }
                    else
                    {
                        // Row 1 is the selected row because row 0 holds the preceding item.
                        this.charList.SelectedIndex = 1;
                    }
                }
            }
            catch (Exception ex)
            {
                EventLogger.TheEventLog.ReportEvent("System", "Caught Exception", ex.ToString(), EventType.Trace);
            }
        }

        public TextWheelItem DisplayedItem
        {
            get
            {
                // Reads the selected row by index. With no selection, SelectedIndex is -1 and the
                // ItemCollection indexer throws instead of returning null.
                return (TextWheelItem)this.charList.Items[this.charList.SelectedIndex];
            }
        }

        public TextWheelItem SelectedItem
        {
            get
            {
                // Unlike DisplayedItem, this returns null when nothing is selected.
                return (TextWheelItem)this.charList.SelectedItem;
            }
        }

        public ObservableCollection<TextWheelItem> ItemList
        {
            get
            {
                return this.listItems;
            }
        }

        public void SelectValue(string value)
        {
            int cycleCount = 0;
            // Presses up at most ItemList.Count times and stops on a match or when nothing is
            // selected. When charList holds exactly the ItemList entries, Count steps make a full
            // turn, so an absent value leaves the wheel where it started.
            while ((cycleCount++ < this.listItems.Count) && (this.SelectedItem != null) && (this.SelectedItem.Name != value))
            {
                this.btn_up_Click(this.btn_up, new RoutedEventArgs());
            }
        }
    }
}
