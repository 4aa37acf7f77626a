/*
 * Lets the user enter a decimal number one digit at a time with a digit wheel. The text is kept in
 * three strings: the confirmed characters to the left, the digit under the wheel, and the
 * remaining characters of a preset value to the right. Assigning Number splits a value into these
 * parts, and the set, back, delete and point buttons move characters between them. NotifyChanges
 * then pushes the parts to the wheel and the bindings. After Number is assigned, after the set,
 * delete and point buttons, and after a limit changes, ValidateNewNumber checks the built number
 * and raises NumberValid.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Lorlerix.Device.Generic.UI
{
    /// <summary>
    /// Interaction logic for EditNumber.xaml
    /// </summary>
    public partial class EditNumber : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised with false each time validation shows an error and with true each time it clears
        /// one, so it can fire repeatedly with the same value.
        /// </summary>
        public delegate void NumberValidHandler(bool isValid);
        public event NumberValidHandler NumberValid;

        private String title = "No";
        private String left = "";
        /// <summary>
        /// Only the first character is used to position the wheel on load, so it is expected to be
        /// a digit.
        /// </summary>
        private String current = "0";
        /// <summary>
        /// Characters of the preset value the cursor has not reached yet; these may begin with the
        /// decimal point.
        /// </summary>
        private String right = "";
        private Decimal maxValue = Decimal.MaxValue;
        private Decimal minValue = 0;
        /// <summary>
        /// Zero turns off the increment check in ValidateNewNumber.
        /// </summary>
        private Decimal increment = 0;
        private String units = "kHz";
        /// <summary>
        /// True once the number contains a point; DecimalEnabled uses it to allow only one.
        /// </summary>
        private Boolean decimalAdded = false;
        /// <summary>
        /// Length of the string last assigned through Number. It is raised to the length of left as
        /// digits are set and lowered by one on each delete. While left is shorter than this, the
        /// cursor is still inside the preset value and MakeNumber counts current and right as part
        /// of the number.
        /// </summary>
        private int editingExisting = 0;

        public EditNumber()
        {
            InitializeComponent();

            // Binds the XAML to this control's own properties, such as LeftDigits and
            // DeleteEnabled.
            this.DataContext = this;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Load list of possible digits:
            ObservableCollection<TextWheelItem> digitlist = new ObservableCollection<TextWheelItem>();
            for ( int i = 0; i < 10; i++ )
            {
                digitlist.Add(new TextWheelItem(i.ToString(), i));
            }
            // Positions the wheel at the current digit's value: for current "7", '7' - '0' gives
            // index 7.
            digits.loadList(digitlist, current[0] - '0');
            NotifyChanges();
        }


        public String Title
        {
            get { return title; }
            set { title = value; }
        }

        public String Units
        {
            get { return units; }
            set { units = value; }
        }

        public Decimal MaxValue
        {
            get { return maxValue; }
            set
            {
                maxValue = value;
                // Revalidates at once, so a limit changed after the number was set updates the
                // error state.
                ValidateNewNumber();
            }
        }

        public Decimal MinValue
        {
            get { return minValue; }
            set
            {
                minValue = value;
                ValidateNewNumber();
            }
        }

        public Decimal Increment
        {
            get { return increment; }
            set
            {
                increment = value;
            }
        }

        public Boolean NumberIsValid
        {
            // Reads the error label's state, so it reflects the last validation rather than the
            // digits as they stand now.
            get { return errorMessage.Visibility == System.Windows.Visibility.Collapsed; }
        }

        public Decimal Number
        {
            get
            {
                String number = MakeNumber();
                // Decimal.Parse throws when the built text isn't a number, where FullNumber falls
                // back to 0.
                return Decimal.Parse(number, CultureInfo.InvariantCulture);
            }
            set
            {
                // When we set, make the combinations:
                String number = value.ToString("f20", CultureInfo.InvariantCulture).Trim(new char[] { '0' });
                // Formatting with 20 decimals and trimming zeros from both ends leaves the
                // significant characters: 12.5 gives "12.5", 100 gives "100.", 0 gives "." and 0.5
                // gives ".5".
                int decimalPos = number.IndexOf('.');
                if ( number.Length == 0 || decimalPos == 0 )
                {
                    // A leading point gets a 0 in front, so "." becomes "0." and ".5" becomes
                    // "0.5".
                    number = number.Insert(0, "0");
                }

                // Drops a point left with no fraction, so "100." becomes "100" and "0." becomes
                // "0".
                number = number.TrimEnd('.');

                left = "";
                // The whole value goes to the right of the cursor, which starts on the first
                // character: for 12.5, current is "1" and right is "2.5".
                current = number.Substring(0, 1);
                right = number.Substring(1);

                decimalAdded = number.Contains(".");

                // For 12.5 this is 4, so all four characters stay part of the number while the
                // user steps through them.
                editingExisting = number.Length;
                ValidateNewNumber();
                NotifyChanges();
            }
        }

        public Decimal FullNumber
        {
            get
            {
                Decimal result = 0;
                // Unlike Number, this always includes the pending digit and the rest of the preset
                // value; text that doesn't parse gives 0.
                Decimal.TryParse(left + current + right, NumberStyles.Number, CultureInfo.InvariantCulture, out result);
                return result;
            }
        }

        private void NotifyChanges()
        {
            // Moves the wheel to the current digit before the bound properties are refreshed.
            digits.SelectValue(current);

            RaisePropertyChanged("FormattedTitle");
            RaisePropertyChanged("LeftDigits");
            RaisePropertyChanged("CurrentDigit");
            RaisePropertyChanged("RightDigits");
            RaisePropertyChanged("DeleteEnabled");
            RaisePropertyChanged("DecimalEnabled");
            RaisePropertyChanged("BackEnabled");
        }

        public String LeftDigits
        {
            get { return left; }
        }

        public String CurrentDigit
        {
            get { return current; }
        }

        public String RightDigits
        {
            get { return right; }
        }

        public Boolean DeleteEnabled
        {
            // Allowed only at the end of the entry, after the preset value has been stepped
            // through, and only when left has something to remove.
            get { return (right.Length == 0 && left.Length > 0) ; }
        }

        public Boolean DecimalEnabled
        {
            // A point can only be added at the end of the entry, and only once.
            get { return (!decimalAdded && right.Length == 0); }
        }

        public Boolean BackEnabled
        {
            get { return left.Length > 0; }
        }

        private String MakeNumber()
        {
            String number = left;
            // Inside the preset value the rest of it counts: left "12.", current "5" and right ""
            // give "12.5". Past it, the digit on the wheel is still pending and only left counts,
            // unless left is empty, in which case the wheel digit alone is the number.
            if (editingExisting > 0 && left.Length < editingExisting)
            {
                number += current + right;
            }
            else if (number.Length == 0)
            {
                number = current;
            }

            return number;
        }

        private void ValidateNewNumber()
        {
            String number = MakeNumber();
            bool isValid = true;

            Decimal value;
            // Checks run in order (parse, maximum, minimum, increment), and only the first failure
            // is shown.
            if ( !Decimal.TryParse(number, NumberStyles.Number, CultureInfo.InvariantCulture, out value) )
            {
                ShowError("Number invalid");
                isValid = false;
            }
            else if ( value > maxValue )
            {
                ShowError("Max value: " + maxValue.ToString());
                isValid = false;
            }
            else if ( value < minValue )
            {
                ShowError("Min value: " + minValue.ToString());
                isValid = false;
            }
            else if ( increment != 0 )
            {
                // The value must be a whole multiple of the increment: with increment 0.5, 12.5
                // gives 25 and passes, while 12.3 gives 24.6 and fails.
                Decimal div = value / increment;
                if (Math.Floor(div) != div)
                {
                    ShowError("Min increment: " + increment);
                    isValid = false;
                }
            }

            if (isValid)
            {
                ClearError();
            }
        }

        private void ShowError(String message)
        {
            errorMessage.Content = message;
            errorMessage.Visibility = System.Windows.Visibility.Visible;

            if (NumberValid != null)
            {
                NumberValid(false);
            }
        }

        private void ClearError()
        {
            errorMessage.Visibility = System.Windows.Visibility.Collapsed;

            if (NumberValid != null)
            {
                NumberValid(true);
            }
        }

        private void setButton_Click(object sender, RoutedEventArgs e)
        {
            // Confirms the wheel's digit and moves the cursor one place right. With 12.5 preset
            // and the wheel on 1, this gives left "1", current "2", right ".5"; setting 2 then
            // passes the point as well, giving left "12.", current "5", right "".
            current = digits.SelectedItem.Name;

            // At the end of the entry a 0 is supplied as the next digit, so the cursor can always
            // move on.
            if (right.Length == 0)
                right = "0";

            left += current;

            // A point in right is carried into left along with the digit, so the cursor never
            // rests on it.
            if (right[0] == '.')
            {
                left += ".";
                current = right.Substring(1, 1);
                if (right.Length > 2)
                {
                    right = right.Substring(2);
                }
                else
                {
                    right = "";
                }
            }
            else
            {
                current = right.Substring(0, 1);
                if (right.Length > 1)
                {
                    right = right.Substring(1);
                }
                else
                {
                    right = "";
                }
            }

            // Grows the count past the preset length as new digits are set, so MakeNumber keeps
            // counting left as the number.
            if (left.Length > editingExisting)
                editingExisting = left.Length;

            ValidateNewNumber();
            NotifyChanges();
        }

        private void backButton_Click(object sender, RoutedEventArgs e)
        {
            // Expects left to be non-empty, as BackEnabled requires. For left "12.", current "5",
            // right "" and editingExisting 4, the point is stepped over, "5" and the point go back
            // to right as ".5", current becomes "2" and left becomes "1".
            int lastPos = left.Length - 1;

            // A trailing point is stepped over together with the digit before it, and decimalAdded
            // is cleared so a point can be added again.
            if (left[lastPos] == '.')
            {
                lastPos--;
                decimalAdded = false;
            }

            // A point with no digit before it is simply removed.
            if (lastPos < 0)
            {
                left = "";
                NotifyChanges();
                return;
            }

            // The digit under the cursor, and any point stepped over, is kept in right only while
            // still inside the original value. Past it, it was a new digit and is discarded.
            if (left.Length < editingExisting)
            {
                right = current + right;
                if (lastPos < left.Length - 1)
                {
                    right = "." + right;
                    decimalAdded = true;
                }
            }

            current = left.Substring(lastPos, 1);
            left = left.Substring(0, lastPos);

            NotifyChanges();
        }

        private void deleteButton_Click(object sender, RoutedEventArgs e)
        {
            String newLeft = left;
            String newCurrent = current;
            String newRight = right;
            bool newDecimal = decimalAdded;

            // Don't actually delete the last digit, just blank it out:
            if (left.Length == 1)
            {
                newLeft = "";
            }
            else
            {
                // The last character of left becomes the cursor digit, stepping over a point and
                // clearing decimalAdded: left "12.5" gives current "5" and left "12.", and left
                // "12." gives current "2" and left "1".
                int lastPos = left.Length - 1;
                if (left[lastPos] == '.')
                {
                    lastPos--;
                    newDecimal = false;
                }

                newCurrent = left.Substring(lastPos, 1);
                newLeft = left.Substring(0, lastPos);
            }

            // Shrinks the tracked length so MakeNumber stops counting the character now under the
            // cursor: with editingExisting 4 and left "12." after the delete, the count becomes 3
            // and the number is "12.".
            editingExisting--;

            decimalAdded = newDecimal;
            left = newLeft;
            current = newCurrent;
            right = newRight;

            ValidateNewNumber();
            NotifyChanges();
        }

        private void decimalButton_Click(object sender, RoutedEventArgs e)
        {
            // Ends the integer part: the point joins left, the wheel restarts at 0 and right is
            // cleared, which DecimalEnabled already requires to be empty.
            left += ".";
            current = "0";
            right = "";
            decimalAdded = true;

            ValidateNewNumber();
            NotifyChanges();
        }


        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(String propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
