/*
 * Edits a decimal number one digit at a time. The value is held as two digit strings, integerPart
 * and decimalPart, and a cursor (currentPart, currentPosition) picks the digit shown in the digits
 * wheel. Setting Number splits the text and resets the cursor. The next and previous buttons move
 * the cursor across both parts, and loadDigits refills the wheel with the choices for the digit
 * under the cursor. Picking a wheel item overwrites that digit in place, so the digit count does
 * not change. Each edit runs ValidateNewNumber against MinValue and MaxValue, which shows or hides
 * errorMessage, raises NumberValid, and sets the state that NumberIsValid reads.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace Lorlerix.Device.Generic.UI
{
    /// <summary>
    /// Provides an easy way to edit a decimal number, bounded on a
    /// minimum and maximum and set over the number of digits and
    /// decimal places
    /// </summary>
    public partial class EditDecimal : UserControl, INotifyPropertyChanged
    {
        
        /// <summary>
        /// Raised with false or true on every validation, including the ones triggered by the
        /// MinValue, MaxValue and Number setters.
        /// </summary>
        public delegate void NumberValidHandler(bool isValid);
        public event NumberValidHandler NumberValid;
        private string title;
        private string units;
        private decimal minValue;
        private decimal maxValue;
        private bool decimalRestriction;

        private String integerPart;
        private String decimalPart;
        /// <summary>
        /// currentPart is 0 for the integer part and 1 for the decimal part. currentPosition is a
        /// character index within that part's string.
        /// </summary>
        private int currentPart;    //index of part
        private int currentPosition;//position in part

        public EditDecimal()
        {
            title = "";
            units = "";
            // These bounds allow -1 to 9999999 until callers set MinValue and MaxValue.
            minValue = -1;
            maxValue = 9999999;
            InitializeComponent();
            this.DataContext = this;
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

        public string Units
        {
            get { return units; }
            set
            {
                units = value;
                RaisePropertyChanged("Units");
            }
        }

        public decimal MaxValue
        {
            get
            {
                return maxValue;
            }
            set
            {
                // Revalidating here makes the error label follow the new bound at once. Before
                // Number is set, Number reads as "." and the check reports "Number invalid".
                this.maxValue = value;
                ValidateNewNumber();
            }
        }

        public decimal MinValue
        {
            get
            {
                return minValue;
            }
            set
            {
                this.minValue = value;
                ValidateNewNumber();
            }
        }

        public decimal Decimal {
            get {
                //If it's just a point, assume the user didn't enter a number at all
                if (Number == ".") {
                    return new decimal(0);
                } else {
                    // Parses with the invariant culture, so the point is the separator whatever
                    // the current locale.
                    return Decimal.Parse(Number, CultureInfo.InvariantCulture);
                }
            }
        }

        /// <summary>
        /// Write-only and read only by loadDigits, so it affects the wheel from the next cursor
        /// move or Number assignment.
        /// </summary>
        public bool DecimalRestriction
        {
            set
            {
                decimalRestriction = value;
            }
        }

		public string Number 
		{
			get
			{
                return integerPart + "." + decimalPart;
			}
			set
			{
                // Exactly one point is required: "12" or "1.2.3" split into other than two pieces
                // and throw. Each piece needs at least one digit, because CurrentDigit reads one
                // character at the cursor.
                String[] number = value.Split('.');
				if ( number.GetLength( 0 ) != 2 )
				{
					throw new ArgumentException( "Must be a decimal value" );
				}
                integerPart = number[0];
                decimalPart = number[1];
                // The cursor returns to the first integer digit, and the wheel is rebuilt for that
                // digit before validation and notification.
                currentPart = 0;
                currentPosition = 0;
                loadDigits(CurrentDigit);

				ValidateNewNumber();
				NotifyChanges();
			}
		}

        public bool NumberIsValid
        {
            get
            {
                return (errorMessage.Visibility == Visibility.Collapsed);
            }
        }

        /// <summary>
        /// Example for "12.50" with the cursor on the integer digit 2 (part 0, position 1):
        /// LeftDigits is "1", CurrentDigit is "2" and RightDigits is ".50". On the decimal 5 (part
        /// 1, position 0) they are "12.", "5" and "0".
        /// </summary>
        public String LeftDigits
        {
            get
            {
                if (currentPart == 0)
                {
                    return integerPart.Substring(0, currentPosition);
                }
                else
                {
                    return integerPart + "." + decimalPart.Substring(0, currentPosition);
                }
            }
        }

        public String CurrentDigit
        {
            get
            {
                if (currentPart == 0)
                {
                    return integerPart.Substring(currentPosition, 1);
                }
                else
                {
                    return decimalPart.Substring(currentPosition, 1);
                }
            }
        }

        public String RightDigits
        {
            get
            {
                if (currentPart == 0)
                {
                    return integerPart.Substring(currentPosition + 1) + "." + decimalPart;
                }
                else
                {
                    return decimalPart.Substring(currentPosition + 1);
                }

            }
        }

        /// <summary>
        /// Any integer digit can move forward, because the last one steps into the decimal part. In
        /// the decimal part, movement stops at the last digit.
        /// </summary>
        public bool NextEnabled {
            get {
                 return (currentPart==0) || (currentPosition<decimalPart.Length-1);
            }
        }

        /// <summary>
        /// The first decimal digit can step back to the last integer digit. Only the first integer
        /// digit blocks a backward move.
        /// </summary>
        public bool PrevEnabled
        {
            get
            {
                return (currentPart == 1) || (currentPosition > 0);
            }
        }


        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Number has not been assigned yet, so there is no digit to show.
            if (integerPart == null || decimalPart == null)
            {
                return;
            }
            NotifyChanges();
        }


        private void digits_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Insert then Remove replaces exactly one character. With integerPart "12", position 0
            // and item "7", Insert gives "712" and Remove(1,1) gives "72".
            if (digits.SelectedItem != null)
            {
               //update internal values
                if (currentPart == 0)
                {
                    //insert the selected digit
                    String str = integerPart.Insert(currentPosition, digits.SelectedItem.Name);
                    //and remove the digit it replaces
                    integerPart = str.Remove(currentPosition + 1, 1);
                }
                else {
                    //insert the selected digit
                    String str = decimalPart.Insert(currentPosition, digits.SelectedItem.Name);
                    //and remove the digit it replaces
                    decimalPart = str.Remove(currentPosition + 1, 1);
                }
                // Only CurrentDigit is raised, since LeftDigits and RightDigits never contain the
                // digit under the cursor.
                ValidateNewNumber();
                RaisePropertyChanged("CurrentDigit");
            }
        }

        private void ValidateNewNumber()
        {
            // NumberStyles.Number accepts a sign, a point and thousands separators. The bounds are
            // inclusive, so a value equal to MinValue or MaxValue passes.
            string cleanNumber = this.Number;
            bool valid = true;
            decimal parsedValue;
            if (!decimal.TryParse(cleanNumber, NumberStyles.Number, CultureInfo.InvariantCulture, out parsedValue))
            {
                ShowError("Number invalid");
                valid = false;
            }
            else if (parsedValue > maxValue)
            {
                ShowError("Max value: " + this.maxValue.ToString());
                valid = false;
            }else if (parsedValue < minValue)
            {
                ShowError("Min value: " + this.minValue.ToString());
                valid = false;
            }
            if (valid)
                ClearError();
        }

        private void ShowError(string message)
        {
            errorMessage.Content = message;
            errorMessage.Visibility = Visibility.Visible;
            if (NumberValid != null)
                NumberValid(false);
        }
        private void ClearError()
        {
            errorMessage.Visibility = Visibility.Collapsed;
            if (NumberValid != null)
                NumberValid(true);
        }

        private void NotifyChanges()
        {
            // Moves the wheel to the current digit, then refreshes the three display pieces and
            // both button states.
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
            {
                return;
            }
            currentPosition++;
            // Only the integer part wraps forward, because NextEnabled already stops the cursor at
            // the last decimal digit. Example: "12.50" at part 0, position 1 moves to part 1,
            // position 0.
            if (currentPart == 0 && currentPosition>=integerPart.Length)
            {
                currentPosition = 0;
                currentPart = 1;
            }
            loadDigits(CurrentDigit);
            NotifyChanges();
        }

        private void prevButton_Click(object sender, RoutedEventArgs e)
        {
            if (!PrevEnabled)
            {
                return;
            }
            currentPosition--;
            // The position goes negative only when leaving the first decimal digit, because
            // PrevEnabled blocks position 0 of the integer part. The cursor then lands on the last
            // integer digit.
            if (currentPosition < 0)
            {
                currentPosition = integerPart.Length - 1;
                currentPart = 0;
            }
            loadDigits(CurrentDigit);
            NotifyChanges();
        }

        private void loadDigits(String digit)
        {
            ObservableCollection<TextWheelItem> digitList = new ObservableCollection<TextWheelItem>();
            
            // The wheel offers all ten digits, except when DecimalRestriction is on and the cursor
            // sits on the last decimal digit. That digit offers only 0 and 5, so for "3.25" the
            // value moves in steps of 0.05.
            if (!decimalRestriction || currentPart==0 || currentPosition<decimalPart.Length-1) {
                for (int ii = 0; ii < 10; ii++)
                {
                    digitList.Add( new TextWheelItem(ii.ToString(), ii) );
                }
            } else {
                digitList.Add(new TextWheelItem("0", 0));
                digitList.Add(new TextWheelItem("5", 5));
            }
            digits.loadList(digitList, digit);

        }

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
