namespace Lorlerix.Device.Generic.UI
{
    using System.Windows;
    using System.ComponentModel;

    /// <summary>
    /// An Item to Be displayed in the LcdTextWheel
    /// </summary>
    public class TextWheelItem : DependencyObject, INotifyPropertyChanged
    {
        private string theName;

        /// <summary>
        /// Registered without metadata, so all three properties default to false; the constructor
        /// sets IsEnabledItem to true explicitly.
        /// </summary>
        public static DependencyProperty IsSelectedItemProperty =
            DependencyProperty.Register("IsSelectedItem", typeof(bool),
            typeof(TextWheelItem));

        public static DependencyProperty IsEnabledItemProperty =
            DependencyProperty.Register("IsEnabledItem", typeof(bool),
            typeof(TextWheelItem));

        public static DependencyProperty ShowCheckboxIconProperty =
            DependencyProperty.Register("ShowCheckboxIcon", typeof(bool),
            typeof(TextWheelItem));    

        /// <summary>
        /// The display name doubles as the value.
        /// </summary>
        public TextWheelItem(string _name) : this (_name,_name)
            {
            }

        /// <summary>
        /// As a DependencyObject, an item is bound to the thread that created it.
        /// </summary>
        public TextWheelItem(string _name, object _value)
        {
            this.Name = _name;
            this.Value = _value;
            IsSelectedItem = false;
            IsEnabledItem = true;
            ShowCheckboxIcon = false;
        }


        /// <summary>
        /// The name displayed in the textwheel on a single row
        /// </summary>
        public string Name
        {
            get
            {
                return this.theName;
            }
            set
            {
                this.theName = value;
                // Raised on every set, even when the name is unchanged; Value raises no
                // notification.
                RaisePropertyChanged("Name");
            }
        }

        /// <summary>
        /// The value you wish to set/return when this item is selected
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// Gets or sets the IsSelectedItem
        /// </summary>
        public bool IsSelectedItem
        {
            get { return (bool)GetValue(IsSelectedItemProperty); }
            set { SetValue(IsSelectedItemProperty, value); }
        }

        /// <summary>
        /// Gets or sets the IsEnabledItem
        /// </summary>
        public bool IsEnabledItem
        {
            get { return (bool)GetValue(IsEnabledItemProperty); }
            set { SetValue(IsEnabledItemProperty, value); }
        }

        /// <summary>
        /// Gets or sets the ShowCheckboxIcon
        /// </summary>
        public bool ShowCheckboxIcon
        {
            get { return (bool)GetValue(ShowCheckboxIconProperty); }
            set { SetValue(ShowCheckboxIconProperty, value); }
        }

        /// <summary>
        /// Reports only Name changes; the three dependency properties notify through the property
        /// system.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
