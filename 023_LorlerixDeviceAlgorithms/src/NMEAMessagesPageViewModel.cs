/*
 * Backs a wizard page where the user ticks NMEA messages on a checkbox text wheel.
 * selectedNMEAStrings mirrors the ticked items: it is rebuilt from the algorithm's current outputs
 * when the list loads, changed by the four commands, and copied into NMEASetup.NMEAStrings by
 * GetNMEASettings. GGA and GGX are kept apart when either is enabled on its own, and
 * DisplayWarning is raised when GLL is chosen alongside GGA or GGX. Each change ends with
 * FireModelChanged so the view refreshes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Lorlerix.API.Logging;
using Lorlerix.Device.Generic.UI;
using Lorlerix.Device.LD6;

namespace Lorlerix.Device.Algorithms
{
   public class NMEAMessagesPageViewModel : NMEAWizardPageViewModelBase
   {
      private const string GGA = "GGA";
      private const string GGX = "GGX";
      private const string GLL = "GLL";

      /// <summary>
      /// Each command is created on first access of its property and reused after that.
      /// </summary>
      private RelayCommand _enableall_click = null;
      private RelayCommand _disableall_click = null;
      private RelayCommand _enable_click = null;
      private RelayCommand _disable_click = null;

      private LD6LCDTextWheel output = new LD6LCDTextWheel();
      /// <summary>
      /// Names of the messages currently ticked; GetNMEASettings publishes exactly this list.
      /// </summary>
      private List<string> selectedNMEAStrings = new List<string>();

      public NMEAMessagesPageViewModel(NMEASetup comSetup, string pageIndex)
         : base(comSetup, pageIndex)
      {
         DisplayWarning = false;
      }

      public LD6LCDTextWheel Output
      {
         get { return output; }
         set { output = value; }
      }

      public bool DisplayWarning { get; set; }

      public override String PageDisplayName
      {
         get 
         { 
            return "Select Messages"; 
         }
      }

      public ObservableCollection<TextWheelItem> populateList()
      {
         try
         {
            ObservableCollection<TextWheelItem> listOfNMEAStrings = new ObservableCollection<TextWheelItem>();
            // Clearing first makes the selection reflect only the outputs found below, so a reload
            // discards unsaved ticks.
            selectedNMEAStrings.Clear();
            if (AddInUI.Instance.TheOutputList != null)
            {
               List<string> outputs = AddInUI.Instance.GetOutput(NMEASetup.AlgorithmNumber);
               DisplayWarning = outputs != null && outputs.Contains(GLL) && (outputs.Contains(GGA) || outputs.Contains(GGX));
               for (int i = 0; i < AddInUI.Instance.TheOutputList.Count; i++)
               {
                  string output = AddInUI.Instance.TheOutputList[i];
                  TextWheelItem item = new TextWheelItem(output);
                  // Only names present in both TheOutputList and the algorithm's outputs start
                  // ticked, and each match is removed from outputs once used.
                  if (outputs != null && outputs.Contains(output))
                  {
                     outputs.Remove(output);
                     item.IsSelectedItem = true;
                     selectedNMEAStrings.Add(output);
                  }
                  item.ShowCheckboxIcon = true;
                  listOfNMEAStrings.Add(item);
               }
            }
            // The warning follows the selection just built: outputs GLL and GGA give true, while
            // GLL alone gives false.
            DisplayWarning = selectedNMEAStrings.Contains(GLL) && (selectedNMEAStrings.Contains(GGA) || selectedNMEAStrings.Contains(GGX));
            return listOfNMEAStrings;
         }
         catch (Exception e)
         {
            AddInUI.LogEvent("Caught exception", e.ToString(), EventType.Error);
         }

         // Reached only after an exception has been logged; callers then get null instead of a
         // list.
         return null;
      }

      public override void GetNMEASettings()
      {
         // Replaces the setup's message list rather than appending to it.
         NMEASetup.NMEAStrings.Clear();
         foreach (string s in selectedNMEAStrings)
         {
            NMEASetup.NMEAStrings.Add(s);
         }
      }

      public override Boolean SettingsAreValid()
      {
         // Any selection, including an empty one, is accepted.
         return true;
      }

      public override void SetSelectedItem()
      {
         // Reloads the wheel, then re-ticks items by exact name against the algorithm's outputs
         // fetched again; if none are returned, the ticks set by populateList stay.
         Output.loadList(populateList());
         List<string> outputs = AddInUI.Instance.GetOutput(NMEASetup.AlgorithmNumber);
         if (outputs != null)
         {
            for (int i = 0; i < Output.ItemList.Count; i++)
            {
               TextWheelItem item = Output.ItemList[i];
               item.ShowCheckboxIcon = true;
               item.IsSelectedItem = outputs != null && outputs.Contains(Output.ItemList[i].Name);
            }
         }
         FireModelChanged();
      }

      public ICommand EnableAll_Click
      {
         get
         {
            if (_enableall_click == null)
            {
               _enableall_click = new RelayCommand(() => EnableAllClick());
            }          
            return _enableall_click;
         }
      }

      private void EnableAllClick()
      {
         selectedNMEAStrings.Clear();
         for (int i = 0; i < Output.ItemList.Count; i++)
         {
            // GGX is left unticked, so enabling all keeps GGA and GGX apart with GGA chosen; every
            // other item is ticked and added to the selection.
            if (Output.ItemList[i].Name == GGX)
            {
               Output.ItemList[i].IsSelectedItem = false;
            }
            else
            {
               selectedNMEAStrings.Add(Output.ItemList[i].Name);
               TextWheelItem item = Output.ItemList[i];
               item.IsSelectedItem = true;
            }
         }
         // Raised regardless of which items the list holds.
         DisplayWarning = true;
         FireModelChanged();
      }

      public ICommand DisableAll_Click
      {
         get
         {
            if (_disableall_click == null)
            {
               _disableall_click = new RelayCommand(() => DisableAllClick());
            }
            return _disableall_click;
         }
      }

      private void DisableAllClick()
      {
         selectedNMEAStrings.Clear();

         for (int i = 0; i < Output.ItemList.Count; i++)
         {
            TextWheelItem item = Output.ItemList[i];
            item.IsSelectedItem = false;
         }
         DisplayWarning = false;
         FireModelChanged();
      }

      public ICommand Enable_Click
      {
         get
         {
            if (_enable_click == null)
            {
               _enable_click = new RelayCommand(() => EnableClick());
            }
            return _enable_click;
         }
      }

      private void EnableClick()
      {
         // Acts on the wheel's highlighted item and does nothing when none is highlighted.
         TextWheelItem item = Output.SelectedItem;
         if (item == null)
         {
            return;
         }
         string nmeaMessage = item.Name;
         bool itemFound = false;
         // The duplicate check is case-insensitive, while the GGA, GGX and GLL checks below use
         // exact names.
         for (int i = 0; i < selectedNMEAStrings.Count; i++)
         {
            if (string.Compare(selectedNMEAStrings[i], nmeaMessage, true) == 0)
            {
               itemFound = true;
            }
         }
         
         if (!itemFound)
         {
            // Example: with selection {GGX, GLL}, enabling GGA unticks and drops GGX, sets the
            // warning because GLL remains, then adds GGA, giving {GLL, GGA}.
            if (nmeaMessage == GGA)
            {
               // when enabling GGA, disable GGX if enabled
               if (selectedNMEAStrings.Contains(GGX))
               {
                  TextWheelItem twi = FindTextWheelItem(GGX);
                  if (twi != null)
                  {
                     twi.IsSelectedItem = false;
                  }
                  selectedNMEAStrings.Remove(GGX);
               }
               DisplayWarning = selectedNMEAStrings.Contains(GLL);
            }
            else if (nmeaMessage == GGX)
            {
               // when enabling GGX, disable GGA if enabled
               if (selectedNMEAStrings.Contains(GGA))
               {
                  TextWheelItem twi = FindTextWheelItem(GGA);
                  if (twi != null)
                  {
                     twi.IsSelectedItem = false;
                  }
                  selectedNMEAStrings.Remove(GGA);
               }
               DisplayWarning = selectedNMEAStrings.Contains(GLL);
            }
            else if (nmeaMessage == GLL)
            {
               // when enabling GLL, only issue warning if GGA/GGX req'd
               DisplayWarning = selectedNMEAStrings.Contains(GGA) || selectedNMEAStrings.Contains(GGX);
            }
            selectedNMEAStrings.Add(nmeaMessage);
         }
         // The item is ticked even when it was already selected, keeping the wheel in step with
         // selectedNMEAStrings.
         item.IsSelectedItem = true;
         FireModelChanged();
      }

      /// <summary>
      /// Linear search by exact name that returns null when no item matches; callers check for null
      /// before unticking.
      /// </summary>
      private TextWheelItem FindTextWheelItem(string itemName)
      {
         foreach (TextWheelItem item in Output.ItemList)
         {
            if (item.Name == itemName)
            {
               return item;
            }
         }
         return null;
      }

      public ICommand Disable_Click
      {
         get
         {
            if (_disable_click == null)
            {
               _disable_click = new RelayCommand(() => DisableClick());
            }
            return _disable_click;
         }
      }

      private void DisableClick()
      {
         TextWheelItem item = Output.SelectedItem;
         if (item == null)
         {
            return;
         }
         string nmeaMessage = item.Name;
         // The loop compares names case-insensitively, while List.Remove deletes the first entry
         // exactly equal to the item's name.
         for (int i = 0; i < selectedNMEAStrings.Count; i++)
         {
            if (string.Compare(selectedNMEAStrings[i], nmeaMessage, true) == 0)
            {
               selectedNMEAStrings.Remove(nmeaMessage);
            }
         }
         item.IsSelectedItem = false;
         // Recomputed from what remains: disabling GGA from {GGA, GLL} clears the warning.
         DisplayWarning = selectedNMEAStrings.Contains(GLL) && (selectedNMEAStrings.Contains(GGA) || selectedNMEAStrings.Contains(GGX));
         FireModelChanged();
      }
   }
}
