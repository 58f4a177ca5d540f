/*
 * Works like the parameterless relay command, but passes the command parameter, cast to T, to both
 * the action and the predicate.
 */
using System;
using System.Windows.Input;

namespace Ixmebex.KnxPanel.ViewModel
{
    /// <summary>
    /// A command whose sole purpose is to 
    /// relay its functionality to other
    /// objects by invoking delegates. The
    /// default return value for the CanExecute
    /// method is 'true'.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    internal class RelayCommand<T> : ICommand
    {
        #region Fields

        readonly Action<T> _execute = null;

        readonly Predicate<T> _canExecute = null;

        #endregion
        #region Constructors

        public RelayCommand(Action<T> execute)
            : this(execute, null)
        {
        }

        public RelayCommand(Action<T> execute, Predicate<T> canExecute)
        {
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
                // The cast runs inside the try, so a parameter of the wrong type, or null when T
                // is a value type, disables the command rather than throwing.
                return _canExecute == null ? true : _canExecute((T)parameter);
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
                // Requery hookup only happens with a predicate; without one, CanExecute is
                // constantly true.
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
            // Here the cast is outside any try, so the same wrong-type or null parameter throws
            // from Execute.
            _execute((T)parameter);
        }
        #endregion
    }
}
