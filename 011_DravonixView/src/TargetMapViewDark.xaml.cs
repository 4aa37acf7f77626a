using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.ComponentModel;
using Dravonix.Model;
using IXMETRA;

namespace Dravonix.View
{
    /// <summary>
    /// Copy from TargetMapView.xaml.cs for DARK version
    /// </summary>
    public partial class TargetMapViewDark : UserControl
    {
        /// <summary>
        /// Builds the 16 labelled markers before any model data arrives. After that, only
        /// DataContextChanged brings in model updates.
        /// </summary>
        public TargetMapViewDark()
        {
            this.InitializeComponent();
            // The list must exist before InitBubbles, because AddBubble appends to it.
            bubbles = new ArrayList<BubbleBase>();
            InitBubbles();
            DataContextChanged += new DependencyPropertyChangedEventHandler(TargetMapView_DataContextChanged);
        }

        /// <summary>
        /// Set while an update is queued, so a burst of "Bubbles" notifications becomes one
        /// dispatcher call.
        /// </summary>
        bool updatePending;

        /// <summary>
        /// Only a context that implements INotifyPropertyChanged ever refreshes the map. Any other
        /// context leaves the markers as they are.
        /// </summary>
        void TargetMapView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext != null)
            {
                INotifyPropertyChanged changer = DataContext as INotifyPropertyChanged;
                if (changer != null)
                {
                    changer.PropertyChanged += new PropertyChangedEventHandler(changer_PropertyChanged);
                }
            }
        }

        void changer_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Bubbles")
            {
                // this seems to be necessary to avoid throwing a temper tantrum due to cross thread exceptions
                if (Dispatcher == null)
                {
                    PerformUpdate();
                }
                else if (!updatePending)
                {
                    // Set before queueing, so notifications that arrive before the queued call
                    // runs are dropped rather than queued again.
                    updatePending = true;
                    Dispatcher.BeginInvoke((System.Action)(() =>
                    {
                        this.PerformUpdate();
                        // Cleared only after the update has run, so the next notification queues a
                        // fresh one.
                        updatePending = false;
                    }), System.Windows.Threading.DispatcherPriority.ApplicationIdle); // don't compete with other UI stuff
                }
            }
        }

        /// <summary>
        /// Hides every marker first. Any marker absent from the model, or every marker before the
        /// grid has a height, stays hidden.
        /// </summary>
        void PerformUpdate()
        {
            // make all track symbols invisible
            foreach (UIElement element in trackPlotGrid.Children)
            {
                TestBubble bubble = element as TestBubble;
                if (bubble != null)
                {
                    bubble.Visibility = Visibility.Hidden;
                }
            }

            // only make the appropriate bubbles visible and update their positions
            TargetMapBase tmb = DataContext as TargetMapBase;
            // canvas size will be NaN until it is rendered
            // it may become > 0 without ever generating a SizeChanged event (?!)
            if (tmb != null && trackPlotGrid.ActualHeight > 0)
            {
                foreach (BubbleBase bubble in tmb.Bubbles)
                {
                    SetBubble(bubble);
                }
            }
        }

        #region COPY of methods from TargetMapView.cs
        private ArrayList<BubbleBase> bubbles;
        /// <summary>
        /// Width and height of each marker. Half of it, 6, centres the marker on its point.
        /// </summary>
        private static double bubbleSymbolSize = 12;

        /// <summary>
        /// create bubbles
        /// </summary>
        private void InitBubbles()
        {
            // Inclusive bound, so 16 markers labelled "0" to "15".
            for (int i = 0; i <= 15; i++)
            {
                BubbleBase bubble = new BubbleBase();
                // The label is the key SetBubble uses to match model bubbles to markers.
                bubble.Label = String.Format("{0}", i);
                AddBubble(bubble);
            }

            // need to do this so they get marked invisible
            foreach (UIElement element in trackPlotGrid.Children)
            {
                TestBubble bubble = element as TestBubble;
                if (bubble != null)
                {
                    bubble.Visibility = Visibility.Hidden;
                }
            }
        }

        // new bubbles get added to canvas, but not sure when they will get removed
        private void AddBubble(BubbleBase bubble)
        {
            bubbles.Add(bubble);

            TestBubble symbol = new TestBubble();
            // gotta do this to pass the model
            symbol.DataContext = bubble;

            // gotta do this explicitly if we don't bind to the model's X and Y
            Canvas.SetLeft(symbol, bubble.X);
            Canvas.SetTop(symbol, bubble.Y);

            // Canvas doesn't support AttachedProperty setter binding
            Binding zOrderBinding = new Binding("ZOrder");
            // Source is the marker itself, so the path resolves on TestBubble, not on the model
            // bubble.
            zOrderBinding.Source = symbol;
            symbol.SetBinding(Panel.ZIndexProperty, zOrderBinding);

            Binding opacityBinding = new Binding("Opacity");
            opacityBinding.Source = symbol;
            symbol.SetBinding(UIElement.OpacityProperty, opacityBinding);

            symbol.Width = bubbleSymbolSize;
            symbol.Height = bubbleSymbolSize;

            trackPlotGrid.Children.Add(symbol);
        }

        private void SetBubble(BubbleBase bubble)
        {
            // Matched by label. With duplicate labels, only the first one is ever updated.
            BubbleBase bubbo = bubbles.FirstOrDefault(b => ((string.Compare(b.Label, bubble.Label) == 0)));
            if (bubbo == null)
            {
                // An unknown label adds the model object itself as a new, uncentred marker.
                AddBubble(bubble);
            }
            else
            {
                bubbo.X = bubble.X;
                bubbo.Y = bubble.Y;
                bubbo.Visibility = bubble.Visibility;
                bubbo.ZOrder = bubble.ZOrder;
                bubbo.Label = bubble.Label;
                // For example, a model opacity of 1.0 is shown as 0.5.
                bubbo.Opacity = bubble.Opacity * 0.5; //0.5 is to take care of overlapping symobls being two thick, fiddly fix

                // there's no unpacking the bubble in the transform binding...?
                foreach (UIElement element in trackPlotGrid.Children)
                {
                    UserControl symbol = element as UserControl;
                    // Reference match, so only the marker bound to this exact bubble moves.
                    if (symbol != null && ReferenceEquals(symbol.DataContext, bubbo))
                    {
                        symbol.Visibility = bubbo.Visibility;
                        symbol.Opacity = bubbo.Opacity;
                        // For example, X = 100 gives Left = 94, which centres the 12-unit marker.
                        Canvas.SetLeft(symbol, bubble.X - bubbleSymbolSize * 0.5);
                        Canvas.SetTop(symbol, bubble.Y - bubbleSymbolSize * 0.5);
                    }
                }
            }
        }
        #endregion
    }
}
