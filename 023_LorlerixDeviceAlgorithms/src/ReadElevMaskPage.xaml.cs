/*
 * Shows the elevation mask for a DGPS or PPP category chosen on a two-item spinner, and opens an
 * edit dialog for it. The category setter picks a service, and the read-only properties derive the
 * service name, the mask and its editability from that service. A 0.1 second timer re-raises those
 * properties and toggles a warning overlay. A change to the Algorithms singleton's EnabledServices
 * reloads the spinner. All wiring happens in Page_Loaded and is undone in Page_Unloaded.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using Lorlerix.API;
using Lorlerix.API.Logging;
using Lorlerix.Device.Generic.UI;
using Lorlerix.Utils;

namespace Lorlerix.Device.Algorithms
{
   public partial class ReadElevMaskPage : INotifyPropertyChanged
   {
      private const string cDGPS = "DGPS";
      private const string cPPP = "PPP";

      #region Private Fields

      /// <summary>
      /// Null until Page_Loaded sets it; ElevationMask and the unload handler depend on it.
      /// </summary>
      Algorithms algorithms;     
      string currentCategory = cDGPS;   // DGPS / PPP
      PositionService currentService;

      #endregion

      #region Constructor

      public ReadElevMaskPage()
      {
      }

      #endregion

      #region Public Properties
      

      public string CurrentCategory
      {
         get
         {
            return currentCategory;
         }
         set
         {
            currentCategory = value;
            // Any category other than DGPS, including one unknown to this code, maps to Ultra.
            currentService = currentCategory == cDGPS ? PositionService.Standard : PositionService.Ultra;
            // All dependent properties are raised here because each one is computed from
            // currentService.
            RaisePropertyChanged("CurrentCategory");
            RaisePropertyChanged("CurrentServiceName");
            RaisePropertyChanged("CanSetElevationMask");
            RaisePropertyChanged("ElevationMask");
         }
      }

      public string CurrentServiceName
      {
         get
         {
            return GetServiceName(currentService);
         }
      }

      public string ElevationMask
      {
         get
         {
            // Reads the stored mask only for editable services; other services show "N/A" without
            // asking Algorithms.
            if (CanSetElevationMask)
               return algorithms.GetElevationMask(currentService);
            return "N/A";
         }
      }

      public bool CanSetElevationMask
      {
         get
         {
            switch (currentService)
            {
               case PositionService.Standard:
               // Only Standard and Apex accept an edited mask. Because CurrentCategory maps PPP
               // to Ultra, the PPP category always shows "N/A".
               case PositionService.Apex:
                  return true;
               case PositionService.Ultra:
               default:
                  return false;
            }
         }
      }

      #endregion

      #region Event Handlers

      private void Page_Loaded(object sender, RoutedEventArgs e)
      {
         try
         {
            // InitializeComponent runs here rather than in the constructor, so named controls
            // exist only once the page has loaded.
            InitializeComponent();
            algorithms = Algorithms.Instance;
            algorithms.PropertyChanged += new PropertyChangedEventHandler(algorithms_PropertyChanged);

            // DGPS is set before the spinner is filled so the properties have a service to work
            // from; the spinner's SelectionChanged handler is attached only afterwards.
            CurrentCategory = cDGPS;
            LoadSpinner();

            IXMETRA.Timer.UI.FireEvery(TimeSpan.FromSeconds(0.1), OnElevMaskTick);
            this.serviceSelector.SelectionChanged += new LD6LCDListSpinner.SelectionChangedHandler(serviceSelector_SelectionChanged);
            this.DataContext = this;
         }
         catch (Exception ex)
         {
            EventReport evnt = new EventReport("Caught Exception", EventType.Error, "Algorithms", ex.ToString());
            EventLogger.TheEventLog.Add(evnt);
         }
      }

      void algorithms_PropertyChanged(object sender, PropertyChangedEventArgs e)
      {
         if (e.PropertyName == "EnabledServices")
            LoadSpinner();
      }

      void serviceSelector_SelectionChanged(object sender, KVPair<string, object> newSelection)
      {
         CurrentCategory = newSelection.Key;
      }

      /// <summary>
      /// Always offers DGPS then PPP, passing index 0, DGPS, as the selection.
      /// </summary>
      private void LoadSpinner()
      {
         ObservableCollection<KVPair<string, object>> options = new ObservableCollection<KVPair<string, object>>();
         options.Add(new KVPair<string, object>(cDGPS, cDGPS));
         options.Add(new KVPair<string, object>(cPPP, cPPP));
         serviceSelector.LoadItems(options, 0);
      }

      private string GetServiceName(PositionService service)
      {
         // Looks up the descriptor for the GPS-only constellation; the name shown comes from that
         // descriptor.
         IServiceDesc desc = ServiceDirectory.GetDesc(service, PositionConstellation.GPSOnly);
         return desc.Name;
      }

      protected void OnElevMaskTick()
      {
         try
         {
            RaisePropertyChanged("CurrentCategory");
            RaisePropertyChanged("ElevationMask");
            RaisePropertyChanged("CanSetElevationMask");
            // Overlay visibility is recomputed every tick from CanSetElevationMask, so it follows
            // category changes without a handler of its own.
            warningOverlay.Visibility = CanSetElevationMask ? Visibility.Collapsed : Visibility.Visible;
         }
         catch (Exception e)
         {
            EventReport evnt = new EventReport("Caught Exception", EventType.Error, "System", e.Message);
            EventLogger.TheEventLog.Add(evnt);
         }
      }

      // This gets called when an event fires, and forwards to the above OnElevMaskTick
      public void OnElevMaskTick(object sender, EventArgs args)
      {
         OnElevMaskTick();
      }

      private void Edit_Click(object sender, RoutedEventArgs e)
      {
         DeviceWindow parent = (DeviceWindow)Window.GetWindow(this);
         EditElevMaskPage page = new EditElevMaskPage(currentService, CurrentServiceName);
         page.PageIndex = DeviceWindow.Navigator.CurrentIndex;
         // ShowDialog blocks until the editor closes; the tick then runs at once so a new mask
         // shows without waiting for the timer.
         page.ShowDialog();

         OnElevMaskTick();
      }

      private void Page_Unloaded(object sender, System.Windows.RoutedEventArgs e)
      {
         // Remove the tick handler when unloading
         IXMETRA.Timer.UI.Remove(OnElevMaskTick);
         // A new delegate for the same target and method removes the one added in Page_Loaded;
         // leaving it attached would keep the singleton calling this page.
         algorithms.PropertyChanged -= new PropertyChangedEventHandler(algorithms_PropertyChanged);
      }

      #endregion

      #region INotifyPropertyChanged Members

      PropertyChangedEventHandler propertyChanged;

      public event PropertyChangedEventHandler PropertyChanged
      {
         // Synchronized accessors lock the page instance, so subscribing and unsubscribing from
         // different threads can't interleave.
         [MethodImpl(MethodImplOptions.Synchronized)]
         add { propertyChanged += value; }

         [MethodImpl(MethodImplOptions.Synchronized)]
         remove { propertyChanged -= value; }
      }

      public void RaisePropertyChanged(string propertyName)
      {
         if (propertyChanged != null)
         {
            propertyChanged(this, new PropertyChangedEventArgs(propertyName));
         }
      }

      #endregion
   }
}
