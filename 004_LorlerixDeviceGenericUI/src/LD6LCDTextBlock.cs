using System;
using System.Windows.Controls;
using Lorlerix.LD6.Infrastructure;

namespace Lorlerix.Device.Generic.UI
{
    /// <summary>
    /// Implements a block of text for use in the LD6 LCD console
    /// </summary>
    public class LD6LCDTextBlock : TextBlock
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public LD6LCDTextBlock()
        {
            MillimeterToPixelConverter millimeterToPixelConverter =
                new MillimeterToPixelConverter();
            // This uses the same 3.5 conversion as the labels and text boxes.
            double fontsize =
                (double)millimeterToPixelConverter.Convert(3.5, typeof(double),
                new Object(), System.Globalization.CultureInfo.CurrentUICulture);
            FontSize = fontsize;
        }

        /// <summary>
        /// Constructs an LD6LCDTextBlock with the specified textual content.
        /// </summary>
        /// <param name="content">The textual content of the LD6LCDTextBlock.</param>
        public LD6LCDTextBlock(String content)
            : this()
        {
            // A null content throws NullReferenceException here, because ToString is called on it.
            Inlines.Add(content.ToString());
        }


    }
}
