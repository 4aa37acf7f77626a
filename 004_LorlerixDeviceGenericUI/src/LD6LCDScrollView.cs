/*
 * A scroll viewer for drag scrolling with hidden scroll bars. Pressing the mouse captures it, and
 * moving while captured shifts the offsets by the drag distance. After every scroll change it
 * recomputes four edge-guide visibilities, each Visible where content lies beyond that edge, and
 * restarts a pulse animation on GuideAnimationSync that a template can bind to. The pulse range
 * comes from GuideAnimationSyncFrom and GuideAnimationSyncTo, read once when the control loads.
 * The cursor shows which axes can scroll and is hidden after a delay through IXMETRA.Timer.UI.
 */
namespace Lorlerix.Device.Generic.UI {
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media.Animation;
    
    
    /// <summary>
    /// LD6LCDScrollView
    /// </summary>
    public class LD6LCDScrollView : System.Windows.Controls.ScrollViewer, System.ComponentModel.INotifyPropertyChanged {
        
        /// <summary>
        /// Pointer position, relative to this control, when the press began; drag distances are
        /// measured from it.
        /// </summary>
        private Point mouseDragStartPoint;
        
        private System.DateTime mouseDownTime;
        
        /// <summary>
        /// Offsets at the time of the press. Each move scrolls relative to these rather than to the
        /// previous move, so the content stays pinned to the pointer for the whole drag.
        /// </summary>
        private Point scrollStartOffset;
        
        /// <summary>
        /// Built once on Loaded and restarted on every guide update; it is null before Loaded.
        /// </summary>
        private System.Windows.Media.Animation.DoubleAnimationUsingKeyFrames guideAnimation;

        /// <summary>
        /// The four guide visibilities are registered without metadata; the constructor gives them
        /// starting values.
        /// </summary>
        public static System.Windows.DependencyProperty LeftGuideVisibilityProperty = System.Windows.DependencyProperty.Register("LeftGuideVisibility", typeof(Visibility), typeof(LD6LCDScrollView));

        public static System.Windows.DependencyProperty RightGuideVisibilityProperty = System.Windows.DependencyProperty.Register("RightGuideVisibility", typeof(Visibility), typeof(LD6LCDScrollView));
        
        public static System.Windows.DependencyProperty TopGuideVisibilityProperty = System.Windows.DependencyProperty.Register("TopGuideVisibility", typeof(Visibility), typeof(LD6LCDScrollView));
        
        public static System.Windows.DependencyProperty BottomGuideVisibilityProperty = System.Windows.DependencyProperty.Register("BottomGuideVisibility", typeof(Visibility), typeof(LD6LCDScrollView));
        
        /// <summary>
        /// Value that the pulse animation drives between the From and To properties below.
        /// </summary>
        public static System.Windows.DependencyProperty GuideAnimationSyncProperty = System.Windows.DependencyProperty.Register("GuideAnimationSync", typeof(double), typeof(LD6LCDScrollView));
        
        public static System.Windows.DependencyProperty GuideAnimationSyncFromProperty = System.Windows.DependencyProperty.Register("GuideAnimationSyncFrom", typeof(double), typeof(LD6LCDScrollView));
        
        public static System.Windows.DependencyProperty GuideAnimationSyncToProperty = System.Windows.DependencyProperty.Register("GuideAnimationSyncTo", typeof(double), typeof(LD6LCDScrollView));
        
        private System.ComponentModel.PropertyChangedEventHandler propertyChangedHandler;

        /// <summary>
        /// Initializes the LD6LCDScrollView class.
        /// </summary>
        /// <returns>Nothing.</returns>
        public LD6LCDScrollView() {
            // Starting guide states before the first layout; Loaded overwrites them through
            // ActivateContentGuides.
            this.LeftGuideVisibility = Visibility.Visible;
            this.RightGuideVisibility = Visibility.Collapsed;
            this.TopGuideVisibility = Visibility.Collapsed;
            this.BottomGuideVisibility = Visibility.Visible;
            // Default pulse range of 0 to 0.75; style setters can replace it through
            // OnStyleChanged.
            this.GuideAnimationSyncFrom = 0D;
            this.GuideAnimationSyncTo = 0.75D;
            // Every change of scroll offset, extent or viewport recomputes the guides.
            this.ScrollChanged += new ScrollChangedEventHandler(this.ScrollWindowChanged);
            this.Loaded += new RoutedEventHandler(this.LD6LCDScrollView_Loaded);
        }
        
