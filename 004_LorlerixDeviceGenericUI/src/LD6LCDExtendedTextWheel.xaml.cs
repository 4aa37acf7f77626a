/*
 * Builds a row of text wheel columns and lets the user step through one column's items at a time.
 * Each column has a bold header label and a value label. initialiseExtendedTextWheel must run
 * first: it sizes every per-column array and adds the labels to the header and container panels.
 * loadList or replaceList then copies a column's items and start index, and initialiseItemList
 * builds a window of previous, current and next items, showing the selected one in the value
 * label. The up and down buttons move the selection in the active column with wrap-around and
 * raise SelectionChanged, while the next button moves the highlight to the following column.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Lorlerix.API;
using Lorlerix.API.Device;
using Lorlerix.API.Logging;
using Lorlerix.LD6.Infrastructure;
using System.Collections.Generic;

namespace Lorlerix.Device.Generic.UI
{ 
    public partial class LD6LCDExtendedTextWheel : UserControl
    {
        /// <summary>
        /// Default width, in WPF device-independent units, given to both labels of every column;
        /// resetWidth can change it per column.
        /// </summary>
        private const int rowWidth = 100;
            
        /// <summary>
        /// Index of the active column: the up and down buttons act on it, and its header is drawn
        /// with the selection brushes.
        /// </summary>
        private int selectedListIndex = 0;
        /// <summary>
        /// Column count set by initialiseExtendedTextWheel; the bounds checks on column indices
        /// compare against it.
        /// </summary>
        private int listNumber;
        /// <summary>
        /// One header label per column, showing the label text passed to loadList or replaceList.
        /// </summary>
        private LD6LCDLabel[] headerBoxArray;
        /// <summary>
        /// One value label per column, showing the Name of that column's selected item.
        /// </summary>
        private LD6LCDLabel[] textBoxArray;
        /// <summary>
        /// One ListBox per column, holding the window of up to three items built by
        /// initialiseItemList. It is not added to any panel here, and the up and down buttons check
        /// whether it is empty.
        /// </summary>
        private ListBox[] charListArray;
        /// <summary>
        /// loadList stores each column's list at its own index, so columns may be loaded in any
        /// order. replaceList overwrites in place.
        /// </summary>
        private List<ObservableCollection<TextWheelItem>> listItemArray;
        /// <summary>
        /// Zero-based selected index into each column's stored list; the buttons and
        /// GetCurrentValue read it, and initialiseItemList is given it to build the window.
        /// </summary>
        private int[] selectedListItems;

        /// <summary>
        /// Declared as a public delegate field rather than an event, so assigning it with =
        /// replaces any handler already attached; ListIndex in the arguments is the column that
        /// changed.
        /// </summary>
        public EventHandler<LD6LCDExtendedTextWheelSelectionChangedEventArgs> SelectionChanged;

        public LD6LCDExtendedTextWheel()
        {
            InitializeComponent();
        }

        public void initialiseExtendedTextWheel(int number)
        {
            // The font size is whatever MillimeterToPixelConverter returns for 3.5, cast to
            // double; the labels inherit it because FontSize is an inherited WPF property.
            MillimeterToPixelConverter millimeterToPixelConverter = new MillimeterToPixelConverter();

            double fontSize = (double)millimeterToPixelConverter.Convert(3.5, typeof(double),
                new object(), System.Globalization.CultureInfo.CurrentUICulture);

            this.FontSize = fontSize;

            // A negative count skips all setup, leaving the arrays null and listNumber unchanged.
            if (number >= 0)
            {
                headerBoxArray = new LD6LCDLabel[number];
                textBoxArray = new LD6LCDLabel[number];
                charListArray = new ListBox[number];

                // Only the capacity is set, and the list starts with no entries; this is why
                // loadList pads it before storing a column.
                listItemArray = new List<ObservableCollection<TextWheelItem>>(number);

                selectedListItems = new int[number];
                
                listNumber = number;

                for (int i = 0; i < number; i++)
                {
                    headerBoxArray[i] = new LD6LCDLabel();
                    headerBoxArray[i].Width = rowWidth;
                    headerBoxArray[i].IsEnabled = false;
                    headerBoxArray[i].BorderBrush = ResourceBrush("GenericBorder1Brush");
                    headerBoxArray[i].BorderThickness = new Thickness(1, 0, 0, 0);
                    // Column 0 starts highlighted, matching selectedListIndex being set to 0
                    // below; SetActiveList uses the same brush keys later.
                    headerBoxArray[i].Foreground = ResourceBrush((0==i) ? "CurrentSelectionBrush" : "WheelForegroundBrush");
                    headerBoxArray[i].Background = ResourceBrush((0 == i) ? "WheelSelectedBackgroundBrush" : "WheelBackgroundBrush");
                    headerBoxArray[i].FontWeight = FontWeights.Bold;
                    headerBoxArray[i].VerticalAlignment = VerticalAlignment.Stretch;
                    headerBoxArray[i].VerticalContentAlignment = VerticalAlignment.Center;
                    headerBoxArray[i].Content = "";
                    headerBoxArray[i].HorizontalAlignment = HorizontalAlignment.Center;
                    headerBoxArray[i].HorizontalContentAlignment = HorizontalAlignment.Center;

                    // header and container are panels from the XAML, and columns appear in index
                    // order because labels are appended in this loop.
                    header.Children.Add(headerBoxArray[i]);

                    textBoxArray[i] = new LD6LCDLabel();
                    textBoxArray[i].Width = rowWidth;
                    textBoxArray[i].IsEnabled = false;
                    textBoxArray[i].BorderBrush = ResourceBrush("GenericBorder1Brush");
                    textBoxArray[i].BorderThickness = new Thickness(1, 1, 0, 0);
                    textBoxArray[i].Foreground = ResourceBrush("WheelForegroundBrush");
                    textBoxArray[i].Background = ResourceBrush("WheelBackgroundBrush");
                    textBoxArray[i].FontWeight = FontWeights.Normal;
                    textBoxArray[i].VerticalAlignment = VerticalAlignment.Stretch;
                    textBoxArray[i].VerticalContentAlignment = VerticalAlignment.Center;
                    textBoxArray[i].Content = "";
                    textBoxArray[i].HorizontalAlignment = HorizontalAlignment.Center;
                    textBoxArray[i].HorizontalContentAlignment = HorizontalAlignment.Center;

                    container.Children.Add(textBoxArray[i]);

                    selectedListItems[i] = 0;

                    // This ListBox only holds the item window for this column; nothing here places
                    // it in the visual tree.
                    charListArray[i] = new ListBox();
                }

                selectedListIndex = 0;
            }
        }
        #region Dual Purpose - Please check the uses you are performing before modifying.
        /// <summary>
        /// Keeps header and value label of one column the same width; positions outside 0 to
        /// listNumber-1 are ignored.
        /// </summary>
        public void resetWidth(int newWidth, int position)
        {
            if (position > -1 && position < listNumber)
            {
                headerBoxArray[position].Width = newWidth;
                textBoxArray[position].Width = newWidth;
            }
        }
       
        #endregion
        /// <summary>
        /// Drops only the stored lists. Labels, windows and selected indices are left as they are,
        /// so loadList has to be called again for every column.
        /// </summary>
        public void ClearLists()
        {
            // The count drops to 0, so the next loadList pads with nulls again up to the column it
            // stores.
            listItemArray.Clear();
        }

        public void SetActiveList(int index)
        {
            try
            {
                // Indices at or past listNumber wrap to column 0, which is how btn_next_Click
                // cycles from the last column back to the first.
                selectedListIndex = index;
                if (selectedListIndex >= listNumber)
                {
                    selectedListIndex = 0;
                }

                // Every header is repainted: the active one gets the selection brushes, the rest
                // the normal wheel brushes.
                for (int i = 0; i < listNumber; i++)
                {
                    if (i == selectedListIndex)
                    {
                        headerBoxArray[i].Foreground = ResourceBrush("CurrentSelectionBrush");
                        headerBoxArray[i].Background = ResourceBrush("WheelSelectedBackgroundBrush");
                    }
                    else
                    {
                        headerBoxArray[i].Foreground = ResourceBrush("WheelForegroundBrush");
                        headerBoxArray[i].Background = ResourceBrush("WheelBackgroundBrush");
                    }
                }
            }
            catch (Exception exp)
            {
                // Exceptions are logged to EventLogger and not rethrown, so the caller gets no
                // failure signal.
                EventReport errorReport = new EventReport("Caught Exception", EventType.Error, "System", exp.ToString());
                EventLogger.TheEventLog.Add(errorReport);
            }
        }

        public void loadList(ObservableCollection<TextWheelItem> list, int initialItemIndex, int listIndex, string label)
        {
            int listCount = list.Count;

            // Out-of-range column indices are ignored without any logging.
            if (listIndex > -1 && listIndex < listNumber)
            {
                // A start index past the end falls back to the first item: with 3 items and
                // initialItemIndex 5, the column opens on item 0.
                if (initialItemIndex >= list.Count)
                {
                    initialItemIndex = 0;
                }

                headerBoxArray[listIndex].Content = label;

                charListArray[listIndex].Items.Clear();

                // The items are copied into a new collection, so later additions or removals in
                // the caller's list do not reach the wheel; the item objects themselves are
                // shared.
                ObservableCollection<TextWheelItem> itemList = new ObservableCollection<TextWheelItem>();

                for (int i = 0; i < list.Count; i++)
                {
                    itemList.Add(list[i]);
                }
                // Example: loading column 2 first into an empty list adds null entries 0, 1 and 2,
                // and entry 2 is then overwritten with the items.
                while (listItemArray.Count <= listIndex)
                    listItemArray.Add(null);
                listItemArray[listIndex] = itemList;

                // The start index is stored before the window is built, so the buttons and
                // GetCurrentValue later read the same selection that the window shows.
                selectedListItems[listIndex] = initialItemIndex;

                initialiseItemList(initialItemIndex, listIndex);
            }
        }

        public void replaceList(ObservableCollection<TextWheelItem> list, int initialItemIndex, int listIndex, string label)
        {
            int listCount = list.Count;

            // Same steps as loadList, except that nothing is padded: the column's entry must
            // already exist in listItemArray.
            if (listIndex > -1 && listIndex < listNumber)
            {
                if (initialItemIndex >= list.Count)
                {
                    initialItemIndex = 0;
                }

                headerBoxArray[listIndex].Content = label;

                charListArray[listIndex].Items.Clear();

                ObservableCollection<TextWheelItem> itemList = new ObservableCollection<TextWheelItem>();
                
                for(int i = 0; i < list.Count; i++)
                {
                    itemList.Add(list[i]);
                }
                listItemArray[listIndex] = itemList;

                selectedListItems[listIndex] = initialItemIndex;

                initialiseItemList(initialItemIndex, listIndex);
            }
        }

        private Brush ResourceBrush(string resourceName)
        {
            
            // Brushes are looked up by key in the application-wide resource dictionary, so the
            // host application supplies every key used here.
            return (Brush)Application.Current.Resources[resourceName];
        }

        private void btn_up_Click(object sender, RoutedEventArgs e)
        {

            // Nothing happens while the active column's window is empty, which is the case until a
            // non-empty list is loaded into it.
            if (!charListArray[selectedListIndex].Items.IsEmpty)
            {
                try
                {
                    selectedListItems[selectedListIndex] = selectedListItems[selectedListIndex] + 1;
                    
                    // Stepping past the last item wraps to the first: with 3 items, index 2
                    // becomes 3 and then 0.
                    if (selectedListItems[selectedListIndex] >= listItemArray[selectedListIndex].Count)
                    {
                        selectedListItems[selectedListIndex] = 0;
                    }

                    initialiseItemList(selectedListItems[selectedListIndex], selectedListIndex);
                    
                    // The event fires only after the window and value label show the new item, so
                    // handlers calling GetCurrentValue see the updated selection.
                    if (SelectionChanged != null)
                    {
                        LD6LCDExtendedTextWheelSelectionChangedEventArgs args = new LD6LCDExtendedTextWheelSelectionChangedEventArgs();
                        args.ListIndex = selectedListIndex;
                        SelectionChanged(this, args);
                    }
                }
                catch (Exception exp)
                {
                    EventReport errorReport = new EventReport("Caught Exception", EventType.Error, "System", exp.ToString());
                    EventLogger.TheEventLog.Add(errorReport);
                }
            }
        }

        private void btn_down_Click(object sender, RoutedEventArgs e)
        {
            if (!charListArray[selectedListIndex].Items.IsEmpty)
            {
                try
                {
                    selectedListItems[selectedListIndex] = selectedListItems[selectedListIndex] - 1;
                    // Stepping before the first item wraps to the last: with 3 items, index 0
                    // becomes -1 and then 2.
                    if (selectedListItems[selectedListIndex] < 0)
                    {
                        selectedListItems[selectedListIndex] = listItemArray[selectedListIndex].Count - 1;
                    }

                    initialiseItemList(selectedListItems[selectedListIndex], selectedListIndex);
                    if (SelectionChanged != null)
                    {
                        LD6LCDExtendedTextWheelSelectionChangedEventArgs args = new LD6LCDExtendedTextWheelSelectionChangedEventArgs();
                        args.ListIndex = selectedListIndex;
                        SelectionChanged(this, args);
                    }
                }
                catch (Exception exp)
                {
                    EventReport errorReport = new EventReport("Caught Exception", EventType.Error, "System", exp.ToString());
                    EventLogger.TheEventLog.Add(errorReport);
                }
            }

        }

        private void btn_next_Click(object sender, RoutedEventArgs e)
        {
            // Past the last column, SetActiveList wraps back to column 0.
            SetActiveList( selectedListIndex + 1);
        }

        /// <summary>
        /// Fills one column's ListBox with the previous, selected and next items, wrapping at both
        /// ends, and writes the Name of the item at window position 1 to the value label. With two
        /// or more items, position 1 holds the selected item.
        /// </summary>
        public void initialiseItemList(
            int selectedItemIndex,
            int listIndex)
        {
            try
            {
                // A null or empty stored list leaves the window empty and the value label showing
                // whatever it showed before.
                charListArray[listIndex].Items.Clear();

                // A single item has no neighbours, so the window holds just that item at position
                // 0.
                if (listItemArray[listIndex] != null && listItemArray[listIndex].Count == 1)
                {
                    charListArray[listIndex].Items.Add(listItemArray[listIndex][0]);

                    textBoxArray[listIndex].Content = ((TextWheelItem)(charListArray[listIndex].Items.GetItemAt(0))).Name.ToString();
                }

                if (listItemArray[listIndex] != null && listItemArray[listIndex].Count == 2)
                {
                    // With two items the other one is the neighbour on both sides, so only one is
                    // added: selected 0 gives the window [1, 0], selected 1 gives [0, 1].
                    if (selectedItemIndex == 0)
                    {
                        charListArray[listIndex].Items.Add(listItemArray[listIndex][1]);
                        charListArray[listIndex].Items.Add(listItemArray[listIndex][0]);
                    }
                    else
                    {
                        charListArray[listIndex].Items.Add(listItemArray[listIndex][0]);
                        charListArray[listIndex].Items.Add(listItemArray[listIndex][1]);
                    }

                    textBoxArray[listIndex].Content = ((TextWheelItem)(charListArray[listIndex].Items.GetItemAt(1))).Name.ToString();
                }

                if (listItemArray[listIndex] != null && listItemArray[listIndex].Count > 2)
                {
                    // Example with 5 items: selected 0 gives [4, 0, 1], selected 4 gives [3, 4,
                    // 0], selected 2 gives [1, 2, 3].
                    if (selectedItemIndex == 0)
                    {
                        charListArray[listIndex].Items.Add(listItemArray[listIndex][listItemArray[listIndex].Count - 1]);
                        charListArray[listIndex].Items.Add(listItemArray[listIndex][0]);
                        charListArray[listIndex].Items.Add(listItemArray[listIndex][1]);
                    }
                    else if (selectedItemIndex == (listItemArray[listIndex].Count - 1))
                    {
                        charListArray[listIndex].Items.Add(listItemArray[listIndex][selectedItemIndex - 1]);
                        charListArray[listIndex].Items.Add(listItemArray[listIndex][(selectedItemIndex)]);
                        charListArray[listIndex].Items.Add(listItemArray[listIndex][0]);
                    }
                    else
                    {
                        charListArray[listIndex].Items.Add(listItemArray[listIndex][selectedItemIndex - 1]);
                        charListArray[listIndex].Items.Add(listItemArray[listIndex][(selectedItemIndex)]);
                        charListArray[listIndex].Items.Add(listItemArray[listIndex][(selectedItemIndex + 1)]);
                    }

                    textBoxArray[listIndex].Content = ((TextWheelItem)(charListArray[listIndex].Items.GetItemAt(1))).Name.ToString();
                }
            }

            catch (Exception exp)
            {
                // Errors are logged instead of thrown, and the window may be left partly filled.
                EventReport errorReport = new EventReport("Caught Exception", EventType.Error, "System", exp.ToString());
                EventLogger.TheEventLog.Add(errorReport);
            }
        }
        #region Properties
        public int SelectedElement
        {
            get 
            {
                // Reported one-based: the first item of the active column gives 1.
                return selectedListItems[selectedListIndex] +1;
            }
            
        }
        /// <summary>
        /// An in-range position reads from the stored list. Any other value falls back to the
        /// selected item of the active column, or null when its window is empty.
        /// </summary>
        public TextWheelItem GetCurrentValue(int position)
        {
            if (position > -1 && position < listNumber)
            {
                // An empty stored list yields null instead of indexing into it.
                return listItemArray[position].Count > 0 ? listItemArray[position][selectedListItems[position]] : null;
            }
            else{
             // This fallback tests the window rather than the stored list to decide whether to
             // return null.
             return charListArray[selectedListIndex].Items.IsEmpty ? null : listItemArray[selectedListIndex][selectedListItems[selectedListIndex]];
            }
           
        }
        #endregion
        #region Debug simplifiers
        //Debug simplifiers

        [Conditional("DEBUG")]
        private void DebugNumber(int num)
        {
            // Conditional("DEBUG") removes every call to this method from non-DEBUG builds; in
            // DEBUG it shows a message box when the count is zero or negative.
            if (num <= 0)
            {
                string message;
                message = "Empty textwheel initialised!";
                System.Windows.Forms.MessageBox.Show(message);
            }
        }

        /// <summary>
        /// Also DEBUG-only, and it shows its message unconditionally, so the caller decides when a
        /// list counts as empty.
        /// </summary>
        [Conditional("DEBUG")]
        private void DebugList()
        {
            string message;
            message = "List is empty!";
            System.Windows.Forms.MessageBox.Show(message);
        }
        #endregion
    }
}
