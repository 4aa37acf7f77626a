//Ignore Spelling: initialise

using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using Lorlerix.LD6.Infrastructure;
using System.Collections.Generic;
using System.Windows.Media.Animation;
using Lorlerix.API.Logging;


namespace Lorlerix.Device.Generic.UI
{
    /// <summary>
    /// Display for text wheels stacked in a single column, each with a header label. The up and down buttons cycle the items of the active list.
    /// </summary>
    public partial class LD6LCDSingleColumnTextWheel : UserControl
    {
        /// <summary>
        /// Index of the row that the up and down buttons act on. SetActiveList sets it, and the
        /// click handlers, SelectedElement and the fallback in GetCurrentValue read it.
        /// </summary>
        private int selectedListIndex;
        /// <summary>
        /// Row count fixed by initialiseSingleColumnExtendedTextWheel. Every row-range check tests
        /// against it, and it stays 0 until that method is called with a non-negative count.
        /// </summary>
        private int listNumber;
        /// <summary>
        /// One header label per row. Its content is the label text passed to loadList or
        /// replaceList, and its colours mark which row is active.
        /// </summary>
        private LD6LCDLabel[] headerBoxArray;
        /// <summary>
        /// One label per row, showing the Name of that row's selected item.
        /// </summary>
        private LD6LCDLabel[] textBoxArray;
        /// <summary>
        /// One ListBox per row, not placed in any panel here. initialiseItemList fills it with the
        /// previous, selected and next items, and the click handlers and GetCurrentValue treat an
        /// empty ListBox as a row with nothing loaded.
        /// </summary>
        private ListBox[] charListArray;
        /// <summary>
        /// Width given to every header and text label when they are created.
        /// </summary>
        private int rowWidth = 411;
        /// <summary>
        /// Per-row copies of the loaded lists, indexed by row. It starts with no entries and grows
        /// only through loadList's padding, so the entry for a row not yet loaded can be null.
        /// </summary>
        private List<ObservableCollection<TextWheelItem>> listItemArray;
        /// <summary>
        /// Zero-based selected item index for each row, kept apart from the ListBox contents and
        /// used to rebuild them.
        /// </summary>
        private int[] selectedListItems;
        /// <summary>
        /// Invoked after an up or down click moves the selection. Because it is a public delegate
        /// field, callers can also assign or invoke it directly.
        /// </summary>
        public EventHandler<LD6LCDSingleColumnTextWheelSelectionChangedEventArgs> SelectionChanged;


        /// <summary>
        /// Only loads the XAML. No rows exist until initialiseSingleColumnExtendedTextWheel runs,
        /// and the other members depend on the arrays it allocates.
        /// </summary>
        public LD6LCDSingleColumnTextWheel()
        {
            InitializeComponent();



        }