        /// <summary>
        /// LD6LCDScrollView Loaded.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        private void LD6LCDScrollView_Loaded(object sender, RoutedEventArgs e) {
            // Goes through the CLR setter, so one PropertyChanged is raised; the animation later
            // writes the property directly and raises none.
            this.GuideAnimationSync = this.GuideAnimationSyncFrom;
            this.guideAnimation = new DoubleAnimationUsingKeyFrames();
            // Timeline: the value rises linearly from its base value to To by 0.5 s, falls back to
            // From by 1 s, and holds there until the 2 s duration ends. With the defaults it goes
            // 0 to 0.75 and back, pulsing five times over 10 seconds in all.
            this.guideAnimation.Duration = new Duration(TimeSpan.FromSeconds(2D));
            this.guideAnimation.RepeatBehavior = new RepeatBehavior(5D);
            KeyTime opacityTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.5D));
            KeyTime fadeTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(1D));
            // From and To are read here only once, so changing them after Loaded does not alter
            // the pulse.
            this.guideAnimation.KeyFrames.Add(new LinearDoubleKeyFrame(this.GuideAnimationSyncTo, opacityTime));
            this.guideAnimation.KeyFrames.Add(new LinearDoubleKeyFrame(this.GuideAnimationSyncFrom, fadeTime));
            this.ActivateContentGuides();
        }
        
        /// <summary>
        /// Raises the style changed event.
        /// </summary>
        /// <param name="oldStyle">Old style.</param>
        /// <param name="newStyle">New style.</param>
        /// <returns>Nothing.</returns>
        protected override void OnStyleChanged(Style oldStyle, Style newStyle) {
            // Copies style setter values for the pulse range into local values. The constructor
            // has already set local values, which outrank style setters, so without this copy a
            // style could not change the range. Only the style's Setters are read; its triggers
            // are not.
            base.OnStyleChanged(oldStyle, newStyle);
            if ((newStyle == null)) {
                return;
            }
            foreach (Setter newStyleSetter in newStyle.Setters) {
                if ((newStyleSetter.Property == GuideAnimationSyncFromProperty)) {
                    this.SetValue(GuideAnimationSyncFromProperty, newStyleSetter.Value);
                }
                else {
                    if ((newStyleSetter.Property == GuideAnimationSyncToProperty)) {
                        this.SetValue(GuideAnimationSyncToProperty, newStyleSetter.Value);
                    }
                }
            }
        }
        
        /// <summary>
        /// Initializes the LD6LCDScrollView class.
        /// </summary>
        /// <param name="e">E.</param>
        /// <returns>Nothing.</returns>
        protected override void OnInitialized(EventArgs e) {
            base.OnInitialized(e);
            // Hidden, unlike Disabled, keeps the content scrollable while drawing no scroll bars,
            // and the drag handling relies on that.
            this.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
            this.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
        }
        
        /// <summary>
        /// Activate content guides.
        /// </summary>
        /// <returns>Nothing.</returns>
        private void ActivateContentGuides() {
            // horizMax is the largest horizontal offset. Example: an extent of 800 and a viewport
            // of 300 give 500; at offset 0 only the right guide shows, at 500 only the left, and
            // at 200 both. Content that fits gives zero or less and hides both guides.
            double horizMax = this.ExtentWidth - this.ViewportWidth;
            if ((horizMax <= 0D)) {
                this.LeftGuideVisibility = Visibility.Collapsed;
                this.RightGuideVisibility = Visibility.Collapsed;
            }
            else {
                this.LeftGuideVisibility = ((this.HorizontalOffset > 0D) ? (Visibility.Visible) : (Visibility.Collapsed));
                this.RightGuideVisibility = ((this.HorizontalOffset < horizMax) ? (Visibility.Visible) : (Visibility.Collapsed));
            }
            double vertMax = this.ExtentHeight - this.ViewportHeight;
            if ((vertMax <= 0D)) {
                this.TopGuideVisibility = Visibility.Collapsed;
                this.BottomGuideVisibility = Visibility.Collapsed;
            }
            else {
                this.TopGuideVisibility = ((this.VerticalOffset > 0D) ? (Visibility.Visible) : (Visibility.Collapsed));
                this.BottomGuideVisibility = ((this.VerticalOffset < vertMax) ? (Visibility.Visible) : (Visibility.Collapsed));
            }
            // BeginAnimation replaces any running pulse with a fresh one, so each scroll change
            // restarts the five repetitions.
            this.BeginAnimation(GuideAnimationSyncProperty, this.guideAnimation);
        }
        
        /// <summary>
        /// Scroll window changed.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        /// <returns>Nothing.</returns>
        private void ScrollWindowChanged(object sender, ScrollChangedEventArgs e) {
            this.ActivateContentGuides();
        }
        
        /// <summary>
        /// Raises the down event.
        /// </summary>
        /// <param name="e">E.</param>
        /// <returns>Nothing.</returns>
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e) {
            // This is the tunnelling preview, so the press is recorded before any child handles
            // it; mouse capture keeps move events arriving even when the pointer leaves the
            // control.
            this.mouseDragStartPoint = e.GetPosition(this);
            this.mouseDownTime = System.DateTime.Now;
            this.scrollStartOffset.X = this.HorizontalOffset;
            this.scrollStartOffset.Y = this.VerticalOffset;
            this.CaptureMouse();
            base.OnPreviewMouseDown(e);
        }
        
        /// <summary>
        /// Raises the move event.
        /// </summary>
        /// <param name="e">E.</param>
        /// <returns>Nothing.</returns>
        protected override void OnPreviewMouseMove(MouseEventArgs e) {
            // The cursor reflects the scrollable axes: both gives ScrollAll, width only gives
            // SizeWE, height only gives SizeNS, and neither gives Arrow.
            if (((this.ExtentWidth > this.ViewportWidth) 
                        && (this.ExtentHeight > this.ViewportHeight))) {
                this.Cursor = Cursors.ScrollAll;
            }
            else {
                if ((this.ExtentWidth > this.ViewportWidth)) {
                    this.Cursor = Cursors.SizeWE;
                }
                else {
                    if ((this.ExtentHeight > this.ViewportHeight)) {
                        this.Cursor = Cursors.SizeNS;
                    }
                    else {
                        this.Cursor = Cursors.Arrow;
                    }
                }
            }
            // Hiding is scheduled on every move, one second ahead, through IXMETRA.Timer.UI.
            IXMETRA.Timer.UI.SetToFireAfter(new EventHandler(this.HideCursor), TimeSpan.FromSeconds(1D));
            if (this.IsMouseCaptured) {
                Point currentDragPoint = e.GetPosition(this);
                // The offset moves opposite to the drag so the content follows the pointer.
                // Example: with a start offset of 100 and the pointer moved 40 to the left, diff.X
                // is -40 and the new offset is 140.
                Vector diff = (currentDragPoint - this.mouseDragStartPoint);
                this.ScrollToHorizontalOffset((this.scrollStartOffset.X - diff.X));
                this.ScrollToVerticalOffset((this.scrollStartOffset.Y - diff.Y));
            }
            base.OnPreviewMouseMove(e);
        }
        
        /// <summary>
        /// Raises the up event.
        /// </summary>
        /// <param name="e">E.</param>
        /// <returns>Nothing.</returns>
        protected override void OnPreviewMouseUp(MouseButtonEventArgs e) {
            // Only a press that this control captured ends here; the cursor returns to Arrow and
            // hiding is scheduled two seconds later.
            if (this.IsMouseCaptured) {
                this.Cursor = Cursors.Arrow;
                IXMETRA.Timer.UI.SetToFireAfter(new EventHandler(this.HideCursor), TimeSpan.FromSeconds(2D));
                this.ReleaseMouseCapture();
            }
            base.OnPreviewMouseUp(e);
        }
        
        /// <summary>
        /// Hides the cursor.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="args">Args.</param>
        /// <returns>Nothing.</returns>
        private void HideCursor(object sender, EventArgs args) {
            // None hides the pointer over this control until the next move sets a cursor again.
            this.Cursor = Cursors.None;
        }
        
        public Visibility LeftGuideVisibility {
            get {
                return ((Visibility)(this.GetValue(LeftGuideVisibilityProperty)));
            }
            set {
                this.SetValue(LeftGuideVisibilityProperty, value);
            }
        }
        
        public Visibility RightGuideVisibility {
            get {
                return ((Visibility)(this.GetValue(RightGuideVisibilityProperty)));
            }
            set {
                this.SetValue(RightGuideVisibilityProperty, value);
            }
        }
        
        public Visibility TopGuideVisibility {
            get {
                return ((Visibility)(this.GetValue(TopGuideVisibilityProperty)));
            }
            set {
                this.SetValue(TopGuideVisibilityProperty, value);
            }
        }
        
        public Visibility BottomGuideVisibility {
            get {
                return ((Visibility)(this.GetValue(BottomGuideVisibilityProperty)));
            }
            set {
                this.SetValue(BottomGuideVisibilityProperty, value);
            }
        }
        
        public double GuideAnimationSync {
            get {
                return ((double)(this.GetValue(GuideAnimationSyncProperty)));
            }
            set {
                // PropertyChanged is raised only for writes made through this setter.
                this.SetValue(GuideAnimationSyncProperty, value);
                this.RaisePropertyChanged("GuideAnimationSync");
            }
        }
        
        public double GuideAnimationSyncFrom {
            get {
                return ((double)(this.GetValue(GuideAnimationSyncFromProperty)));
            }
            set {
                this.SetValue(GuideAnimationSyncFromProperty, value);
            }
        }
        
        public double GuideAnimationSyncTo {
            get {
                return ((double)(this.GetValue(GuideAnimationSyncToProperty)));
            }
            set {
                this.SetValue(GuideAnimationSyncToProperty, value);
            }
        }
        
        /// <summary>
        /// The accessors lock the instance so that concurrent subscribe and unsubscribe calls do
        /// not lose handlers.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add {
                this.propertyChangedHandler += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove {
                this.propertyChangedHandler -= value;
            }
        }
        
        /// <summary>
        /// Raise property changed.
        /// </summary>
        /// <param name="propertyName">Property name.</param>
        private void RaisePropertyChanged(string propertyName) {
            // Skips raising when nothing has subscribed.
            if ((null != this.propertyChangedHandler)) {
                this.propertyChangedHandler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
