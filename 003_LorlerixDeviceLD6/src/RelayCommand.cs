/*
 * Adapts delegates to ICommand, one generic form that casts the command parameter to T and one
 * that ignores it. Execute and CanExecute forward directly to the stored delegates.
 * CanExecuteChanged subscribes to CommandManager.RequerySuggested only when a can-execute delegate
 * was given. Without one, CanExecute is always true and there is nothing to re-query.
 */
using System;
using System.Windows.Input;

namespace Lorlerix.Device.LD6
{
    /// <summary>
    /// Command that relays its execution to a delegate taking a typed parameter.
    /// </summary>
    internal class RelayCommand<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Predicate<T> _canExecute;

        public RelayCommand(Action<T> execute)
            : this(execute, null)
        {
        }

        public RelayCommand(Action<T> execute, Predicate<T> canExecute)
        {
            // Failing here at construction makes Execute's later call of the delegate free of null
            // checks.
            if (execute == null)
                throw new ArgumentNullException("execute");

            _execute = execute;
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            // The cast throws InvalidCastException when the parameter is not a T, and a null
            // parameter throws when T is a value type.
            return _canExecute == null || _canExecute((T)parameter);
        }

        public event EventHandler CanExecuteChanged
        {
            add
            {
                // RequerySuggested keeps only weak references to its handlers, so a subscriber
                // must keep its own delegate alive for it to keep firing.
                if (_canExecute != null)
                    CommandManager.RequerySuggested += value;
            }
            remove
            {
                if (_canExecute != null)
                    CommandManager.RequerySuggested -= value;
            }
        }

        public void Execute(object parameter)
        {
            _execute((T)parameter);
        }
    }

    /// <summary>
    /// Command that relays its execution to a parameterless delegate.
    /// </summary>
    internal class RelayCommand : ICommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public RelayCommand(Action execute)
            : this(execute, null)
        {
        }

        public RelayCommand(Action execute, Func<bool> canExecute)
        {
            if (execute == null)
                throw new ArgumentNullException("execute");

            _execute = execute;
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute();
        }

        public event EventHandler CanExecuteChanged
        {
            add
            {
                if (_canExecute != null)
                    CommandManager.RequerySuggested += value;
            }
            remove
            {
                if (_canExecute != null)
                    CommandManager.RequerySuggested -= value;
            }
        }

        /// <summary>
        /// The command parameter is discarded.
        /// </summary>
        public void Execute(object parameter)
        {
            _execute();
        }
    }
}