        /// <summary>
        /// Creates the header and text labels for the given number of lists
        /// </summary>
        /// <param name="number"></param>
        public void initialiseSingleColumnExtendedTextWheel(int number)
        {

            MillimeterToPixelConverter millimeterToPixelConverter = new MillimeterToPixelConverter();
            double fontsize = (double)millimeterToPixelConverter.Convert(3.5, typeof(double), new Object(), System.Globalization.CultureInfo.CurrentUICulture);
            // The font size is set for the whole control even when number is negative and nothing
            // else gets built.
            FontSize = fontsize;
            
            // A count of zero builds empty arrays, so every later row-range check fails. A
            // negative count skips allocation and leaves the fields as any earlier call set them.
            if(number >= 0)
            {
                headerBoxArray = new LD6LCDLabel[number];
                textBoxArray = new LD6LCDLabel[number];
                charListArray = new ListBox[number];
                // This only reserves capacity and Count stays 0, which is why loadList pads with
                // nulls before it stores a row.
                listItemArray = new List<ObservableCollection<TextWheelItem>>(number);
                selectedListItems = new int[number];
                listNumber = number;

                for (int i = 0; i < number; i++)
                {


                    // Every header starts in the selected colours. SetActiveList later recolours
                    // every header except the active one.
                    headerBoxArray[i] = new LD6LCDLabel();
                    headerBoxArray[i].Width = rowWidth;
                    headerBoxArray[i].IsEnabled = false;
                    headerBoxArray[i].BorderBrush = ResourceBrush("GenericBorder1Brush");
                    headerBoxArray[i].BorderThickness = new Thickness(1, 0, 0, 0);
                    headerBoxArray[i].Foreground = ResourceBrush("CurrentSelectionBrush");
                    headerBoxArray[i].Background = ResourceBrush("WheelSelectedBackgroundBrush");
                    headerBoxArray[i].FontWeight = FontWeights.Bold;
                    headerBoxArray[i].VerticalAlignment = VerticalAlignment.Stretch;
                    headerBoxArray[i].VerticalContentAlignment = VerticalAlignment.Center;
                    headerBoxArray[i].Content = "";
                    headerBoxArray[i].HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                    headerBoxArray[i].HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
                    // Each call appends children to the header and container panels in row order.
                    // Calling it a second time adds a new set after the old ones instead of
                    // replacing them.
                    header.Children.Add((UIElement)headerBoxArray[i]);



           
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
                    textBoxArray[i].HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                    textBoxArray[i].HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
                    container.Children.Add((UIElement)textBoxArray[i]);


                    // The first item stays selected until loadList supplies an initial index.
                    selectedListItems[i] = 0;

               

                    // The ListBox stays empty until a list is loaded into the row, which keeps the
                    // click handlers inactive while this row is active.
                    charListArray[i] = new ListBox();
                }

                // Row 0 becomes active, although all headers keep the selected colours until
                // SetActiveList is called.
                selectedListIndex = 0;
            }

        }

        /// <summary>
        /// Resets the width of the row at the given position
        /// </summary>
        /// <param name="newWidth"></param>
        /// <param name="position"></param>
        public void resetWidth(int newWidth, int position)
        {
            // Any position outside 0..listNumber-1 is ignored, so the call does nothing before
            // initialisation.
            if (position > -1 && position < listNumber)
            {
                

                headerBoxArray[position].Width = 411;
                textBoxArray[position].Width = 411;

            }
        }


        /// <summary>
        /// Used to clear any lists that have been created
        /// </summary>
        public void ClearLists()
        {
            // Only the item lists are dropped, while labels, ListBoxes and selected indexes keep
            // their contents. The next loadList stores its list at its own index again.
            listItemArray.Clear();
        }

