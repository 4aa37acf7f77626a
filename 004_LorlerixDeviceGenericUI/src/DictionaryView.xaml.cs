/*
 * Shows up to twenty named values as rows of labels, and binds each row's value label to one of
 * the fixed properties Property0 to Property19 on this control. LoadDictionary records in
 * propertyKeys which data key sits in which slot, then AddStackEntry builds one row per slot. The
 * slot index ties together a row's binding, its getter and its change notices. Getters format the
 * current value through CleanObject and the format dictionary, while setters write the raw value
 * back into the loaded dictionary and raise DictionaryEntryChanged. After values change from
 * outside, callers raise PropertyChanged by key or by slot, or call Refresh, so the bound labels
 * re-read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Lorlerix.API;

namespace Lorlerix.Device.Generic.UI
{
    /// <summary>
    /// Interaction logic for DictionaryView.xaml
    /// </summary>
    public partial class DictionaryView : UserControl, INotifyPropertyChanged
    {
        #region Private Fields
        /// <summary>
        /// Define the number of property's we can use, to support databinding
        /// NOTE: Do not increase this number
        /// </summary>
        private string[] propertyKeys = new string[20];

        /// <summary>
        /// The data to display
        /// </summary>
        private IDictionary<string, object> dataDictionary = new Dictionary<string, object>();

        /// <summary>
        /// The format to apply when doing a ToString on the given data
        /// </summary>
        private IDictionary<string, string> formatDictionary = new Dictionary<string, string>();
        #endregion

        #region Events
        /// <summary>
        /// Signature of DictionaryEntryChanged: the data key of the slot that was written and the
        /// raw value now stored for it.
        /// </summary>
        public delegate void DictionaryEntryChange(string key, object value);
        /// <summary>
        /// Raised by UpdateAndNotify after the new value is already in the data dictionary, so a
        /// handler reading the dictionary sees it; loading data does not raise it.
        /// </summary>
        public event DictionaryEntryChange DictionaryEntryChanged;
        #endregion

        #region Constructor
        public DictionaryView()
        {
            // Builds the XAML content, including dictionaryViewer, the panel that LoadDictionary
            // clears and fills with rows.
            InitializeComponent();
        }
        #endregion

        /// <summary>
        /// When using this control set the required formatting required for each data key
        /// </summary>
        /// <param name="formats"></param>
        public void AddFormats(IDictionary<string, string> formats)
        {
            // Keeps the caller's dictionary itself rather than a copy. CleanObject reads it on
            // every getter call, so formats may be set before or after LoadDictionary and take
            // effect the next time a binding re-reads, for example after Refresh. Keys are data
            // keys and values are .NET format strings such as "0.00".
            formatDictionary = formats;
        }


        /// <summary>
        /// Load the supplied information and layout the control
        /// </summary>
        /// <param name="data">Data to render</param>
        public void LoadDictionary(IDictionary<string, object> data)
        {
            // Rows follow the dictionary's own key enumeration order, and labels show the raw keys
            // with no descriptions or suffixes.
            LoadDictionary(data.Keys, data, null, null);
        }

        public void Refresh()
        {
            // Notices go out for all twenty slots, however many rows the last load created.
            for (int i = 0; i < this.propertyKeys.Length; i++)
            {
                RaisePropertyChanged(i);
            }
        }

        /// <summary>
        /// Load the supplied information and layout the control
        /// </summary>
        /// <param name="displayOrder">Order to render the data</param>
        /// <param name="data">Data to render, should be a completely set collection, if not known expected values should be pre-filled</param>
        /// <param name="keyDescriptions">[Optional] Display names of the entries, keyed by data key</param>
        /// <param name="dataSuffixes">[Optional] Suffixes shown after the values, keyed by data key</param>
        public void LoadDictionary(IEnumerable<string> displayOrder, IDictionary<string, object> data, IDictionary<string, string> keyDescriptions, IDictionary<string, string> dataSuffixes)
        {
            if (displayOrder == null)
            {
                throw new ArgumentNullException("displayOrder", "Must define a display order");
            }
            if (data == null)
            {
                throw new ArgumentNullException("data", "Must define data");
            }

            // The limit is the slot count of propertyKeys, twenty, because each shown key needs
            // its own PropertyN member; for example, 21 entries are rejected before any state
            // changes.
            if (data.Count > propertyKeys.Length)
            {
                throw new ArgumentOutOfRangeException("data", data.Count, "Data must contain no more than " + propertyKeys.Length + " entries");
            }
            // All three lookups are stored before any row is built because AddStackEntry reads
            // them through fields rather than parameters.
            keyDictionary = keyDescriptions;
            dataDictionary = data;
            suffixDictionary = dataSuffixes;
            // Rows from an earlier load are removed, but slots in propertyKeys beyond the new key
            // count keep their old keys.
            dictionaryViewer.Children.Clear();

            int i = 0;
            // The slot number follows display position: the third key in displayOrder goes to slot
            // 2 and is shown through Property2.
            foreach (string key in displayOrder)
            {
                propertyKeys[i] = key;
                // Called after the slot is assigned because AddStackEntry reads the key back from
                // propertyKeys.
                AddStackEntry(i);
                i++;
            }
        }

        /// <summary>
        /// Keys of the loaded data in the dictionary's own order, which can differ from the display
        /// order given to LoadDictionary.
        /// </summary>
        public ICollection<string> DataKeys
        {
            get { return dataDictionary.Keys; }
        }

        private IDictionary<string, string> keyDictionary = null;
        private IDictionary<string, string> suffixDictionary = null;

        /// <summary>
        /// Builds one horizontal row of three labels for the given slot (name, value, suffix, in
        /// that order) and appends it to dictionaryViewer.
        /// </summary>
        private void AddStackEntry(int property)
        {
            string key = propertyKeys[property];
            StackPanel stackRow = new StackPanel();
            stackRow.Orientation = Orientation.Horizontal;

            LD6LCDLabel label1 = new LD6LCDLabel();
            // A description replaces the raw key when one exists, and a colon is appended either
            // way; for example, key "volt" with description "Voltage" shows "Voltage:".
            if (keyDictionary != null && keyDictionary.ContainsKey(key))
            {
                label1.Content = keyDictionary[key] + ":";
            }
            else
            {
                label1.Content = key + ":";
            }
            label1.Foreground = (Brush)Application.Current.Resources["NVPairNameBrush"];
            stackRow.Children.Add(label1);

            LD6LCDLabel label2 = new LD6LCDLabel();
            label2.Foreground = (Brush)Application.Current.Resources["NVPairValueBrush"];
            // Only keys present in the data get a binding, so a key listed in the display order
            // but missing from the data shows its name with an empty value.
            if (dataDictionary != null && dataDictionary.ContainsKey(key))
            {
                // The path names this slot's wrapper property, so slot 4 binds to Property4, whose
                // getter returns the formatted text from CleanObject.
                Binding outputBind = new Binding("Property" + property);
                outputBind.Source = this;
                label2.SetBinding(ContentProperty, outputBind);
            }

            stackRow.Children.Add(label2);
            LD6LCDLabel label3 = new LD6LCDLabel();
            label3.Foreground = (Brush)Application.Current.Resources["NVPairValueBrush"];
            // The suffix label is added to every row so rows keep three columns, but it only gets
            // text when a suffix exists for the key.
            if (suffixDictionary != null && suffixDictionary.ContainsKey(key))
            {
                label3.Content = suffixDictionary[key];
            }

            stackRow.Children.Add(label3);

            dictionaryViewer.Children.Add(stackRow);
        }
        #region Data Wrapper Properties


        /// <summary>
        /// Shared setter body for every PropertyN. It writes the raw value under the slot's key,
        /// which changes the dictionary the caller passed to LoadDictionary, then notifies
        /// DictionaryEntryChanged subscribers. It raises no PropertyChanged, so bound labels update
        /// only when a RaisePropertyChanged or Refresh call follows.
        /// </summary>
        private void UpdateAndNotify(int keyIndex, object value)
        {
            string key = propertyKeys[keyIndex];
            dataDictionary[key] = value;
            if (DictionaryEntryChanged != null)
            {
                DictionaryEntryChanged(key, value);
            }
        }

        /// <summary>
        /// Clean the output of the object using the provided object formats, when the object doesnt
        /// require special formatting its converted by the ToString() function
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        private string CleanObject(int index)
        {
            // Turns the slot's value into display text. When the key has a format, numeric values
            // are formatted with it and any other type falls back to plain ToString, ignoring the
            // format. Without a format, plain ToString is used. A stored null reaches ToString and
            // throws.
            string key = propertyKeys[index];
            if (formatDictionary.ContainsKey(key))
            {
                object current = dataDictionary[key];
                if (current is double)
                {
                    // For example, double 3.14159 with format "0.00" gives "3.14".
                    return ((double)current).ToString(formatDictionary[key]);
                }
                else if (current is float)
                {
                    return ((float)current).ToString(formatDictionary[key]);
                }
                else if (current is decimal)
                {
                    decimal val = (decimal)current;
                    return val.ToString(formatDictionary[key]);
                }
                else if (current is int)
                {
                    // int, short and long are widened to decimal before formatting, so they follow
                    // decimal formatting rules; for example, int 5 with format "0.0" gives "5.0".
                    decimal val = (int)current;
                    return val.ToString(formatDictionary[key]);
                }
                else if (current is short)
                {
                    decimal val = (short)current;
                    return val.ToString(formatDictionary[key]);
                }
                else if (current is long)
                {
                    return ((decimal)(long)current).ToString(formatDictionary[key]);
                }
                else
                {
                    // Non-numeric values such as strings or bools ignore the format string.
                    return current.ToString();
                }
            }
            else
            {
                return dataDictionary[key].ToString();
            }
        }

        /// <summary>
        /// Bindings need one named property per row, hence the twenty fixed wrappers. Each getter
        /// returns text from CleanObject and each setter stores the raw object through
        /// UpdateAndNotify, so reading back a written value yields formatted text, not the object.
        /// </summary>
        public object Property0
        {
            get
            {
                return CleanObject(0);
            }
            set
            {
                UpdateAndNotify(0, value);
            }
        }

        public object Property1
        {
            get
            {
                return CleanObject(1);
            }
            set
            {
                UpdateAndNotify(1, value);
            }
        }

        public object Property2
        {
            get
            {
                return CleanObject(2);
            }
            set
            {
                UpdateAndNotify(2, value);
            }
        }

        public object Property3
        {
            get
            {
                return CleanObject(3);
            }
            set
            {
                UpdateAndNotify(3, value);
            }
        }

        public object Property4
        {
            get
            {
                return CleanObject(4);
            }
            set
            {
                UpdateAndNotify(4, value);
            }
        }

        public object Property5
        {
            get
            {
                return CleanObject(5);
            }
            set
            {
                UpdateAndNotify(5, value);
            }
        }

        public object Property6
        {
            get
            {
                return CleanObject(6);
            }
            set
            {
                UpdateAndNotify(6, value);
            }
        }

        public object Property7
        {
            get
            {
                return CleanObject(7);
            }
            set
            {
                UpdateAndNotify(7, value);
            }
        }

        public object Property8
        {
            get
            {
                return CleanObject(8);
            }
            set
            {
                UpdateAndNotify(8, value);
            }
        }

        public object Property9
        {
            get
            {
                return CleanObject(9);
            }
            set
            {
                UpdateAndNotify(9, value);
            }
        }

        public object Property10
        {
            get
            {
                return CleanObject(10);
            }
            set
            {
                UpdateAndNotify(10, value);
            }
        }

        public object Property11
        {
            get
            {
                return CleanObject(11);
            }
            set
            {
                UpdateAndNotify(11, value);
            }
        }

        public object Property12
        {
            get
            {
                return CleanObject(12);
            }
            set
            {
                UpdateAndNotify(12, value);
            }
        }

        public object Property13
        {
            get
            {
                return CleanObject(13);
            }
            set
            {
                UpdateAndNotify(13, value);
            }
        }

        public object Property14
        {
            get
            {
                return CleanObject(14);
            }
            set
            {
                UpdateAndNotify(14, value);
            }
        }

        public object Property15
        {
            get
            {
                return CleanObject(15);
            }
            set
            {
                UpdateAndNotify(15, value);
            }
        }

        public object Property16
        {
            get
            {
                return CleanObject(16);
            }
            set
            {
                UpdateAndNotify(16, value);
            }
        }

        public object Property17
        {
            get
            {
                return CleanObject(17);
            }
            set
            {
                UpdateAndNotify(17, value);
            }
        }

        public object Property18
        {
            get
            {
                return CleanObject(18);
            }
            set
            {
                UpdateAndNotify(18, value);
            }
        }

        /// <summary>
        /// This is the last slot, and its number is one below the length of propertyKeys because
        /// slot numbers and property names are paired by index.
        /// </summary>
        public object Property19
        {
            get
            {
                return CleanObject(19);
            }
            set
            {
                UpdateAndNotify(19, value);
            }
        }
        #endregion

        #region Interfaces

        /// <summary>
        /// Interface implementation, used for doing two way data-binding
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raise the property changed event
        /// </summary>
        /// <param name="propertyName"></param>
        public void RaisePropertyChanged(string propertyName)
        {
            // Translates a data key to its slot name, so key "temp" loaded into slot 3 raises
            // "Property3". Matching is case-sensitive and only the first matching slot is
            // notified. An unknown key, or no subscribers, raises nothing.
            if (PropertyChanged != null)
            {
                for (int i = 0; i < propertyKeys.Length; i++)
                {
                    if (propertyKeys[i] == propertyName)
                    {
                        this.PropertyChanged(this, new PropertyChangedEventArgs("Property" + i));

                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Raise the property changed event
        /// </summary>
        /// <param name="propertyName"></param>
        public void RaisePropertyChanged(int i)
        {
            if (PropertyChanged != null)
            {
                // The slot number is not checked, so a property name is raised only for values 0
                // to 19.
                this.PropertyChanged(this, new PropertyChangedEventArgs("Property" + i));
            }
        }
        #endregion

    }
}
