/*
 * Draws a heading display as two layers of symbols, numbered satellite symbols in svGrid and
 * bubble symbols in bubbleGrid, fed by a HeadingBase data context. The constructor fills both
 * grids with placeholder symbols and hides them, then watches DataContext changes so it can
 * subscribe to the model's PropertyChanged event. A Beams or Bubbles notification schedules a
 * rebuild of that layer on the dispatcher, with at most one rebuild pending per layer. Each
 * rebuild clears its grid and tracking list, then re-adds one symbol per model item through
 * DisplaySymbol.AddSymbolToCanvas.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Dravonix.Model;
using System.Windows;
using System.ComponentModel;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using IXMETRA;


namespace Dravonix.View
{
    /// <summary>
    /// Interaction logic for DARKHeadingView.xaml
    /// </summary>
	public partial class DARKHeadingView : UserControl
    {
        #region member variables
        /// <summary>
        /// Shared by all instances; AddSV derives the canvas size from this value.
        /// </summary>
        private static double symbolSize = 54;
        private static double bubbleSymbolSize = 12;
        #endregion

        #region member variables


        /// <summary>
        /// True while a rebuild is queued on the dispatcher; it stops a burst of notifications from
        /// queuing more than one rebuild.
        /// </summary>
        private bool beamUpdatePending;
        private bool bubbleUpdatePending;

        /// <summary>
        /// Mirror of the items currently drawn in each grid, appended to by AddSV and AddBubble and
        /// emptied at the start of each rebuild.
        /// </summary>
        private ArrayList<LBandSVBase> lband;
        private ArrayList<BubbleBase> bubbles;
   
        #endregion

        #region Constructors
        public DARKHeadingView()
        {
            this.InitializeComponent();
            
            lband = new ArrayList<LBandSVBase>();
            bubbles = new ArrayList<BubbleBase>();
            
            // The placeholders are added and then collapsed, so the grids start with hidden
            // symbols until the first model notification rebuilds them.
            InitSVs();
            InitBubbles();

            // Subscribing here means any DataContext set after construction, including the first,
            // gets its PropertyChanged hooked.
            DataContextChanged += new DependencyPropertyChangedEventHandler(HeadingView_DataContextChanged);
        }

        private void InitBubbles()
        {
            
            // The bound is inclusive, so 16 bubbles are created, labelled "0" to "15".
            for (int i = 0; i <= 15; i++)
            {
                BubbleBase bubble = new BubbleBase();
                bubble.Label = String.Format("{0}", i);
                AddBubble(bubble);
            }
            foreach (UIElement element in bubbleGrid.Children)
            {
                element.Visibility = Visibility.Collapsed;
            }
        }
        private void InitSVs()
        {
            // The bound is inclusive, so 11 symbols are created; the "{0:00}" format pads to two
            // digits, giving "00" to "10".
            for (int i = 0; i <= 10; i++)
            {
                LBandSVBase sv = new LBandSVBase();
                sv.Label = String.Format("{0:00}", i);
                AddSV(sv);
            }
            foreach (UIElement element in svGrid.Children)
            {
                element.Visibility = Visibility.Collapsed;
            }
        }

        #endregion

        #region Model Accessor Methods

        void HeadingView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext != null)
            {
                INotifyPropertyChanged changer = DataContext as INotifyPropertyChanged;
                if (changer != null)
                {
                    // Only a context that implements INotifyPropertyChanged is subscribed; any
                    // other object leaves the view unaffected by model changes.
                    changer.PropertyChanged += changer_PropertyChanged;
                }
            }
        }

        void changer_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            
            // Property names are matched as exact strings, so only "Beams" and "Bubbles" trigger a
            // rebuild and every other notification is ignored.
            if (e.PropertyName == "Beams")
            {
                
                if (Dispatcher == null)
                {
                    UpdateBeams();
                }
                else
                {
                    
                    // Later notifications that arrive while a rebuild is queued are dropped,
                    // because the queued rebuild reads the model's current Beams when it runs at
                    // ApplicationIdle priority.
                    if (!beamUpdatePending)
                    {
                        beamUpdatePending = true;
                        Dispatcher.BeginInvoke(new System.Action(() =>
                        {
                            UpdateBeams();
                            // The flag is cleared only after the rebuild, so a notification raised
                            // during UpdateBeams itself is also dropped.
                            beamUpdatePending = false;
                        }), DispatcherPriority.ApplicationIdle);
                    }
                }

            }
            if (e.PropertyName == "Bubbles")
            {
                
                if (Dispatcher == null)
                {
                    UpdateBubbles();
                }
                else
                {
                    
                    // Same coalescing as for beams, with its own flag so the two layers are
                    // scheduled independently.
                    if (!bubbleUpdatePending)
                    {
                        bubbleUpdatePending = true;
                        Dispatcher.BeginInvoke(new System.Action(() =>
                        {
                            UpdateBubbles();
                            bubbleUpdatePending = false;
                        }), DispatcherPriority.ApplicationIdle);
                    }
                }

            }
            
        }

        /// <summary>
        /// Gets list of LBandSVBases from model.
        /// Converts list to array, copies to arraylist and sorts by zorder
        /// remove old from canvas
        /// Set new SVs to canvas
        /// </summary>
        private void UpdateBeams()
        {
            RemoveBeamsFromCanvas();
            lband.Clear();
            
            foreach (UIElement element in svGrid.Children)
            {
                element.Visibility = Visibility.Collapsed;
            }
            HeadingBase status = DataContext as HeadingBase;
            {
                // The grid must have been laid out (ActualHeight above zero); otherwise it stays
                // empty until the next Beams notification.
                if (status != null && svGrid.ActualHeight > 0)
                {

                    // Symbols are added in ascending ZOrder rather than in the model's order.
                    IArray<LBandSVBase> list = GetOrderedBeams(status.Beams);


                    foreach (LBandSVBase sv in list)
                    {
                        SetSV(sv);
                    }
                }
            }

        }
        private void UpdateBubbles()
        {
            RemoveBubblesFromCanvas();
            bubbles.Clear();
            foreach (UIElement element in bubbleGrid.Children)
            {
                element.Visibility = Visibility.Collapsed;
            }

            HeadingBase status = DataContext as HeadingBase;
            {
                // Bubbles are added in the model's order with no sorting, and only once bubbleGrid
                // has a nonzero height.
                if (status != null && bubbleGrid.ActualHeight > 0)
                {

                    foreach (BubbleBase status1 in status.Bubbles)
                    {
                        SetBubble(status1);
                    }

                }
            }
           
        }

        /// <summary>
        /// Get an IArray<LBandSVBase> and copy to an arraylist and sort by zorder
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        private IArray<LBandSVBase> GetOrderedBeams(IArray<LBandSVBase> list)
        {
            ArrayList<LBandSVBase> copy = new ArrayList<LBandSVBase>();
            copy.List.AddRange(list);

            // An empty input returns the empty copy without running the query.
            if (list.Count < 1) return copy;
            // The LINQ orderby is stable: ZOrder values 3, 1, 2 come out as 1, 2, 3, and items
            // with equal ZOrder keep their input order.
            var results = from s in copy
                          orderby s.ZOrder
                          select s;
            ArrayList<LBandSVBase> ordered = new ArrayList<LBandSVBase>();
            ordered.List.AddRange(results);
            return ordered;
        }
        #endregion

        #region Common View Routines
        /// <summary>
        /// Clears only the visual children; the rebuild also empties the bubbles list so the two
        /// stay in step.
        /// </summary>
        private void RemoveBubblesFromCanvas()
        {
            bubbleGrid.Children.Clear();
        }


        private void RemoveBeamsFromCanvas()
        {
            svGrid.Children.Clear();

        }
        /// <summary>
        /// SetSV and SetBubble only delegate, so a rebuilt symbol is built the same way as a
        /// constructor placeholder.
        /// </summary>
        private void SetSV(LBandSVBase sv)
        {
            AddSV(sv);
            

        }

        private void SetBubble(BubbleBase bubble)
        {
            AddBubble(bubble);
        }
        
        /// <summary>
        /// Takes a sv that knows about its x and y and adds it to the svGrid
        /// Then sets its data context to the SV
        /// </summary>
        /// <param name="sv"></param>
        private void AddSV(LBandSVBase sv)
        {
            // The model item is recorded before its visual is made, and the DaySatellite binds to
            // it through DataContext.
            lband.Add(sv);
            DaySatellite svr = new DaySatellite();
            svr.DataContext = sv;


            double tempsymbolSize = symbolSize;
            // With symbolSize 54, the canvas size passed along is 54 × 1.293 = 69.822.
            double canvasSize = symbolSize * 1.293;
            DisplaySymbol.AddSymbolToCanvas(sv, svr, svGrid, tempsymbolSize, canvasSize, false);
            
        }

        private void AddBubble(BubbleBase bubble)
        {
            bubbles.Add(bubble);
            TestBubble svr = new TestBubble();

            // Unlike AddSV, no DataContext is set on the TestBubble here, and only the 12-unit
            // bubble size is passed.
            DisplaySymbol.AddSymbolToCanvas(bubble, svr, bubbleGrid, bubbleSymbolSize, false);
        }
        #endregion

    }
}
