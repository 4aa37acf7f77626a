/*
 * Draws GPS and GLONASS satellites on svGrid as GPSSymbol and GlonassSymbol controls bound to
 * view-owned SVBase models, following a ConstellationBase data context. The constructor builds 33
 * hidden placeholders per system, and a "Glonass" property change on the context queues
 * PerformUpdate on the dispatcher. PerformUpdate copies incoming satellites onto the stored models
 * by Label. It then either toggles visibility or empties the grid and re-adds the controls in
 * ZOrder. Grid dimensions, refreshed on resize, turn normalized coordinates into pixel positions.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Dravonix.Model;
using IXMETRA;
using System.Linq;
using System.Windows.Threading;

using ArrayList = IXMETRA.ArrayList<Dravonix.Model.SVBase>;

namespace Dravonix.View
{
    /// <summary>
    /// Interaction logic for ConstellationView.xaml
    /// </summary>
    public partial class ConstellationView : UserControl
    {
        /// <summary>
        /// Last known svGrid size. It is 0 until the grid has been laid out, then
        /// svGrid_SizeChanged updates it, except during a full rebuild.
        /// </summary>
        private double gridWidth;
        private double gridHeight;

        /// <summary>
        /// Keeps more than one PerformUpdate from being queued at a time.
        /// </summary>
        private bool updatePending = false;
        /// <summary>
        /// Stored models with labels unique per list, index-paired with gpsControls and
        /// gloControls.
        /// </summary>
        private ArrayList gps;
        private ArrayList glo;

        private ArrayList<GPSSymbol> gpsControls;
        private ArrayList<GlonassSymbol> gloControls;
        /// <summary>
        /// True only inside the full-rebuild branch of PerformUpdate.
        /// </summary>
        private bool ignoreSizeChange;

        /// <summary>
        /// Order matters here: the lists must exist before InitSVs fills them, and the
        /// DataContextChanged hook is attached last.
        /// </summary>
        public ConstellationView()
        {
            this.InitializeComponent();

            this.DisableSVRotation = false;

            gridWidth = svGrid.ActualWidth;
            gridHeight = svGrid.ActualHeight;
            svGrid.SizeChanged += new SizeChangedEventHandler(svGrid_SizeChanged);

            this.gpsControls = new ArrayList<GPSSymbol>();
            this.gloControls = new ArrayList<GlonassSymbol>();
            this.gps = new ArrayList();
            this.glo = new ArrayList();

            InitSVs();

            this.DataContextChanged += new DependencyPropertyChangedEventHandler(ConstellationView_DataContextChanged);
        }

        /// <summary>
        /// Starts at construction time, so with DisableSVRotation on, the one-minute window begins
        /// before any data arrives.
        /// </summary>
        private DateTime lastFullUpdate = DateTime.Now;

        #region DisableSVRotation

        /// <summary>
        /// When true, clearing and refilling the grid is limited to once per minute; in between,
        /// only positions, state and visibility change.
        /// </summary>
        public bool DisableSVRotation { get; set; }

        #endregion

        /// <summary>
        /// Skipped during a full rebuild, so resizes raised while the grid is hidden and emptied
        /// leave the stored size unchanged.
        /// </summary>
        private void svGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this.ignoreSizeChange) return;

            gridWidth = svGrid.ActualWidth;
            gridHeight = svGrid.ActualHeight;
        }

        /// <summary>
        /// Labels run from "00" to "32" inclusive, 33 per system, all Hidden. Each AddGPSSV or
        /// AddGloSV call also puts the control on the grid at its initial position.
        /// </summary>
        private void InitSVs()
        {
            for (int i = 0; i <= 32; i++)
            {
                SVBase sv = new SVBase();
                sv.Visibility = Visibility.Hidden;
                sv.Label = String.Format("{0:00}", i);
                AddGPSSV(sv);
            }

            for (int i = 0; i <= 32; i++)
            {
                SVBase sv = new SVBase();
                sv.Visibility = Visibility.Hidden;
                sv.Label = String.Format("{0:00}", i);
                AddGloSV(sv);
            }

            // Assigns models to controls by index, matching the pairing AddGPSSV and AddGloSV
            // already made.
            this.AttachDataContext();
        }

        /// <summary>
        /// Subscribes to the new context's PropertyChanged whenever the context is non-null and
        /// implements INotifyPropertyChanged.
        /// </summary>
        private void ConstellationView_DataContextChanged(
            Object sender,
            DependencyPropertyChangedEventArgs e)
        {
            if (this.DataContext != null)
            {
                INotifyPropertyChanged changer = this.DataContext as INotifyPropertyChanged;
                if (changer != null)
                    changer.PropertyChanged += new PropertyChangedEventHandler(changer_PropertyChanged);
            }
        }

        void changer_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Reacts only to "Glonass". PerformUpdate reads both GPS and Glonass, so a GPS-only
            // change shows up at the next Glonass notification.
            if (e.PropertyName == "Glonass")
            {
                // The view may not e associate with a Dispatcher; in that case, we just call PerformUpdate().
                if (this.Dispatcher == null)
                {
                    this.PerformUpdate();
                }
                else
                {
                    // Later notifications are dropped while a call is queued. The queued
                    // PerformUpdate reads the current context, so dropping them loses nothing.
                    if (this.updatePending == false)
                    {
                        this.updatePending = true;
                        this.Dispatcher.BeginInvoke((System.Action)delegate
                        {
                            this.PerformUpdate();
                            this.updatePending = false;
                        },
                        DispatcherPriority.ApplicationIdle);
                    }
                }
            }
        }

        /// <summary>
        /// Returns without any change if the context is not a ConstellationBase.
        /// </summary>
        private void PerformUpdate()
        {
            ConstellationBase changer = this.DataContext as ConstellationBase;
            if (changer == null) return;

            TimeSpan updateSpan = DateTime.Now - lastFullUpdate;
            // The light path runs only with DisableSVRotation on and under a minute since the last
            // full update, e.g. at 45 s. At 61 s the else branch runs and resets the timer.
            if (this.DisableSVRotation && updateSpan < TimeSpan.FromMinutes(1))
            {
                foreach (SVBase sv in changer.GPS)
                {
                    SetGPSSV(sv);
                }

                foreach (SVBase sv in changer.Glonass)
                {
                    SetGloSV(sv);
                }

                // HideMissing changes the models' Visibility and ShowPresent the controls', so
                // each system gets both passes.
                HideMissing(changer.GPS, this.gps);
                ShowPresent(changer.GPS, this.gps);
                HideMissing(changer.Glonass, this.glo);
                ShowPresent(changer.Glonass, this.glo);
            }

            else
            {
                lastFullUpdate = DateTime.Now;
                this.ignoreSizeChange = true;
                // The grid is hidden while its children are cleared and re-added, and shown again
                // only after AddAllToCanvas finishes.
                svGrid.Visibility = Visibility.Hidden;
                this.RemoveFromCanvas();

                foreach (SVBase sv in changer.GPS)
                {
                    SetGPSSV(sv);
                }

                foreach (SVBase sv in changer.Glonass)
                {
                    SetGloSV(sv);
                }

                this.AddAllToCanvas(changer);
                svGrid.Visibility = Visibility.Visible;
                this.ignoreSizeChange = false;
            }
        }

        private void AddAllToCanvas(ConstellationBase constel)
        {
            // Slot index equals ZOrder; a later model with the same ZOrder overwrites an earlier
            // one, so Glonass wins over GPS.
            SVBase[] svInZOrder = new SVBase[100];

            foreach (SVBase svNew in constel.GPS)
            {
                SVBase svOld = this.gps.FirstOrDefault(s => s.Label == svNew.Label);
                // Only ZOrder 0 to 99 is accepted; any other model is left off the grid after this
                // rebuild.
                if (svOld != null && svOld.ZOrder < 100 && svOld.ZOrder > -1)
                {
                    svInZOrder[svOld.ZOrder] = svOld;
                }
            }

            foreach (SVBase svNew in constel.Glonass)
            {
                SVBase svOld = this.glo.FirstOrDefault(s => s.Label == svNew.Label);
                if (svOld != null && svOld.ZOrder < 100 && svOld.ZOrder > -1)
                {
                    svInZOrder[svOld.ZOrder] = svOld;
                }
            }

            // Walking the slots upward adds lower ZOrder first, so higher ZOrder symbols are drawn
            // on top.
            for (int j = 0; j < 100; j++)
            {
                SVBase sv = svInZOrder[j];
                if (sv != null)
                {
                    GPSSymbol gpsControl = gpsControls.FirstOrDefault(c => ReferenceEquals(c.DataContext, sv));
                    if (gpsControl != null)
                    {
                        this.AddToCanvas(gpsControl);
                    }

                    GlonassSymbol gloControl = gloControls.FirstOrDefault(c => ReferenceEquals(c.DataContext, sv));
                    if (gloControl != null)
                    {
                        this.AddToCanvas(gloControl);
                    }
                }
            }
        }

        /// <summary>
        /// Skips elements already present; clones created in this update were put on the grid by
        /// AddSV. Exceptions from Add are swallowed.
        /// </summary>
        private void AddToCanvas(UIElement element)
        {
            try
            {
                if (!svGrid.Children.Contains(element))
                    svGrid.Children.Add(element);
            }
            catch (Exception)
            {
            }
        }

        private void RemoveFromCanvas()
        {
            svGrid.Children.Clear();
        }

        /// <summary>
        /// Copies ZOrder onto the stored model with the matching Label; unmatched models keep
        /// theirs.
        /// </summary>
        private void SetZOrder(IArray<SVBase> svs, IArray<SVBase> fullSVList)
        {
            foreach (SVBase sv in svs)
            {
                SVBase sv1 = fullSVList.FirstOrDefault(s => string.Compare(s.Label, sv.Label) == 0);
                if (sv1 != null)
                {
                    sv1.ZOrder = sv.ZOrder;
                }
            }
        }

        /// <summary>
        /// The counter caps at the control count, so a model beyond it gets no control.
        /// </summary>
        private void AttachDataContext()
        {
            int ctr = 0;

            foreach (SVBase sv in this.gps)
            {
                if (ctr < this.gpsControls.Count)
                    this.gpsControls[ctr++].DataContext = sv;
            }

            ctr = 0;

            foreach (SVBase sv in this.glo)
            {
                if (ctr < this.gloControls.Count)
                    this.gloControls[ctr++].DataContext = sv;
            }
        }

        /// <summary>
        /// After this, the ReferenceEquals lookups find no control for any model.
        /// </summary>
        private void DetachDataContext()
        {
            foreach (UserControl userControl in this.gpsControls)
            {
                userControl.DataContext = null;
            }
            foreach (UserControl userControl in this.gloControls)
            {
                userControl.DataContext = null;
            }
        }

        /// <summary>
        /// The i + 1 format checks labels "01" through "33", and sets the matching control Visible
        /// in whichever list holds it.
        /// </summary>
        private void ShowPresent(IArray<SVBase> svs, IArray<SVBase> fullSVList)
        {
            //show all svs available
            for (int i = 0; i <= 32; i++)
            {
                string label = String.Format("{0:00}", i + 1);

                SVBase sv = svs.FirstOrDefault(s => string.Compare(s.Label, label) == 0);
                if (sv != null)
                {
                    SVBase fsv = fullSVList.FirstOrDefault(s => string.Compare(s.Label, label) == 0);
                    GPSSymbol symbol = gpsControls.FirstOrDefault(g => ReferenceEquals(g.DataContext, fsv));
                    if (symbol != null)
                        symbol.Visibility = Visibility.Visible;
                    GlonassSymbol gsymbol = gloControls.FirstOrDefault(g => ReferenceEquals(g.DataContext, fsv));
                    if (gsymbol != null)
                        gsymbol.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Checks labels "00" through "32" and hides each stored model whose label the incoming
        /// list lacks.
        /// </summary>
        private void HideMissing(IArray<SVBase> svs, IArray<SVBase> fullSVList)
        {
            //hide all not available
            for (int i = 0; i <= 32; i++)
            {
                string label = String.Format("{0:00}", i);

                SVBase sv = svs.FirstOrDefault(s => string.Compare(s.Label, label) == 0);
                if (sv == null)
                {
                    SVBase s = fullSVList.FirstOrDefault(s1 => string.Compare(s1.Label, label) == 0);
                    if (s != null)
                        s.Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// An unknown label stores a clone with a new control; a known label updates the existing
        /// model in place.
        /// </summary>
        private void SetGPSSV(SVBase sv)
        {
            SVBase originalSV = gps.FirstOrDefault(s => string.Compare(s.Label, sv.Label) == 0);
            if (originalSV == null)
            {
                AddGPSSV(sv.Clone());
            }
            else
            {
                UpdateSV(originalSV, sv);
            }
        }

        private void SetGloSV(SVBase sv)
        {
            SVBase originalSV = glo.FirstOrDefault(s => string.Compare(s.Label, sv.Label) == 0);
            if (originalSV == null)
            {
                AddGloSV(sv.Clone());
            }
            else
            {
                UpdateSV(originalSV, sv);
            }
        }

        /// <summary>
        /// For a 200 by 200 grid with X = -1 and Y = 0, lhsX = 100 - 100 - 20 = -20 and lhsY = 100
        /// - 0 - 20 = 80. The offset always uses size 40.
        /// </summary>
        private void UpdateSV(SVBase toUpdate, SVBase sv)
        {
            toUpdate.VisUsed = sv.VisUsed;
            toUpdate.VisNotUsed = sv.VisNotUsed;
            toUpdate.ZOrder = sv.ZOrder;
            toUpdate.Visibility = sv.Visibility;
            toUpdate.Direction = sv.Direction;
            toUpdate.DirectionMode = sv.DirectionMode;
            toUpdate.Azimuth = sv.Azimuth;

            double gridWidth = this.gridWidth;
            double gridHeight = this.gridHeight;

            double x_center = gridWidth / 2.0;
            double y_center = gridHeight / 2.0;

            double size = 40;

            double lhsX = x_center + sv.X * x_center - size * 0.5;
            double lhsY = y_center - sv.Y * y_center - size * 0.5;

            toUpdate.X = lhsX;
            toUpdate.Y = lhsY;
        }

        /// <summary>
        /// Model and control are appended together, keeping index i in both lists on the same
        /// satellite.
        /// </summary>
        private void AddGPSSV(SVBase sv)
        {
            this.gps.Add(sv);
            GPSSymbol ctrl = new GPSSymbol();
            AddSV(sv, ctrl, 36.0);
            this.gpsControls.Add(ctrl);
        }

        private void AddGloSV(SVBase sv)
        {
            this.glo.Add(sv);
            GlonassSymbol ctrl = new GlonassSymbol();
            AddSV(sv, ctrl, 32.0);
            this.gloControls.Add(ctrl);
        }

        /// <summary>
        /// The X and Y bindings replace the Canvas.Left and Canvas.Top values set first, so the
        /// control then follows the model's raw X and Y.
        /// </summary>
        private void AddSV(SVBase sv, UserControl ctrl, double symbolSize)
        {
            ctrl.DataContext = sv;

            double gridWidth = this.gridWidth;
            double gridHeight = this.gridHeight;

            double x_center = gridWidth / 2.0;
            double y_center = gridHeight / 2.0;

            double lhsX = x_center + sv.X * x_center - symbolSize * 0.5;
            double lhsY = y_center - sv.Y * y_center - symbolSize * 0.5;

            Canvas.SetLeft(ctrl, lhsX);
            Canvas.SetTop(ctrl, lhsY);

            Binding leftBinding = new Binding("X");
            leftBinding.Source = sv;
            ctrl.SetBinding(Canvas.LeftProperty, leftBinding);

            Binding topBinding = new Binding("Y");
            topBinding.Source = sv;
            ctrl.SetBinding(Canvas.TopProperty, topBinding);

            ctrl.Width = symbolSize;
            ctrl.Height = symbolSize;

            svGrid.Children.Add(ctrl);
        }
    }
}
