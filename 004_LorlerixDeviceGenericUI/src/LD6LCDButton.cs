using System;
using System.Windows.Controls;
using System.Windows;
using Lorlerix.LD6.Infrastructure;

namespace Lorlerix.Device.Generic.UI
{
    /// <summary>
    /// Implements a button on the LD6 LCD console which uses the button colours in a toggling manner.
    /// </summary>
    public class LD6LCDLargeButton : Button
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public LD6LCDLargeButton()
        {
            double actualScreenHeight = SystemParameters.PrimaryScreenHeight;
            double actualScreenWidth = SystemParameters.PrimaryScreenWidth;
            double testScreenHeight = SystemParameters.VirtualScreenHeight;	// Full size, all monitors.
            double testScreenWidth = SystemParameters.VirtualScreenWidth;	// Full size, all monitors.

            MillimeterToPixelConverter millimeterToPixelConverter =
                new MillimeterToPixelConverter();
            // The size is a fixed Width of 22 and Height of 15 after conversion, unlike
            // LD6LCDSmallButton, which sets only minimums.
            double width =
                (double)millimeterToPixelConverter.Convert(22, typeof(double),
                new Object(), System.Globalization.CultureInfo.CurrentUICulture);
            double height =
                (double)millimeterToPixelConverter.Convert(15, typeof(double),
                new Object(), System.Globalization.CultureInfo.CurrentUICulture);
           this.Width = width;
           this.Height = height;
        }
    }


    public class LD6LCDAddInButton : LD6LCDLargeButton
    {
        /// <summary>
        /// This inherits the large button sizing unchanged.
        /// </summary>
        public LD6LCDAddInButton()
            : base()
        {
            // Specifically not defined here to allow customisation of system add-in button defaults.
        }
    }
    /// <summary>
    /// Implements a button on the LD6 LCD console which uses the smaller button colours in a toggling manner.
    /// </summary>
    public class LD6LCDSmallButton : Button
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public LD6LCDSmallButton()
        {
            MillimeterToPixelConverter millimeterToPixelConverter =
                new MillimeterToPixelConverter();
            double size =
                (double)millimeterToPixelConverter.Convert(15, typeof(double),
                new Object(), System.Globalization.CultureInfo.CurrentUICulture);
            // Only minimums are set, so the button can grow with its content. LD6LCDNavButton,
            // used for the wheel's up and down buttons, inherits this sizing.
            MinWidth = size;
            MinHeight = size;
        }
    }

    /// <summary>
    /// Specialisation of LD6LCDSmallButton specialised for use in the navigation controls.
    /// </summary>
    /// <remarks>Standardises the main navigation buttons.</remarks>
    public class LD6LCDNavButton : LD6LCDSmallButton
    {
        /// <summary>
        /// Default Constructor.
        /// </summary>
        public LD6LCDNavButton() : base() { }
    }
}
