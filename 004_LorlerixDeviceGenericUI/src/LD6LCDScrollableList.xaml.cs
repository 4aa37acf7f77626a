using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace Lorlerix.Device.Generic.UI
{
    /// <summary>
    /// Interaction logic for LD6LCDScrollableList.xaml
    /// </summary>
    public partial class LD6LCDScrollableList : UserControl
    {
        #region Private Members

        /// <summary>
        /// Together with SPEED_RATIO this sets how far and how long a flick glides: stop time is
        /// speed / DECELERATION.
        /// </summary>
        private const double DECELERATION = 980.0; // m/s^2
        private const double SPEED_RATIO = 0.5;
        /// <summary>
        /// Flick speeds above this, in units per second, are clamped.
        /// </summary>
        private const double MAX_VELOCITY = 2500.0;
        private const double MIN_DISTANCE = 0.0;
        /// <summary>
        /// Only presses released within 0.4 s glide; slower drags stop where released.
        /// </summary>
        private const double TIME_THRESHOLD = 0.4;

        /// <summary>
        /// Coordinate of where the drag initially began.
        /// </summary>
        private Point mouseDragStartPoint;

        private DateTime mouseDownTime;

        /// <summary>
        ///Coordinate of where the scroll was when the drag began
        /// </summary>
        private Point scrollStartOffset;
        #endregion

        #region  Dependency Properties

        /// <summary>
        /// ScrollViewer.VerticalOffset is read-only and cannot be animated. This property is
        /// animated instead, and it forwards each value to the viewer.
        /// </summary>
        public static readonly DependencyProperty ScrollOffsetProperty =
DependencyProperty.Register("ScrollOffset", typeof(double), typeof(LD6LCDScrollableList), new UIPropertyMetadata(ScrollOffsetValueChanged));

        public double ScrollOffset
        {
            get
            {
                return (double)GetValue(ScrollOffsetProperty);
            }
            set
            {
                SetValue(ScrollOffsetProperty, value);
            }
        }

        /// <summary>
        /// Runs for every animation frame, as well as for direct sets.
        /// </summary>
        private static void ScrollOffsetValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            LD6LCDScrollableList simpleList = (LD6LCDScrollableList)d;
            simpleList.myScrollViewer.ScrollToVerticalOffset((double)e.NewValue);
        }

        #endregion
        public LD6LCDScrollableList()
        {
            InitializeComponent();
        }

        public void UpdateItemList(ObservableCollection<string> items)
        {
            // Clearing first forces the ListView to rebuild even when the same collection instance
            // is passed again.
            listItems.ItemsSource = null;
            listItems.ItemsSource = items;
        }

        #region Utility Methods

        /// <summary>
        /// Example: 100 units in 0.1 s gives a speed of 1000. The stop time is 1000/980*0.5 ≈ 0.51
        /// s and the glide is 1000²/1960*0.5 ≈ 255 units.
        /// </summary>
        private void Scroll(double startY, double endY, DateTime startTime, DateTime endTime)
        {
            // Compute the distance travelled along the ListView
            double duration = endTime.Subtract(startTime).TotalSeconds;
            if (duration < TIME_THRESHOLD)
            {
                double distance = Math.Max(Math.Abs(endY - startY), MIN_DISTANCE);
                // Compute the speed
                double speed = (distance == 0.0) ? 0.0 : distance / duration;
                // Ensure the speed is not too ridiculously fast, and clamp it at the max speed.
                speed = Math.Min(MAX_VELOCITY, speed);
                // Find whether the user wants to scroll up or down.
                int direction = 1;
                // Moving the finger down lowers the offset, so the content keeps following the
                // finger.
                if (endY > startY)
                {
                    direction = -1;
                }

                // Find out how long it will take to decelerate to 0m/s
                double decelerationTime = speed / DECELERATION * SPEED_RATIO;
                // Find out the distance travelled during this time
                double decelerationDistance = ((speed * speed) / (2.0 * DECELERATION)) * SPEED_RATIO;

                // Create the new animation to slow the speed to 0m/s
                DoubleAnimation animation = new DoubleAnimation();
                // Start where the scrollview is now.
                animation.From = myScrollViewer.VerticalOffset;
                // Start slowing down from there.
                animation.To = (myScrollViewer.VerticalOffset + (decelerationDistance * direction));
                // How fast should we decelerate?
                animation.DecelerationRatio = 0.9;
                // A SpeedRatio of 0.5 plays the animation at half speed, doubling its wall-clock
                // length.
                animation.SpeedRatio = SPEED_RATIO;
                // How much time do we have to decelerate to 0?
                animation.Duration = new Duration(TimeSpan.FromSeconds(decelerationTime));

                // Start the slowdown
                this.BeginAnimation(ScrollOffsetProperty, animation);
            }
        }

        #endregion
        #region Overloaded Event Handlers
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            // record the point where the mouse was clicked
            mouseDragStartPoint = e.GetPosition(this);
            // Start time for the flick speed that Scroll computes on release.
            mouseDownTime = DateTime.Now;

            // Stop any glide still running so it does not move the viewer during the drag.
            double currentOffset = myScrollViewer.VerticalOffset;
            this.BeginAnimation(ScrollOffsetProperty, null);
            myScrollViewer.ScrollToVerticalOffset(currentOffset);

            // record the current scroll position
            scrollStartOffset.X = myScrollViewer.HorizontalOffset;
            scrollStartOffset.Y = myScrollViewer.VerticalOffset;

            // Set the cursor to a "Scrolling" cursor only if needed
            this.Cursor = (myScrollViewer.ExtentWidth > myScrollViewer.ViewportWidth ||
                myScrollViewer.ExtentHeight > myScrollViewer.ViewportHeight) ?
                Cursors.ScrollAll : Cursors.Arrow;

            // Capture the mouse so we can finish scrolling even if the user drags outside our control
            this.CaptureMouse();

            // Handling the preview event lets the drag begin before the ListView processes the
            // press.
            base.OnPreviewMouseDown(e);
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            if (this.IsMouseCaptured)
            {
                Point currentPoint = e.GetPosition(this);

                // Both branches equal start minus current on each axis. Start Y 200 and current Y
                // 150 give +50, so the offset grows by 50 and the content moves up with the
                // finger.
                Point delta = new Point(
                    (currentPoint.X > mouseDragStartPoint.X) ? -(currentPoint.X - mouseDragStartPoint.X) : mouseDragStartPoint.X - currentPoint.X,
                    (currentPoint.Y > mouseDragStartPoint.Y) ? -(currentPoint.Y - mouseDragStartPoint.Y) : mouseDragStartPoint.Y - currentPoint.Y
                    );

                myScrollViewer.ScrollToHorizontalOffset(scrollStartOffset.X + delta.X);
                myScrollViewer.ScrollToVerticalOffset(scrollStartOffset.Y + delta.Y);
            }

            base.OnPreviewMouseMove(e);
        }

        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            if (this.IsMouseCaptured)
            {
                this.Cursor = Cursors.Arrow;
                this.ReleaseMouseCapture();
            }

            // Only the vertical axis glides; a horizontal drag stops where it is released.
            Scroll(mouseDragStartPoint.Y,
                   e.GetPosition(this).Y,
                   mouseDownTime,
                   DateTime.Now);

            base.OnPreviewMouseUp(e);
        }
        #endregion
        
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
