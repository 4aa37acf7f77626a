/*
 * A WPF control with no logic of its own; its static constructor points its default style key at
 * its own type.
 */
using System.Windows;
using System.Windows.Controls;

namespace Lorlerix.Device.Topcon112T.Code
{
    public class TopconData : Control
    {
        static TopconData()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TopconData), 
                new FrameworkPropertyMetadata(typeof(TopconData)));
        }

        public TopconData()
            : base()
        {
        }
    }
}