        /// <summary>
        /// Active List is list that can be changed in text wheel
        /// </summary>
        /// <param name="index"></param>
        public void SetActiveList(int index)
        {

            try
            {
                // An index at or past listNumber wraps to row 0, e.g. with three rows
                // SetActiveList(3) activates row 0. The index is stored before the loop, so the
                // highlighting follows the wrapped value.
                selectedListIndex = index;
                if (selectedListIndex >= listNumber)
                    selectedListIndex = 0;


                // Every header is recoloured, so only the active row shows the selected brushes
                // and a previously active row loses them. An index below 0 matches no row and
                // leaves none highlighted.
                for (int i = 0; i < listNumber; i++)
                {
                    if (selectedListIndex == i)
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
            catch (Exception e)
            {
                // Any exception, for example from arrays not yet allocated, goes to the event log
                // instead of reaching the caller.
                EventReport jobReport = new EventReport("Caught Exception", EventType.Error, "System", e.ToString());
                EventLogger.TheEventLog.Add(jobReport);

            }
        }


        /// <summary>
        /// Once the list has been initialised and populated, displays list
        /// </summary>
        /// <param name="list"></param>
        /// <param name="initialItemIndex"></param>
        /// <param name="listIndex"></param>
        /// <param name="label"></param>
        public void loadList(ObservableCollection<TextWheelItem> list, int initialItemIndex, int listIndex, string label)
        {
            var itemCount = list.Count;

            // Rows outside 0..listNumber-1 are ignored without any message.
            if (listIndex > -1 && listIndex < listNumber)
            {
                // An initial index past the end falls back to the first item, e.g. index 7 on a
                // five-item list selects item 0. An empty list keeps 0 and leaves the row with
                // nothing to show.
                if (initialItemIndex >= list.Count)
                    initialItemIndex = 0;

                headerBoxArray[listIndex].Content = label;
                charListArray[listIndex].Items.Clear();

                //load the itemList with the defined text wheel items
                ObservableCollection<TextWheelItem> itemList = new ObservableCollection<TextWheelItem>();
                // The wheel keeps its own collection of the same item objects, so later adds or
                // removals in the caller's collection do not change the wheel.
                for (var i = 0; i < list.Count; i++)
                {
                    itemList.Add(list[i]);
                }

                // The copy is stored at listIndex. Entries for rows not yet loaded are filled
                // with null first, so rows may be loaded in any order.
                while (listItemArray.Count <= listIndex)
                    listItemArray.Add(null);
                listItemArray[listIndex] = itemList;
                selectedListItems[listIndex] = initialItemIndex;

                // This must run after the list is stored, because initialiseItemList reads the
                // row's items from listItemArray.
                initialiseItemList(initialItemIndex, listIndex);

            }
        }


        /// <summary>
        /// Used if list needs to be changed in the middle of a selection
        /// </summary>
        /// <param name="list"></param>
        /// <param name="initialItemIndex"></param>
        /// <param name="listIndex"></param>
        /// <param name="label"></param>
        public void replaceList(ObservableCollection<TextWheelItem> list, int initialItemIndex, int listIndex, string label)
        {
            var itemCount = list.Count;

            if (listIndex > -1 && listIndex < listNumber)
            {
                if (initialItemIndex >= list.Count)
                    initialItemIndex = 0;



                headerBoxArray[listIndex].Content = label;
                charListArray[listIndex].Items.Clear();

                //load the itemList with the defined text wheel items
                ObservableCollection<TextWheelItem> itemList = new ObservableCollection<TextWheelItem>();
                for (var i = 0; i < list.Count; i++)
                {
                    itemList.Add(list[i]);
                }

                // Unlike loadList, this does no padding. The row must already have an entry from
                // an earlier loadList since the last ClearLists, or the indexer throws
                // ArgumentOutOfRangeException to the caller.
                listItemArray[listIndex] = itemList;
                // The selection restarts at the given index instead of keeping the old position.
                selectedListItems[listIndex] = initialItemIndex;

                initialiseItemList(initialItemIndex, listIndex);

            }
        }


        /// <summary>
        /// Gets the named brush from the application resources
        /// </summary>
        /// <param name="resourceName"></param>
        /// <returns></returns>
        private System.Windows.Media.Brush ResourceBrush(string resourceName)
        {
            // Looks the key up in the application-wide resources. A missing key gives null, which
            // then sets the target property to null. A resource that is not a Brush throws
            // InvalidCastException.
            return (System.Windows.Media.Brush)Application.Current.Resources[resourceName];
        }


        /// <summary>
        /// Shift the list up by one iemt
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_up_Click(object sender, RoutedEventArgs e)
        {
            // An empty ListBox means the active row has no loaded items, so the click does nothing
            // and raises no event.
            if (!charListArray[selectedListIndex].Items.IsEmpty)
            {
                try
                {
                  
                    // Up moves to the next index and wraps past the end, e.g. with five items,
                    // index 4 becomes 5 and then 0.
                    selectedListItems[selectedListIndex] ++;

                    if (selectedListItems[selectedListIndex] >= listItemArray[selectedListIndex].Count)
                        selectedListItems[selectedListIndex] = 0;

                    // Rebuilds the three-item window and the shown text before listeners are told.
                    initialiseItemList(selectedListItems[selectedListIndex], selectedListIndex);

                    // Listeners receive only the row index and read the new item through
                    // GetCurrentValue or SelectedElement.
                    if (SelectionChanged != null)
                    {
                        LD6LCDSingleColumnTextWheelSelectionChangedEventArgs args = new LD6LCDSingleColumnTextWheelSelectionChangedEventArgs();
                        args.ListIndex = selectedListIndex;
                        SelectionChanged(this, args);
                    }
                }
                catch (Exception ez)
                {
                   // Exceptions are logged and swallowed. An exception thrown by a
                   // SelectionChanged handler also lands here, after the selection has already
                   // moved.
                   EventReport jobReport = new EventReport("Caught Exception", EventType.Error, "System", ez.ToString());
                   EventLogger.TheEventLog.Add(jobReport);
                }
            }
        }

        /// <summary>
        /// Shift the list down one item
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_down_Click(object sender, RoutedEventArgs e)
        {
            if (!charListArray[selectedListIndex].Items.IsEmpty)
            {
                try
                {
                    // Down moves to the previous index and wraps from the start, e.g. with five
                    // items, index 0 becomes -1 and then 4.
                    selectedListItems[selectedListIndex]--;
                    if (selectedListItems[selectedListIndex] < 0)
                        selectedListItems[selectedListIndex] = listItemArray[selectedListIndex].Count - 1;

                    initialiseItemList(selectedListItems[selectedListIndex], selectedListIndex);
                    if (SelectionChanged != null)
                    {
                        LD6LCDSingleColumnTextWheelSelectionChangedEventArgs args = new LD6LCDSingleColumnTextWheelSelectionChangedEventArgs();
                        args.ListIndex = selectedListIndex;
                        SelectionChanged(this, args);
                    }
                }
                catch (Exception ez)
                {
                    EventReport jobReport = new EventReport("Caught Exception", EventType.Error, "System", ez.ToString());
                    EventLogger.TheEventLog.Add(jobReport);
                }
            }
        }


        /// <summary>
        /// Initialise or update the current list
        /// </summary>
        /// <param name="selectedItemIndex"></param>
        /// <param name="listIndex"></param>
        public void initialiseItemList(int selectedItemIndex, int listIndex)
        {
          
                
            // Builds a window of at most three items (previous, selected and next, wrapping at the
            // ends) in the row's ListBox. It then shows the Name of the middle entry in the row's
            // text label. Any exception is logged instead of thrown.
            try {
                
                // Cleared first so that each call replaces the window instead of appending to it.
                charListArray[listIndex].Items.Clear();


                // A null entry (a padded row not yet loaded) or an empty list matches none of the
                // three cases. That leaves the ListBox empty and the text label unchanged.
                if (listItemArray[listIndex] != null && listItemArray[listIndex].Count == 1)
                {

                    charListArray[listIndex].Items.Add(listItemArray[listIndex][0]);
                    // With one item, that item is always the one shown, whatever selectedItemIndex
                    // is.
                    textBoxArray[listIndex].Content =((TextWheelItem)charListArray[listIndex].Items.GetItemAt(0)).Name.ToString();

                        
                }

                if (listItemArray[listIndex] != null && listItemArray[listIndex].Count == 2)
                {

                    // With two items, the selected one is placed second so that reading position 1
                    // always shows it: selection 0 gives [1, 0] and selection 1 gives [0, 1].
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
                    
                    textBoxArray[listIndex].Content = ((TextWheelItem)charListArray[listIndex].Items.GetItemAt(1)).Name.ToString();

                }

                if (listItemArray[listIndex] != null && listItemArray[listIndex].Count > 2)
                {

                    // Selection 0 wraps backward to the last item, e.g. five items give [4, 0, 1].
                    if (selectedItemIndex == 0)
                    {
                        charListArray[listIndex].Items.Add(listItemArray[listIndex][listItemArray[listIndex].Count - 1]);
                        charListArray[listIndex].Items.Add(listItemArray[listIndex][0]);
                        charListArray[listIndex].Items.Add(listItemArray[listIndex][1]);
                    }
                    else if (selectedItemIndex == listItemArray[listIndex].Count-1)
                    {

                        // The last selection wraps forward to item 0, e.g. five items with
                        // selection 4 give [3, 4, 0].
                        charListArray[listIndex].Items.Add(listItemArray[listIndex][selectedItemIndex - 1]);
                        charListArray[listIndex].Items.Add(listItemArray[listIndex][selectedItemIndex]);
                        charListArray[listIndex].Items.Add(listItemArray[listIndex][0]);

                    }
                    else
                    {
                        // Any other selection takes its plain neighbours, e.g. selection 2 gives
                        // [1, 2, 3]. An index outside the list throws here, and the exception is
                        // logged.
                        charListArray[listIndex].Items.Add(listItemArray[listIndex][selectedItemIndex - 1]);
                        charListArray[listIndex].Items.Add(listItemArray[listIndex][selectedItemIndex]);
                        charListArray[listIndex].Items.Add(listItemArray[listIndex][selectedItemIndex + 1]);
                    }

                    // Position 1 holds the selected item in every branch above, so the text label
                    // shows its Name.
                    textBoxArray[listIndex].Content = ((TextWheelItem)charListArray[listIndex].Items.GetItemAt(1)).Name.ToString();
                }


            }
            catch(Exception e)
            {

                EventReport jobReport = new EventReport("Caught Exception", EventType.Error, "System", e.ToString());
                EventLogger.TheEventLog.Add(jobReport);
            }

        }


        /// <summary>
        /// Position of the selected element in the list
        /// </summary>
        public int SelectedElement
        {
            get{
                // Returns the active row's selection counted from 1, e.g. a stored index of 2
                // reads as 3. It needs initialisation with at least one row.
                return selectedListItems[selectedListIndex]+1;        
            }
        }


        /// <summary>
        /// Get the complete object from the current list
        /// </summary>
        /// <returns></returns>
        public TextWheelItem GetCurrentValue(int position)
        {
            // A valid position reads the stored selection directly. Any other position falls back
            // to the active list's selection, or null when its ListBox is empty.
            if (position > -1 && position < listNumber)
                return listItemArray[position].Count > 0 ? listItemArray[position][selectedListItems[position]] : null;

            // For example, GetCurrentValue(-1) while the active row has item 2 selected returns
            // that row's item 2.
            return charListArray[selectedListIndex].Items.IsEmpty ? null : listItemArray[selectedListIndex][selectedListItems[selectedListIndex]];
        }


        /// <summary>
        /// Shows as a messagebox if list is empty
        /// </summary>
        /// <param name="num"></param>
        [Conditional("DEBUG")]
        private void DebugNumber(int num)
        {
            // Only counts of zero or below show the message. Calls to this method are removed from
            // builds that do not define DEBUG.
            if (num <= 0)
            {
                string errMessage = "Empty textwheel initialised!";
                System.Windows.Forms.MessageBox.Show(errMessage);
            }
        }

        /// <summary>
        /// Shows as a messagebox if list is empty
        /// </summary>
        [Conditional("DEBUG")]
        private void DebugList()
        {
            // Shows the message every time it is called. As with DebugNumber, its calls exist only
            // in builds that define DEBUG.
            string errMessage = "List is empty!";
            System.Windows.Forms.MessageBox.Show(errMessage);
        }
    }

    /// <summary>
    /// Tells SelectionChanged listeners which row's selection moved.
    /// </summary>
    public class LD6LCDSingleColumnTextWheelSelectionChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Holds the active row index at the time of the click, which callers can pass to
        /// GetCurrentValue to read the new item.
        /// </summary>
        public int ListIndex { get; set; }
    }
}
