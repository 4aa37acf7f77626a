/*
 * Spinner over a list of key-value pairs whose selection wraps in both directions, with the up and
 * down labels showing the previous and next keys. LoadItems swaps in the caller's collection and
 * sets the start index. SelectedIndex then normalises any value into range, refreshes the labels
 * and raises SelectionChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using Lorlerix.API.Logging;
using System.ComponentModel;
using Lorlerix.Utils;

namespace Lorlerix.Device.Generic.UI
{    
    /// <summary>
    /// Interaction logic for LD6LCDListSpinner.xaml
    /// </summary>
    public partial class LD6LCDListSpinner : UserControl, INotifyPropertyChanged
    {
        private ObservableCollection<KVPair<string, object>> dataItems = new ObservableCollection<KVPair<string, object>>();

        public LD6LCDListSpinner()
        {
            InitializeComponent();
        }

        public void LoadItems(ObservableCollection<KVPair<string, object>> items)
        {
            LoadItems(items, 0);
        }

        public void LoadItems(ObservableCollection<KVPair<string, object>> items, int initialSelection)
        {
            // The caller's collection itself is kept rather than copied, so later changes to it
            // show up in later reads.
            dataItems = items;

            // With one item or none there is nowhere to move, so both buttons are disabled.
            btn_down.IsEnabled = (items.Count > 1);
            btn_up.IsEnabled = (items.Count > 1);

            // An out-of-range start leaves the previous index, labels and event untouched.
            if (initialSelection >= 0 && initialSelection < dataItems.Count)
            {
                this.SelectedIndex = initialSelection;
            }
        }

        public KVPair<string, Object> Selection
        {
            get
            {
                // sanity check.
                if (selectedIndex >= dataItems.Count)
                {
                    // Null when the index runs past the collection, for example after loading a
                    // shorter list without a valid start index.
                    return null;
                }

                return dataItems[selectedIndex];
            }
        }

        public object SelectedValue
        {
            get
            {
                // sanity check.
                if (selectedIndex >= dataItems.Count) 
                {
                    // Same check as Selection, returning only the pair's Value.
                    return null; 
                }

                return dataItems[selectedIndex].Value;
            }
        }

        public int SelectedIndex
        {
            get
            {
                return selectedIndex;
            }

            set
            {
                if (dataItems.Count == 0)
                {
                    // An empty collection resets to 0 without updating labels or raising the
                    // event.
                    selectedIndex = 0;
                    return;
                }

                // Any integer maps into range: with 5 items, 7 gives 2, and -1 gives -1 % 5 = -1,
                // which becomes 4 below.
                int newSelectedIndex = value % dataItems.Count;

                if (newSelectedIndex < 0) 
                { 
                    newSelectedIndex += dataItems.Count; 
                }

                selectedIndex = newSelectedIndex;

                UpdateLabels();

                if (SelectionChanged != null)
                {
                    SelectionChanged(this, dataItems[selectedIndex]);
                }
            }
            
        }
        private int selectedIndex = 0;

        public delegate void SelectionChangedHandler(object sender, KVPair<string, object> newSelection);

        public event SelectionChangedHandler SelectionChanged;

        /// <summary>
        /// The down label shows the next key and the up label the previous one: with 4 items and
        /// index 0, down shows item 1 and up shows item 3.
        /// </summary>
        private void UpdateLabels()
        {
            // update the label of the next item
            int nextItemIndex = ((this.selectedIndex + 1) % dataItems.Count);

            downLabel.Content = Utils.MakeMultilineLabel<LD6LCDNavLabel>(dataItems[nextItemIndex].Key);

            // update the label of the prev item
            int prevItemIndex = (dataItems.Count + selectedIndex - 1) % dataItems.Count;

            upLabel.Content = Utils.MakeMultilineLabel<LD6LCDNavLabel>(dataItems[prevItemIndex].Key);

        }

        private void btn_down_Click(object sender, RoutedEventArgs e)
        {
            // action down button
			
			try {
					// On an empty collection the modulo by zero throws DivideByZeroException,
					// which is logged instead of propagated.
					SelectedIndex = (this.selectedIndex + 1) % dataItems.Count;
			}
			catch(Exception exception) {
				EventReport errorReport = new EventReport("Caught Exception", EventType.Error, "System", exception.Message);
				EventLogger.TheEventLog.Add(errorReport);
			}
			
        }

        private void btn_up_Click(object sender, RoutedEventArgs e)
        {
            // action up button
			try {
					// Adding Count keeps the left operand non-negative before the modulo, so index
					// 0 steps back to Count - 1.
					SelectedIndex = (dataItems.Count + selectedIndex - 1) % dataItems.Count;
				}
				
				catch(Exception exception) {			
					EventReport errorReport = new EventReport("Caught Exception", EventType.Error, "System", exception.Message);
					EventLogger.TheEventLog.Add(errorReport);
				}
        }
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
