/*
 * A touch-screen editor for a dotted address or subnet mask that changes one digit at a time. Each
 * octet is held as a three-character zero-padded string, and a cursor (octet number plus position
 * 0-2) picks the digit being edited. The `IPAddress` setter must run first: it fills the octets
 * and loads the digit wheel. The next and previous buttons move the cursor and reload the wheel.
 * Picking a digit on the wheel rewrites the octet, checks the address or mask, and raises
 * `IPAddressChanged`.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
namespace Lorlerix.Device.Generic.UI
{
    /// <summary>
    /// Interaction logic for EditIPAddress.xaml
    /// </summary>
    public partial class EditIPAddress : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised after every digit change, whether or not the new value passed the check.
        /// </summary>
        public EventHandler<EventArgs> IPAddressChanged;

        string title = "";
        /// <summary>
        /// Built only by `SetIsSubnetMask`; it stays null for plain addresses.
        /// </summary>
        Regex subnetMaskRE = null;
        bool isSubnetMask = false;
        /// <summary>
        /// Each entry is zero-padded to three characters, for example "001", so digit positions 0-2
        /// always exist.
        /// </summary>
        string[] octets;
        /// <summary>
        /// The cursor is the pair of this field and `currentOctetPosition`, which runs from 0
        /// (hundreds) to 2 (units).
        /// </summary>
        int currentOctetNumber = 0;
        int currentOctetPosition = 0;

        public EditIPAddress()
        {
            InitializeComponent();
            DataContext = this;
        }

        public void SetIsSubnetMask()
        {
            // After this call, digit changes are checked against the mask pattern instead of the
            // address ranges.
            isSubnetMask = true;
            string b = "(255|254|252|248|240|224|192|128|0{1,3})";
            string c = @"(255\.)";
            subnetMaskRE = new Regex(@"^((" + c + @"{3}" + b + @")|(" + c + @"{2}" + b + @"\.0{1,3})|(" + c + b + @"(\.0{1,3}){2})|(" + b + "(\\.0{1,3}){3}))$");
        }
        public string Title
        {
            get { return title; }
            set
            {
                title = value;
                RaisePropertyChanged("Title");
            }
        }

        public string IPAddress
        {
            get
            {
                string ip = "";
                for (int i = 0; i < octets.GetLength(0); i++)
                {
                    if (i > 0)
                        ip += ".";
                    string seg = octets[i].TrimStart(new char[] { '0' });
                    ip += seg.Length > 0 ? seg : "0";
                }
                return ip;
            }
            set
            {
                // The cursor is not reset here, so it must still point inside the new octets.
                octets = value.Split(new char[] { '.' });
                for (int i = 0; i < octets.GetLength(0); i++)
                {
                    octets[i] = octets[i].PadLeft(3, '0');
                }
                loadDigits(CurrentDigit);
                NotifyChanges();
            }
        }

        /// <summary>
        /// These three properties split the padded text around the cursor for display. For octets
        /// "192","168","001","005" with the cursor at (1,1), they give "192.1", "6" and
        /// "8.001.005".
        /// </summary>
        public string LeftDigits
        {
            get
            {
                string digits = "";
                for (int i = 0; i < currentOctetNumber; i++)
                {
                    digits = digits + octets[i] + ".";
                }
                digits = digits + octets[currentOctetNumber].Substring(0, currentOctetPosition);
                return digits;
            }
        }

        public string CurrentDigit
        {
            get
            {
                return octets[currentOctetNumber].Substring(currentOctetPosition, 1);
            }
        }

        public string RightDigits
        {
            get
            {
                string digits = "";
                if (currentOctetPosition < 2)
                {
                    digits = octets[currentOctetNumber].Substring(currentOctetPosition + 1);
                }
                for (int i = currentOctetNumber + 1; i < octets.GetLength(0); i++)
                {
                    digits = digits + "." + octets[i];
                }
                return digits;
            }
        }

        public bool NextEnabled
        {
            get
            {
                // This is false only at the last digit of the last octet.
                return currentOctetPosition < 2 || currentOctetNumber < octets.GetLength(0) - 1;
            }
        }

        public bool PrevEnabled
        {
            get
            {
                return currentOctetNumber > 0 || currentOctetPosition > 0;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            NotifyChanges();
        }

        private void digits_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (digits.SelectedItem != null)
            {
                var octetStr = octets[currentOctetNumber];
                // Insert pushes the old digit one place right and Remove deletes it, so the picked
                // digit replaces it. For "192" at position 1 with "5": "1592" becomes "152".
                octetStr = octetStr.Insert(currentOctetPosition, digits.SelectedItem.Name);
                octetStr = octetStr.Remove(currentOctetPosition + 1, 1);
                octets[currentOctetNumber] = octetStr;
                if (!isSubnetMask)
                {
                    // The zero-padded octet parses as a plain number, so "056" gives 56.
                    int val = int.Parse(octets[currentOctetNumber]);
                    if (currentOctetNumber == 0 && val == 127)
                    {
                        errorMessage.Content = "Cannot use 127";
                        errorMessage.Visibility = Visibility.Visible;
                    }
                    else if ((currentOctetNumber == 0 && (val == 0 || val > 223)))
                    {
                        errorMessage.Content = "Valid range is 1-223";
                        errorMessage.Visibility = Visibility.Visible;
                    }
                    else if ((currentOctetNumber == 3 && (val == 0)))
                    {
                        errorMessage.Content = "Valid range is 1-255";
                        errorMessage.Visibility = Visibility.Visible;
                    }
                    else if (val > 255)
                    {
                        errorMessage.Content = "Valid range is 0-255";
                        errorMessage.Visibility = Visibility.Visible;
                    }
                    else
                        errorMessage.Visibility = Visibility.Hidden;
                }
                else if (!(subnetMaskRE.IsMatch(String.Join(".", octets))))
                {
                    errorMessage.Content = "Invalid Mask";
                    errorMessage.Visibility = Visibility.Visible;
                }
                else errorMessage.Visibility = Visibility.Hidden;
                RaisePropertyChanged("CurrentDigit");
                if (IPAddressChanged != null)
                {
                    IPAddressChanged(this, new EventArgs());
                }
            }
        }

        private void NotifyChanges()
        {
            // The wheel is set to the digit under the cursor before the bound texts refresh.
            digits.SelectValue(CurrentDigit);
            RaisePropertyChanged("LeftDigits");
            RaisePropertyChanged("CurrentDigit");
            RaisePropertyChanged("RightDigits");
            RaisePropertyChanged("NextEnabled");
            RaisePropertyChanged("PrevEnabled");
        }

        private void nextButton_Click(object sender, RoutedEventArgs e)
        {
            if (!NextEnabled)
                return;
            currentOctetPosition++;
            if (currentOctetPosition > 2)
            {
                currentOctetPosition = 0;
                currentOctetNumber++;
            }
            loadDigits(CurrentDigit);
            NotifyChanges();
        }

        private void prevButton_Click(object sender, RoutedEventArgs e)
        {
            if (!PrevEnabled)
                return;
            currentOctetPosition--;
            if (currentOctetPosition < 0)
            {
                currentOctetPosition = 2;
                currentOctetNumber--;
            }
            loadDigits(CurrentDigit);
            NotifyChanges();
        }

        private void loadDigits(string selectedDigit)
        {
            // `val` is not used below.
            int val = int.Parse(octets[currentOctetNumber]);
            int count = 10;
            // The hundreds digit is offered only 0-2, because an octet cannot go past 2xx. Other
            // positions get 0-9.
            if (currentOctetPosition == 0)
                count = 3;
            ObservableCollection<TextWheelItem> digits = new ObservableCollection<TextWheelItem>();
            for (int i = 0; i < count; i++)
            {
                digits.Add(new TextWheelItem(i.ToString(), i));
            }
            this.digits.loadList(digits, selectedDigit);
        }


        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
