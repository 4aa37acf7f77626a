/*
 * Coordinates six target configuration panels, which are built from one shared worker and kept
 * both in separate fields and in a list where index i-1 holds target i. Focus and edit-state
 * changes from any panel arrive through one PropertyChanged handler. That handler makes the target
 * the only active one, moves the two-page view toward its page, and locks editing on the other
 * panels while it edits. When an enabled panel applies its configuration, every other panel is
 * disabled and re-applied, and Update pushes the worker's target data into the panels by position.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Dravonix.Work;
using IXMETRA;

namespace Dravonix.Model
{
   //ORI_Model_202_14_0: TargetConfigTabModel
   public class TargetConfigTabModel : TargetConfigTabBase
   {
      /// <summary>
      /// Re-entrancy guard for config_PropertyChanged: while a Focused or IsEditing change is being
      /// handled, change events raised by the panels it touches are ignored.
      /// </summary>
      bool isUpdating = false;

      //ORI_Model_201_26_0
      #region ActiveIdent
      int activeIdent = -1;
      /// <summary>
      /// One-based number of the active target, or -1 when none is active, which includes after
      /// SetActive with a number outside 1..6.
      /// </summary>
      public int ActiveIdent { get { return activeIdent; } }

      /// <summary>
      /// Activates only target ident and deactivates the others, first executing Clear on any other
      /// panel that is mid-edit. It then steps the view one page toward ident's page, and with two
      /// pages one step is enough. If the active panel does not allow editing, SetActiveEditing
      /// lifts the edit lock on all panels.
      /// </summary>
      public void SetActive(int ident)
      {
         int n = configs.Count;

         activeIdent = -1;

         bool allowEdit = true;
         for (int i = 1; i <= n; ++i)
         {
            TargetConfigModel model = configs[i- 1];
            if (ident == i)
            {
               model.SetActive(true);
               allowEdit = model.EditEnabled;
               activeIdent = ident;
            }
            else
            {               
               if (model.IsEditing)
               {
                  model.Clear.Execute(null);
               }
               model.SetActive(false);
            }
         }

         // Integer division maps targets to pages: ident 3 gives (2/3)+1 = 1, and ident 4 gives
         // (3/3)+1 = 2.
         int matchingPage = ((ident - 1) / nmrTargetsPerPage) + 1;

         if (Page < matchingPage)
         {
            OnToNextPage();
         }
         else if (Page > matchingPage)
         {
            OnToPrevPage();
         }

         // allowEdit stays true when ident matches no panel, so the edit locks are then left as
         // they are.
         if (!allowEdit)
         {
            SetActiveEditing(ident, false);
         }
      }

      /// <summary>
      /// With isEditing true, only target ident may edit and every other panel is locked; with
      /// false, all panels are unlocked. For example, target 2 starting an edit disables editing on
      /// 1, 3, 4, 5 and 6.
      /// </summary>
      void SetActiveEditing(int ident, bool isEditing)
      {
         int n = configs.Count;

         for (int i = 1; i <= n; ++i)
         {
            TargetConfigModel model = configs[i - 1];
            if (isEditing)
            {
               if (ident == i)
               {
                  model.SetEditEnabled(true);
               }
               else
               {
                  model.SetEditEnabled(false);
               }
            }
            else
            {
               model.SetEditEnabled(true);
            }
         }
      }

      /// <summary>
      /// Numbers outside 1..6 match no case and change nothing. The new IsEnabled value is pushed
      /// through the panel's own Apply command, but only when that command can execute.
      /// </summary>
      private void SetEnabled(int ident, bool enabled)
      {         
         TargetConfigModel model =null;

         switch (ident)
         {
            case 1: model = config1; break;
            case 2: model = config2; break;
            case 3: model = config3; break;
            case 4: model = config4; break;
            case 5: model = config5; break;
            case 6: model = config6; break;
         }

         if (model != null)
         {
            model.IsEnabled = enabled;
            if (model.Apply.CanExecute(null))
            {
               model.Apply.Execute(null);
            }
         }
      }
      #endregion

      //ORI_Model_201_30_0
      #region Pages
      int nmrPage = 2;
      /// <summary>
      /// Six targets split into nmrPage pages of this size; SetActive's page calculation depends on
      /// both values.
      /// </summary>
      int nmrTargetsPerPage = 3;

      /// <summary>
      /// The base handler runs first, even when the page is already the last one. On reaching
      /// nmrPage, forward navigation is blocked and backward navigation is allowed.
      /// </summary>
      protected override void OnToNextPage()
      {
         base.OnToNextPage();

         if (Page == nmrPage) return;
         Page += 1;

         if (Page == nmrPage)
         {
             SetToNextAllowed(false);
             SetToPrevAllowed(true);
         }
      }

      /// <summary>
      /// Mirrors OnToNextPage: steps back one page and stops at page 1, where backward navigation
      /// is blocked and forward navigation is allowed.
      /// </summary>
      protected override void OnToPrevPage()
      {
         base.OnToPrevPage();

         if (Page == 1) return;
         Page -= 1;

         if (Page == 1)
         {
             SetToNextAllowed(true);
             SetToPrevAllowed(false);
         }
      }
      #endregion

      TargetConfigModel config1;
      TargetConfigModel config2;
      TargetConfigModel config3;
      TargetConfigModel config4;
      TargetConfigModel config5;
      TargetConfigModel config6;

      /// <summary>
      /// Holds the same six panels as config1..config6, in target order; the 1..n loops depend on
      /// index i-1 holding target i.
      /// </summary>
      ArrayList<TargetConfigModel> configs;
      
      Work.IWorker worker;

      /// <summary>
      /// Panels are created and listed before handlers are attached, and Config1..Config6 receive
      /// the same instances that the handlers compare senders against. Navigation starts with
      /// forward allowed and backward blocked.
      /// </summary>
      public TargetConfigTabModel(Work.IWorker worker)
      {
         this.worker = worker;

         configs = new ArrayList<TargetConfigModel>();

         config1 = new TargetConfigModel(worker);
         configs.Add(config1);

         config2 = new TargetConfigModel(worker);
         configs.Add(config2);

         config3 = new TargetConfigModel(worker);
         configs.Add(config3);

         config4 = new TargetConfigModel(worker);
         configs.Add(config4);

         config5 = new TargetConfigModel(worker);
         configs.Add(config5);

         config6 = new TargetConfigModel(worker);
         configs.Add(config6);

         config1.TargetTitle = "Target T1";
         config2.TargetTitle = "Target T2";
         config3.TargetTitle = "Target T3";
         config4.TargetTitle = "Target T4";
         config5.TargetTitle = "Target T5";
         config6.TargetTitle = "Target T6";

         config1.PropertyChanged += config_PropertyChanged;
         config2.PropertyChanged += config_PropertyChanged;
         config3.PropertyChanged += config_PropertyChanged;
         config4.PropertyChanged += config_PropertyChanged;
         config5.PropertyChanged += config_PropertyChanged;
         config6.PropertyChanged += config_PropertyChanged;

         config1.ConfigApplied += config_ConfigApplied;
         config2.ConfigApplied += config_ConfigApplied;
         config3.ConfigApplied += config_ConfigApplied;
         config4.ConfigApplied += config_ConfigApplied;
         config5.ConfigApplied += config_ConfigApplied;
         config6.ConfigApplied += config_ConfigApplied;

         Config1 = config1;
         Config2 = config2;
         Config3 = config3;
         Config4 = config4;
         Config5 = config5;
         Config6 = config6;

         SetToNextAllowed(true);
         SetToPrevAllowed(false);
      }

      /// <summary>
      /// When an enabled panel applies, every other panel is disabled and re-applied. SetEnabled
      /// clears IsEnabled before running Apply, so if those applies raise this event, the IsEnabled
      /// check stops them from disabling further panels.
      /// </summary>
      void config_ConfigApplied(object sender, EventArgs e)
      {
         if (ReferenceEquals(sender, config1))
         {
            if (config1.IsEnabled)
            {
               SetEditEnabledAllExcept(1);
            }
         }
         else if (ReferenceEquals(sender, config2))
         {
            if (config2.IsEnabled)
            {
               SetEditEnabledAllExcept(2);
            }
         }
         else if (ReferenceEquals(sender, config3))
         {
            if (config3.IsEnabled)
            {
               SetEditEnabledAllExcept(3);
            }
         }
         else if (ReferenceEquals(sender, config4))
         {
            if (config4.IsEnabled)
            {
               SetEditEnabledAllExcept(4);
            }
         }
         else if (ReferenceEquals(sender, config5))
         {
            if (config5.IsEnabled)
            {
               SetEditEnabledAllExcept(5);
            }
         }
         else if (ReferenceEquals(sender, config6))
         {
            if (config6.IsEnabled)
            {
               SetEditEnabledAllExcept(6);
            }
         }
      }

      /// <summary>
      /// Disables every target except targetNumber; for example, 4 disables 1, 2, 3, 5 and 6.
      /// </summary>
      private void SetEditEnabledAllExcept(int targetNumber)
      {
         int n = configs.Count;

         for (int i = 1; i <= n; ++i)
         {
            if (i != targetNumber)
            {
               SetEnabled(i, false);
            }
         }
      }

      /// <summary>
      /// Identifies the sender by reference and ignores property names other than Focused and
      /// IsEditing. The finally block resets the guard even if a handler throws; otherwise every
      /// later panel event would be ignored.
      /// </summary>
      void config_PropertyChanged(object sender, PropertyChangedEventArgs e)
      {
         if (isUpdating) return;

         isUpdating = true;
         try
         {
            if (e.PropertyName == "Focused")
            {
               if (ReferenceEquals(sender, config1))
               {
                  SetActive(1);
               }
               else if (ReferenceEquals(sender, config2))
               {
                  SetActive(2);
               }
               else if (ReferenceEquals(sender, config3))
               {
                  SetActive(3);
               }
               else if (ReferenceEquals(sender, config4))
               {
                  SetActive(4);
               }
               else if (ReferenceEquals(sender, config5))
               {
                  SetActive(5);
               }
               else if (ReferenceEquals(sender, config6))
               {
                  SetActive(6);
               }
            }
            else if (e.PropertyName == "IsEditing")
            {
               if (ReferenceEquals(sender, config1))
               {
                  SetActiveEditing(1, config1.IsEditing);
               }
               else if (ReferenceEquals(sender, config2))
               {
                  SetActiveEditing(2, config2.IsEditing);
               }
               else if (ReferenceEquals(sender, config3))
               {
                  SetActiveEditing(3, config3.IsEditing);
               }
               else if (ReferenceEquals(sender, config4))
               {
                  SetActiveEditing(4, config4.IsEditing);
               }
               else if (ReferenceEquals(sender, config5))
               {
                  SetActiveEditing(5, config5.IsEditing);
               }
               else if (ReferenceEquals(sender, config6))
               {
                  SetActiveEditing(6, config6.IsEditing);
               }
            }
         }
         finally
         {
            isUpdating = false;
         }
      }

      /// <summary>
      /// Entries beyond the sixth are dropped, and panels beyond the data's count keep their
      /// previous values.
      /// </summary>
      public void Update()
      {
         IArray<ITargetConfig> configData = worker.TargetsConfig.Targets;
         int n = configData.Count;

         for (int i = 0; i < n; ++i)
         {
            if (i > configs.Count - 1) return; // not enough configs. Need to recompile with more comp preview panels

            configs[i].UpdateFromConfig(configData[i]);
         }
      }

      /// <summary>
      /// Uses the Config1..Config6 properties, which the constructor set to the same instances as
      /// the fields.
      /// </summary>
      public void SetCurrentCharSelection(bool selectCurrentChar)
      {
         Config1.SetCurrentCharSelection(selectCurrentChar);
         Config2.SetCurrentCharSelection(selectCurrentChar);
         Config3.SetCurrentCharSelection(selectCurrentChar);
         Config4.SetCurrentCharSelection(selectCurrentChar);
         Config5.SetCurrentCharSelection(selectCurrentChar);
         Config6.SetCurrentCharSelection(selectCurrentChar);
      }

   }//TargetConfigTabModel
}
