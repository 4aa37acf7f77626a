using System;
using System.Windows.Input;

namespace IXMETRA
{
   /// <summary>
   /// A command that performs an IAction while it is allowed. Changing IsAllowed raises
   /// CanExecuteChanged, so bound buttons enable and disable with it.
   /// </summary>
   public class ActionCommand : ICommand
   {
      private IAction action;
      private bool isAllowed;

      public event EventHandler CanExecuteChanged;

      /// <summary>A command with no action; executing it does nothing.</summary>
      public ActionCommand() : this(null)
      {
      }

      public ActionCommand(IAction _action)
      {
         action = _action;
         isAllowed = true;
      }

      public bool IsAllowed
      {
         get { return isAllowed; }
         set
         {
            if (isAllowed == value) return;
            isAllowed = value;
            Utility.FireHandler(CanExecuteChanged, this);
         }
      }

      public bool CanExecute(object parameter)
      {
         return isAllowed;
      }

      public void Execute(object parameter)
      {
         if (!isAllowed || action == null) return;
         action.Perform();
      }
   }
}
