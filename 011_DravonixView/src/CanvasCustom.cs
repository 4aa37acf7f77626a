using System.Windows;
using System.Windows.Controls;

namespace Dravonix.View
{
    /// <summary>
    /// Subclasses the standard WPF canvas control to allow us to disable re-arrangement. 
    /// This is needed in the custom bubble plot chart as the size of the displayed image 
    /// is explicitly controlled by setting its width and height in the bubble plot view model. 
    /// If this is not done the layout manager intercepts these setting and resizes the image to fit
    /// its container, rendering the chart useless.
    /// </summary>
    public class CanvasCustom : Canvas
    {
        public CanvasCustom()
        {
            // Normal Canvas behaviour is kept until a caller sets DisableArrange.
            DisableArrange = false;
        }

        /// <summary>
        /// While DisableArrange is set, the base handling of added or removed children is skipped.
        /// </summary>
        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            if (DisableArrange)
            {
                return;
            }
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);
        }

        protected override void OnRender(System.Windows.Media.DrawingContext dc)
        {
            base.OnRender(dc);
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
        }

        /// <summary>
        /// While disabled, children are not arranged again and keep their last positions and sizes.
        /// The canvas still takes the full offered size.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            if (DisableArrange)
            {
                return arrangeSize;
            }
            return base.ArrangeOverride(arrangeSize);
        }

        public bool DisableArrange { get; set; }
    }
}
