/*
 * Wraps a parameterless action and an optional predicate as a WPF ICommand; the command parameter
 * is ignored in both.
 */
using System;
using System.Windows.Input;

namespace Ixmebex.KnxPanel.ViewModel
{
    /// <summary>
    /// A command whose sole purpose is to relay its functionality to other
    /// objects by invoking delegates. The default return value for the CanExecute
    /// method is 'true'.
    /// </summary>
    internal class RelayCommand : ICommand
    {
        #region Fields

        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        #endregion

        #region Constructors

        public RelayCommand(Action execute)
            : this(execute, null)
        {
        }

        public RelayCommand(Action execute, Func<bool> canExecute)
        {
            // A null action is rejected at construction, so Execute needs no check.
            if (execute == null)
                throw new ArgumentNullException("execute");

            _execute = execute;
            _canExecute = canExecute;
        }

        #endregion

        #region ICommand Members

        [System.Diagnostics.DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            try
            {
                // With no predicate the command is always enabled; an exception from the predicate
                // disables it instead of propagating.
                return _canExecute == null || _canExecute();
            }
            catch
            {
                return false;
            }
        }

        public event EventHandler CanExecuteChanged
        {
            add
            {
                // Only commands with a predicate can change state, so only they join
                // CommandManager.RequerySuggested. WPF raises that event on input and focus
                // changes and on InvalidateRequerySuggested.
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
            _execute();
        }

        #endregion
    }
}
