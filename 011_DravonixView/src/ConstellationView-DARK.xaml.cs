/*
 * Draws GPS and GLONASS satellites as symbol controls on the svGrid panel and keeps them in step
 * with a ConstellationBase data context. Each satellite is held twice: as a view-owned SVBase
 * model in gps or glo, and as a symbol control whose DataContext is that model and whose
 * Canvas.Left and Canvas.Top are bound to its X and Y. A "Glonass" property change on the context
 * queues PerformUpdate. PerformUpdate copies incoming satellites onto the stored models by Label,
 * then either toggles visibility or clears the grid and refills it in ZOrder. A text box that
 * keeps only values fitting a ushort is declared alongside.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Dravonix.Model;

using IXMETRA;
using System.Windows.Threading;

using System.Windows.Media.Animation;

namespace Dravonix.View
{
    /// <summary>
    /// Interaction logic for ConstellationView-DARK.xaml
    /// </summary>
    public partial class ConstellationView_DARK: UserControl
    {
        
        /// <summary>
        /// Builds 33 hidden placeholder satellites per system before any data context arrives, so
        /// later updates mostly modify existing models instead of creating controls.
        /// </summary>
        public ConstellationView_DARK()
        {
            InitializeComponent();

            DisableSVRotation = false;
            // Store width, height of our grid
            gridWidth = svGrid.ActualWidth;
            gridHeight = svGrid.ActualHeight;
            // The sizes read just above are normally 0 until the first layout pass. This handler
            // keeps them current afterwards, and AddSV and UpdateSV use them to turn normalized
            // coordinates into pixels.
            svGrid.SizeChanged += svGrid_SizeChanged;

            // Create control lists
            gpsControls = new ArrayList<GPSSymbol_DARK>();
            gloControls = new ArrayList<GlonassSymbol_DARK>();

            // Create model lists
            gps = new ArrayList<SVBase>();
            glo = new ArrayList<SVBase>();

            // Init with invisible blips

            InitSVs();

            // Attached after InitSVs, so PerformUpdate cannot run against lists that are still
            // being filled.
            DataContextChanged += ConstellationView_DataContextChanged;
        } 

        /// <summary>
        /// PerformUpdate sets ignoreSizeChange while it clears and refills the grid, so size
        /// changes raised during that rebuild leave the stored dimensions untouched.
        /// </summary>
        void svGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (ignoreSizeChange)
                return;

            gridWidth = svGrid.ActualWidth;
            gridHeight = svGrid.ActualHeight;
        }

        /// <summary>
        /// The loop bound is inclusive, so each system gets the labels "00" through "32", 33
        /// entries in all. AddGPSSV and AddGloSV append each model and its control in the same
        /// order and put the control on the grid.
        /// </summary>
        private void InitSVs()
        {
            for (int i = 0; i <= 32; ++i)
            {
                var sv = new SVBase();
                sv.Visibility = Visibility.Hidden;
                sv.Label = string.Format("{0:00}", i);
                AddGPSSV(sv);
            }

            for (int i = 0; i <= 32; ++i)
            {
                var sv = new SVBase();
                sv.Visibility = Visibility.Hidden;
                sv.Label = string.Format("{0:00}", i);
                AddGloSV(sv);
            }

            // Pairs controls with models by index. Both lists were appended in lockstep, so
            // gpsControls[i] already held gps[i] and the pairing stays the same.
            AttachDataContext();
        }

        /// <summary>
        /// Hooks PropertyChanged on each non-null context that implements INotifyPropertyChanged; a
        /// context that does not notify never triggers PerformUpdate.
        /// </summary>
        private void ConstellationView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.DataContext != null)
            {
                INotifyPropertyChanged changer = this.DataContext as INotifyPropertyChanged;
                if (changer != null)
                    changer.PropertyChanged += changer_PropertyChanged;
            }
        }

        /// <summary>
        /// Only a change to the "Glonass" property starts a redraw; changes to any other property
        /// are ignored here.
        /// </summary>
        void changer_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Glonass")
            {
                if (Dispatcher != null)
                {
                    if (!updatePending)
                    {
                        // The first change queues one PerformUpdate at ApplicationIdle priority,
                        // and later changes are dropped until it runs. Nothing is lost, because
                        // PerformUpdate reads the current DataContext rather than the event data.
                        updatePending = true;
                        Dispatcher.BeginInvoke(new System.Action(() =>
                        {
                            PerformUpdate();
                            updatePending = false;
                        
                        }), DispatcherPriority.ApplicationIdle);
                    }
                }
                else
                {
                    PerformUpdate();
                } 
            }
        }

        /// <summary>
        /// Set when the control is constructed, so with DisableSVRotation on, updates in the first
        /// minute take the light path.
        /// </summary>
        DateTime lastFullUpdate = DateTime.Now;

        /// <summary>
        /// With DisableSVRotation false, every update takes the full path. With it true, an update
        /// 30 s after the last full one only copies values and toggles visibility. An update 70 s
        /// after does a full rebuild and restarts the one-minute window.
        /// </summary>
        void PerformUpdate()
        {
            var constel = DataContext as ConstellationBase;
            if (constel == null)
                return;

            var timeSpan = DateTime.Now - lastFullUpdate;
            
            if (DisableSVRotation && timeSpan < TimeSpan.FromMinutes(1))
            {               
                foreach (var sv in constel.GPS)
                    SetGPSSV(sv);
                foreach (var sv in constel.Glonass)
                    SetGloSV(sv);

                // Hide missing
                HideMissing(constel.GPS, gps);
                ShowPresent(constel.GPS, gps);
                HideMissing(constel.Glonass, glo);
                ShowPresent(constel.Glonass, glo);
                return;
            }
            lastFullUpdate = DateTime.Now;

            // Raised before the grid is hidden and emptied and cleared only after it is refilled
            // and shown, so svGrid_SizeChanged ignores any resize in between.
            ignoreSizeChange = true;

            svGrid.Visibility = Visibility.Hidden;
            RemoveFromCanvas();

            foreach (var sv in constel.GPS)
                SetGPSSV(sv);
            foreach (var sv in constel.Glonass)
                SetGloSV(sv);
                        
            // Runs after SetGPSSV and SetGloSV, so the ZOrder on each stored model is current when
            // the draw order is built.
            AddAllToCanvas(constel);

            svGrid.Visibility = Visibility.Visible;

            ignoreSizeChange = false;
        }

        /// <summary>
        /// Bucket-sorts on ZOrder. Each incoming satellite's stored model goes into the slot equal
        /// to its ZOrder. The slots are then walked from 0 upward, so lower ZOrder symbols are
        /// added first and drawn beneath later ones.
        /// </summary>
        private void AddAllToCanvas(ConstellationBase constel)
        {
            var zorderSVs = new SVBase[100];

            // Add GPS
            foreach (var sv in constel.GPS)
            {
                // Find the sv
                var foundsv = gps.FirstOrDefault(s => s.Label == sv.Label);

                // ZOrder must be 0 to 99. A model outside that range is not placed, so after a
                // full rebuild its control stays off the grid. If two models share a ZOrder, the
                // later one overwrites the slot, so a Glonass model beats a GPS model with the
                // same value.
                if (foundsv != null && foundsv.ZOrder < 100 && foundsv.ZOrder > -1)
                    zorderSVs[foundsv.ZOrder] = foundsv;               
            }

            // Add Glonass
            foreach (var sv in constel.Glonass)
            {
                // Find the sv
                var foundsv = glo.FirstOrDefault(s => s.Label == sv.Label);

                if (foundsv != null && foundsv.ZOrder < 100 && foundsv.ZOrder > -1)
                    zorderSVs[foundsv.ZOrder] = foundsv;
            }

            for(int ii = 0; ii < 100; ++ii)
            {
                var sv = zorderSVs[ii];
                if (sv != null)
                {
                    var control = gpsControls.FirstOrDefault(c => ReferenceEquals(c.DataContext, sv));
                    if (control != null)
                        AddToCanvas(control);

                    // A slot may hold a model from either list, so both control lists are searched
                    // by reference.
                    var glocontrol = gloControls.FirstOrDefault(c => ReferenceEquals(c.DataContext, sv));
                    if (glocontrol != null)
                        AddToCanvas(glocontrol);
                }
            }
        }

        /// <summary>
        /// The Contains check matters because AddSV has already put the controls of newly cloned
        /// satellites on the grid during the same update. Any exception from Add is swallowed, and
        /// that element is left off the grid.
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
        /// Copies ZOrder from each incoming satellite to the stored model with the same Label;
        /// stored models with no match keep their value.
        /// </summary>
        private void SetZOrder(IArray<SVBase> svs, IArray<SVBase> fullSVList)
        {
            foreach (var sv in svs)
            {
                var toModify = fullSVList.FirstOrDefault(s => string.Compare(s.Label, sv.Label) == 0);
                if (toModify != null)
                    toModify.ZOrder = sv.ZOrder;
            }
        }

        /// <summary>
        /// Pairs the i-th model with the i-th control; the counter stops at the control count, so
        /// any extra models get no control.
        /// </summary>
        private void AttachDataContext()
        {
            int cnt = 0;
            foreach (var sv in gps)
            {
                if (cnt < gpsControls.Count)
                    gpsControls[cnt++].DataContext = sv;
            }

            cnt = 0;
            foreach (var sv in glo)
            {
                if (cnt < gloControls.Count)
                    gloControls[cnt++].DataContext = sv;
            }
        }

        /// <summary>
        /// Clears every control's DataContext. Afterwards, the ReferenceEquals lookups in
        /// ShowPresent and AddAllToCanvas find no control.
        /// </summary>
        private void DetachDataContext()
        {
            foreach (UserControl sv in gpsControls)
                sv.DataContext = null;
            foreach (UserControl sv in gloControls)
                sv.DataContext = null;
        }

        /// <summary>
        /// Makes the control, not the model, Visible for each label the incoming list contains.
        /// Because the format uses i + 1, the labels checked are "01" through "33", so an incoming
        /// "00" is never made visible here.
        /// </summary>
        private void ShowPresent(IArray<SVBase> svs, IArray<SVBase> fullSVList)
        {
            for (int i = 0; i <= 32; ++i)
            {
                var index = string.Format("{0:00}", i + 1);
                var sv = svs.FirstOrDefault(s => string.Compare(s.Label, index) == 0);
                if (sv != null)
                {
                    var fullSV = fullSVList.FirstOrDefault(s => string.Compare(s.Label, index) == 0);

                    var gpscontrol = gpsControls.FirstOrDefault(g => ReferenceEquals(g.DataContext, fullSV));
                    if (gpscontrol != null)
                        gpscontrol.Visibility = Visibility.Visible;

                    var glocontrol = gloControls.FirstOrDefault(g => ReferenceEquals(g.DataContext, fullSV));
                    if (glocontrol != null)
                        glocontrol.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Hides the stored model, not the control, for each label from "00" to "32" that the
        /// incoming list lacks. For example, an incoming list holding only "05" and "12" hides the
        /// other 31 stored models.
        /// </summary>
        private void HideMissing(IArray<SVBase> svs, IArray<SVBase> fullSVList)
        {
            for (int i = 0; i <= 32; ++i)
            {
                var index = string.Format("{0:00}", i);
                var sv = svs.FirstOrDefault(s => string.Compare(s.Label, index) == 0);
                if (sv == null)
                {
                    // Get SV from full list and set Invisible
                    var toSetInvisible = fullSVList.FirstOrDefault(s => string.Compare(s.Label, index) == 0);
                    if(toSetInvisible != null)
                        toSetInvisible.Visibility = Visibility.Hidden;
                }
            }
        }

        
        /// <summary>
        /// Matches by Label. For an unknown label, a clone is stored and gets its own new control.
        /// For a known label, the values are copied onto the existing model, so its bound control
        /// moves in place.
        /// </summary>
        private void SetGPSSV(SVBase sv)
        {
            var existing = gps.FirstOrDefault(s => string.Compare(s.Label, sv.Label) == 0);

            if (existing == null)
            {
                // We don't have it use a clone
                AddGPSSV(sv.Clone());
            }
            else
            {
                UpdateSV(existing, sv);
            }
        }

        private void SetGloSV(SVBase sv)
        {
            var existing = glo.FirstOrDefault(s => string.Compare(s.Label, sv.Label) == 0);

            if (existing == null)
            {
                // We don't have it use a clone
                AddGloSV(sv.Clone());
            }
            else
            {
                UpdateSV(existing, sv);
            }
        }

        /// <summary>
        /// Copies the state fields, then turns the incoming X and Y into a pixel position for the
        /// symbol's top-left corner. The Y term is subtracted, so a positive Y moves the symbol up.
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
            

            // Calculate new X, Y 
            // [-1, 1] to [0, Width - Radius]
            // [-1, 1] to [0, Height - Height]
            // We'll assume the gridWidth/height are the actual sizes.

            var w = gridWidth;
            var h = gridHeight;
            var half_w = w / 2;
            var half_h = h / 2;
            var radius = 40;

            // For a 400 by 300 grid with X = 0.5 and Y = 0.5, newX = 200 + 100 - 20 = 280 and newY
            // = 150 - 75 - 20 = 55. The offset here uses a fixed 40, not the 36 or 32 passed to
            // AddSV.
            var newX = half_w + sv.X * half_w - radius * 0.5;
            var newY = half_h - sv.Y * half_h - radius * 0.5;

            toUpdate.X = newX;
            toUpdate.Y = newY;
        }

        /// <summary>
        /// Model and control are appended together, so index i in gps and in gpsControls refers to
        /// the same satellite, which AttachDataContext relies on.
        /// </summary>
        private void AddGPSSV(SVBase sv)
        {            
            gps.Add(sv);
            
            var gpsControl = new GPSSymbol_DARK();
            AddSV(sv, gpsControl, 36);

            gpsControls.Add(gpsControl);                        
        }

        private void AddGloSV(SVBase sv)
        {
            glo.Add(sv);
            

            var gloControl = new GlonassSymbol_DARK();

            AddSV(sv, gloControl, 32);


            gloControls.Add(gloControl);
        }

        /// <summary>
        /// Gives the control its model as DataContext, an initial position, a square size and a
        /// place on the grid.
        /// </summary>
        private void AddSV(SVBase sv, UserControl ctrl, double symbolSize)
        {
            ctrl.DataContext = sv;


            // Calculate X, Y within grid
            // [-1, 1] to [0, Width - Radius]
            // [-1, 1] to [0, Height - Height]
            // We'll assume the gridWidth/height are the actual sizes.
                        
            var w = gridWidth;
            var h = gridHeight;
            var half_w = w / 2;
            var half_h = h / 2;

            var newX = half_w + sv.X * half_w - symbolSize * 0.5;
            var newY = half_h - sv.Y * half_h - symbolSize * 0.5;

            Canvas.SetLeft(ctrl, newX);
            Canvas.SetTop(ctrl, newY);

            // Now bind to the X, Y properties
            Binding myBindingX = new Binding("X");
            myBindingX.Source = sv;
            // SetBinding replaces the local Canvas.Left and Canvas.Top values set above. From here
            // on the control sits at the model's raw X and Y, which is why UpdateSV stores pixel
            // values in them.
            ctrl.SetBinding(Canvas.LeftProperty, myBindingX);

            Binding myBindingY = new Binding("Y");
            myBindingY.Source = sv;
            ctrl.SetBinding(Canvas.TopProperty, myBindingY);

            ctrl.Width = symbolSize;
            ctrl.Height = symbolSize;

            // Add to our canvas
            svGrid.Children.Add(ctrl);
        }

        /// <summary>
        /// Set only during a full rebuild in PerformUpdate.
        /// </summary>
        bool ignoreSizeChange;

        private double gridWidth, gridHeight;
        /// <summary>
        /// True while a PerformUpdate is queued on the dispatcher.
        /// </summary>
        private bool updatePending;

        /// <summary>
        /// View-owned models, one per label, index-paired with the control lists below.
        /// </summary>
        ArrayList<SVBase> gps;
        ArrayList<SVBase> glo;


        ArrayList<GPSSymbol_DARK> gpsControls;
        ArrayList<GlonassSymbol_DARK> gloControls;


        /// <summary>
        /// When true, full grid rebuilds happen at most once a minute; between them, PerformUpdate
        /// only updates and toggles existing symbols.
        /// </summary>
        public bool DisableSVRotation { get; set; }        

    }

    /// <summary>
    /// A TextBox that keeps only text parsing as a ushort, 0 to 65535.
    /// </summary>
    public class TextBoxSocketNumber : TextBox
    {
        public TextBoxSocketNumber()
            : base()
        { }

        /// <summary>
        /// Checks only the typed fragment, so single digits pass while a lone letter or sign is
        /// rejected before it reaches the text.
        /// </summary>
        protected override void OnTextInput(TextCompositionEventArgs e)
        {
            if (!IsNumber(e.Text))
            {
                e.Handled = true;
                return;
            }

            base.OnTextInput(e);
        }

        /// <summary>
        /// Rechecks the whole text, which catches pasted input and digits that push the value past
        /// 65535. Empty text is allowed.
        /// </summary>
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(Text))
            {
                base.OnTextChanged(e);
                return;
            }

            if (!IsNumber(Text))
            {
                // Typing 6 after "6553" gives "65536", which fails to parse, so one character is
                // removed at offset 4, leaving "6553". Setting Text re-enters this method, and
                // base is not called for the rejected text.
                foreach (var change in e.Changes)
                    Text = Text.Remove(change.Offset, change.AddedLength);
            }
            else
            {
                base.OnTextChanged(e);
            }
        }

        /// <summary>
        /// ushort.TryParse with default styles also accepts surrounding white space and a leading
        /// sign, so pasted " 12" or "+12" is kept.
        /// </summary>
        private bool IsNumber(string numberStr)
        {
            ushort value;
            if (!ushort.TryParse(numberStr, out value))
                return false;

            return true;
        }
    }
}
