using System;
using System.Windows;
using System.Windows.Controls;

namespace Lorlerix.Device.Generic.UI
{
    /// <summary>
    /// Wrap panel in which every item takes the size of the largest child along the flow direction.
    /// </summary>
    public class AutosizingWrapPanel : WrapPanel 
	{
        protected override Size MeasureOverride(Size constraint)
        {
          // With no children, ItemWidth and ItemHeight keep their previous values.
          if (this.Children.Count > 0)
          {
            if (this.Orientation == System.Windows.Controls.Orientation.Horizontal)
            {
              // The width of the widest item is assigned to each item.

              double width = 0.0;
              foreach (UIElement child in this.Children)
              {
                // Measure the child.
                child.Measure(constraint);
                Size desiredSize = child.DesiredSize;
                // Infinite or NaN sizes are skipped; if no child gives a finite size, the shared
                // size becomes 0.
                if (!double.IsInfinity(desiredSize.Width) && !double.IsNaN(desiredSize.Width))
                {
                  // Record the max child width.
                  width = Math.Max(width, desiredSize.Width);
                }
              }
              // Assign the width of the widest child to all the children.
              this.ItemWidth = width;
            }
            else
            {
              // The height of the tallest item is assigned to each item.

              double height = 0.0;
              foreach (UIElement child in this.Children)
              {
                // Measure the child.
                child.Measure(constraint);
                Size desiredSize = child.DesiredSize;
                if (!double.IsInfinity(desiredSize.Height) && !double.IsNaN(desiredSize.Height))
                {
                  // Record the max child height.
                  height = Math.Max(height, desiredSize.Height);
                }
              }
              // Assign the height of the tallest child to all the children.
              this.ItemHeight = height;
            }
          }

          // Return the result of the base panel measurement.
          return base.MeasureOverride(constraint);
        }

	}
}
