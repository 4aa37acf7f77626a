/*
 * A toggle button that loads its XAML, then passes 15 through MillimeterToPixelConverter and uses
 * the result as both MinWidth and MinHeight, so it is square at least that large but may still
 * grow with its layout.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Lorlerix.LD6.Infrastructure;

namespace Lorlerix.Device.Generic.UI
{
    public partial class DayNightModeButton : System.Windows.Controls.Primitives.ToggleButton
    {
        public DayNightModeButton()
        {
            InitializeComponent();
            MillimeterToPixelConverter millimeterToPixelConverter = new MillimeterToPixelConverter();
            double size = (double)millimeterToPixelConverter.Convert(15, typeof(double), new Object(), System.Globalization.CultureInfo.CurrentUICulture);
            this.MinWidth = size;
            this.MinHeight = size;
        }
    }
}
