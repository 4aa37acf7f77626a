//Ignore Spelling: Subslot Subtype ld

using System;
using System.Windows;
using System.Windows.Controls;
using Lorlerix.LD6.Infrastructure;
using Lorlerix.API.Logging;

namespace Lorlerix.Device.Generic.UI
{
                    
    
    #region LD6LCDTextBox

    /// <summary>
    /// Implements a TextBox for the LD6 LCD console.
    /// </summary>
    public class LD6LCDTextBox : TextBox
    {
        #region Construction

        /// <summary>
        /// Default constructor.
        /// </summary>
        public LD6LCDTextBox()
        {
            // This uses the same 3.5 conversion as the labels and text blocks, so console text
            // stays one size.
            MillimeterToPixelConverter millimeterToPixelConverter =
                new MillimeterToPixelConverter();
            double fontsize =
                (double)millimeterToPixelConverter.Convert(3.5, typeof(double),
                new Object(), System.Globalization.CultureInfo.CurrentUICulture);
            FontSize = fontsize;
        }
        /// <summary>
        /// Constructs an LD6LCDTextBox with the specified textual content.
        /// </summary>
        /// <param name="text">The textual content of the LD6LCDTextBox.</param>
        public LD6LCDTextBox(String text)
            :this()
        {
            // The text is set after this(), so the font size is already in place.
            Text = text;
        }

        #endregion
    }
    #endregion


}
