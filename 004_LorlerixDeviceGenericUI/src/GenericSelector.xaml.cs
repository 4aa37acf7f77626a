/*
 * A selector that shows two values side by side: the current value reported by a device and the
 * value the user has picked in `dataSelector`. `Initialise` provides the choices, an optional map
 * from value to display text, and the starting value. `UpdateReceived` moves the current value
 * when a matching key comes back. `ValueSelected` sends the pick to `SelectionChanged` subscribers
 * and marks `currentValue` as updating until the current value catches up with the pick.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Lorlerix.Utils;

namespace Lorlerix.Device.Generic.UI
{
    /// <summary>
    /// Interaction logic for GenericSelector.xaml
    /// </summary>
    public partial class GenericSelector : UserControl, INotifyPropertyChanged
    {
        public delegate void SelectionChangedHandler(object sender, KVPair<string, object> selection);
        public event SelectionChangedHandler SelectionChanged;

        /// <summary>
        /// Each change to the collection passed to `Initialise` calls `Initialise` again.
        /// </summary>
        ObservableCollection<KVPair<string, object>> data = new ObservableCollection<KVPair<string, object>>();
        /// <summary>
        /// When this map is not null, every value in `data` must be one of its keys, because both
        /// display properties look values up with the indexer.
        /// </summary>
        Dictionary<object, string> details = new Dictionary<object, string>();
        KVPair<string, object> current = new KVPair<string, object>();
        /// <summary>
        /// This stays null until the first `Initialise`, then takes the initial value. Later
        /// re-initialisations keep the user's pick.
        /// </summary>
        KVPair<string, object> selected = null;
        public GenericSelector()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            dataSelector.SelectionChanged += dataSelector_SelectionChanged;
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            dataSelector.SelectionChanged -= dataSelector_SelectionChanged;
        }

        public void Initialise(ObservableCollection<KVPair<string, object>> data, Dictionary<object, string> details, KVPair<string, object> initial)
        {
            this.details = details;

            // The handler is moved from the old collection to the new one, so changes are only
            // watched on the collection now in use.
            this.data.CollectionChanged -= data_CollectionChanged;
            data.CollectionChanged += data_CollectionChanged;

            this.data = data;
            this.current = initial;
            if (selected == null)
                selected = initial;
            // If `initial` is not in the list, `IndexOf` passes -1.
            dataSelector.LoadItems(data, data.IndexOf(initial));
            this.DataContext = this;

            Refresh();
        }


        /// <summary>
        /// Keys that match no item are ignored. The updating indicator clears only when the
        /// reported key equals the key that was sent.
        /// </summary>
        public void UpdateReceived(string newValue)
        {
            KVPair<string, object> newCurrent = null;
            foreach (var item in data)
            {
                if (item.Key == newValue)
                {
                    newCurrent = item;
                    break;
                }
            }
            if (newCurrent != null)
            {
                if (currentValue.IsUpdating)
                {
                    currentValue.IsUpdating = !(newValue == selected.Key);
                }
                current = newCurrent;
                Refresh();
            }
        }

        public KVPair<string, object> Current
        {
            get { return current; }
        }
        public KVPair<string, object> Selected
        {
            get { return selected; }
        }

        public int SelectedIndex
        {
            get { return dataSelector.SelectedIndex; }
        }

        public string CurrentDisplay
        {
            get
            {
                // With no details map, the key itself is shown.
                return details == null ? current.Key : details[current.Value];
            }
        }
        public string SelectedDisplay
        {
            get
            {
                return details == null ? selected.Key  : details[selected.Value] ;
            }
        }

        public bool SelectEnabled
        {
            get
            {
                // Select is offered only when both values exist and their keys differ.
                return selected != null && current != null && current.Key != selected.Key;
            }
        }

        private void Refresh()
        {
            RaisePropertyChanged("CurrentDisplay");
            RaisePropertyChanged("SelectedDisplay");
            RaisePropertyChanged("SelectEnabled");
        }

        private void dataSelector_SelectionChanged(object sender, KVPair<string, object> newSelection)
        {
            selected = newSelection;
            Refresh();
        }

        private void data_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            Initialise(data, details, current);
        }

        private void ValueSelected(object sender, RoutedEventArgs e)
        {
            if (SelectionChanged != null)
            {
                // The updating flag is set only when someone is listening, because without a
                // listener the value is never sent.
                currentValue.IsUpdating = true;
                SelectionChanged(this, selected);
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }


    }
}
