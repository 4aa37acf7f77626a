/*
 * A user control that loads its XAML, then sets Width and Height to the MillimeterToPixelConverter
 * result for 15, so unlike a minimum size it stays square at exactly that size.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Lorlerix.LD6.Infrastructure;


namespace Lorlerix.Device.Generic.UI
{
    public partial class HomeButton : UserControl
    {

        public HomeButton()
        {
            InitializeComponent();
            MillimeterToPixelConverter millimeterToPixelConverter = new MillimeterToPixelConverter();
            double size = (double)millimeterToPixelConverter.Convert(15, typeof(double), new Object(), System.Globalization.CultureInfo.CurrentUICulture);
            this.Width = size;
            this.Height = size;
        }
    }
}
