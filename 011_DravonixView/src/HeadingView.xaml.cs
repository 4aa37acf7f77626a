/*
 * Draws two grids of symbols, one of satellite symbols from the bound heading's Beams and one of
 * bubble symbols from its Bubbles. At construction both grids get placeholder symbols, which are
 * then hidden. Once the DataContext is set, the view listens for property changes. A change to
 * Beams or Bubbles queues one rebuild of that grid, which clears the grid and its list and re-adds
 * a symbol for each item.
 */
namespace Dravonix.View {
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using IXMETRA;
    using Dravonix.Model;
    using System.ComponentModel;
    using System.Windows.Threading;

    // $BEGINIGNORE$
    public partial class HeadingView : UserControl {
        // $ENDIGNORE$

        private static double symbolSize = 54;
        /// <summary>
        /// Bubble symbols use this single size, while satellite symbols are symbolSize wide with a
        /// scaled height (see AddSV).
        /// </summary>
        private static double bubbleSymbolSize = 12;

        /// <summary>
        /// Set while a rebuild is queued on the dispatcher and cleared inside the queued action
        /// after the rebuild, so a burst of notifications yields one rebuild per grid.
        /// </summary>
        private bool beamUpdatePending = false;
        private bool bubbleUpdatePending = false;

        /// <summary>
        /// Model objects whose symbols are currently in svGrid and bubbleGrid; each list is cleared
        /// along with its grid on every rebuild.
        /// </summary>
        private ArrayList<LBandSVBase> lband;
        private ArrayList<BubbleBase> bubbles;

        public HeadingView() {
            this.InitializeComponent();

            lband = new ArrayList<LBandSVBase>();
            bubbles = new ArrayList<BubbleBase>();

            InitSVs();

            InitBubbles();


            this.DataContextChanged += this.HeadingView_DataContextChanged;
        }

        private void InitBubbles() {
            // Adds 16 placeholder bubbles labelled 0 to 15, because i runs from 0 through 15
            // inclusive.
            for (int i = 0; i <= 15; i++) {
                BubbleBase beam = new BubbleBase();
                beam.Label = String.Format("{0}", i);
                this.AddBubble(beam);
            }

            foreach (UIElement e in this.bubbleGrid.Children) {
                e.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        private void InitSVs() {
            // Adds 11 placeholders with two-digit labels, 00 through 10, because of the 00 format.
            for (int i = 0; i <= 10; i++) {
                LBandSVBase beam = new LBandSVBase();
                beam.Label = String.Format("{0:00}", i);
                this.AddSV(beam);
            }

            // The placeholders stay in the grid but hidden, until a rebuild clears the grid's
            // children.
            foreach (UIElement e in this.svGrid.Children) {
                e.Visibility = System.Windows.Visibility.Collapsed;
            }           
        }

        private void HeadingView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {
            // Subscribes only if the new context raises PropertyChanged; with any other context no
            // rebuild is ever triggered.
            if (this.DataContext != null) {
                INotifyPropertyChanged changer = this.DataContext as INotifyPropertyChanged;
                if (changer != null) {
                    changer.PropertyChanged += this.changer_PropertyChanged;
                }
            }
        }

        private void changer_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            if (e.PropertyName == "Beams") {
                // With no dispatcher the rebuild runs at once on the calling thread.
                if (this.Dispatcher == null) {
                    UpdateBeams();
                }
                else {
                    // A notification that arrives while a rebuild is already queued is dropped,
                    // because the queued rebuild reads the current Beams when it runs at
                    // ApplicationIdle priority.
                    if (!this.beamUpdatePending ) {
                        this.beamUpdatePending = true;
                        this.Dispatcher.BeginInvoke(
                            (System.Action)(
                                () => {
                                            this.UpdateBeams();
                                            this.beamUpdatePending = false;
                                }
                            ),
                            DispatcherPriority.ApplicationIdle
                        );
                    }
                }
            }

            if (e.PropertyName == "Bubbles") {
                if (this.Dispatcher == null) {
                    UpdateBubbles();
                }
                else {
                    if (!this.bubbleUpdatePending) {
                        this.bubbleUpdatePending = true;
                        this.Dispatcher.BeginInvoke(
                            (System.Action)(

                                () => {
                                            this.UpdateBubbles();
                                            this.bubbleUpdatePending = false;
                                }
                            ),
                            DispatcherPriority.ApplicationIdle
                        );
                    }
                }
            }
        }



        private void UpdateBeams() {
            this.RemoveBeamsFromCanvas();

            this.lband.Clear();

            foreach (UIElement e in this.svGrid.Children) {
                e.Visibility = System.Windows.Visibility.Collapsed;
            }

            HeadingBase h = this.DataContext as HeadingBase;

            // Nothing is drawn until svGrid has a nonzero laid-out height, and in that case the
            // grid stays empty until the next Beams notification.
            if (h != null && this.svGrid.ActualHeight > 0) {
                IArray<LBandSVBase> beams = GetOrderedBeams(h.Beams);

                foreach (LBandSVBase b in beams) {
                    this.SetSV(b);
                }
            }
        }

        private void UpdateBubbles() {
            this.RemoveBubblesFromCanvas();
            this.bubbles.Clear();

            foreach (UIElement e in this.bubbleGrid.Children) {
                e.Visibility = System.Windows.Visibility.Collapsed;
            }

            HeadingBase h = this.DataContext as HeadingBase;

            if (h != null && this.bubbleGrid.ActualHeight > 0) {
                foreach (BubbleBase b in h.Bubbles) {
                    this.SetBubble(b);
                }
            }
        }

        /// <summary>
        /// Copies the items into a new list sorted by ascending ZOrder, so symbols go into the grid
        /// lowest ZOrder first; empty input returns an empty list early.
        /// </summary>
        private IArray<LBandSVBase> GetOrderedBeams(IArray<LBandSVBase> list) {
            ArrayList<LBandSVBase> newList = new ArrayList<LBandSVBase>();

            if (list.Count < 1) {
                return newList;
            }

            var sorted = from s in list orderby s.ZOrder ascending select s;
            newList.List.AddRange(sorted);

            return newList;
        }

        private void RemoveBubblesFromCanvas() {
            this.bubbleGrid.Children.Clear();
        }

        private void RemoveBeamsFromCanvas() {
            this.svGrid.Children.Clear();
        }

        private void SetSV(LBandSVBase sv) {
            this.AddSV(sv);
        }

        private void AddSV(LBandSVBase sv) {
            this.lband.Add(sv);
            DaySatellite UserCon = new DaySatellite();                   
            UserCon.DataContext = sv;
            double width = symbolSize;
            // Satellite symbols are 1.293 times taller than wide, for example 54 wide by about
            // 69.8 high.
            double height = symbolSize * 1.293;
            DisplaySymbol.AddSymbolToCanvas(sv, UserCon, this.svGrid, width, height, false);
        }

        private void SetBubble(BubbleBase bubble) {
            this.AddBubble(bubble);
        }

        private void AddBubble(BubbleBase bubble) {
            this.bubbles.Add(bubble);
            TestBubble UserCon = new TestBubble();
            // Unlike AddSV, this passes the single size of 12 and sets no DataContext on the new
            // control.
            DisplaySymbol.AddSymbolToCanvas(bubble, UserCon, this.bubbleGrid, bubbleSymbolSize, false);
        }
    }
}
