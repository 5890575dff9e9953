/*
 * Two ICommand implementations that wrap delegates, one without a parameter and one with a typed
 * parameter. Availability comes from the optional predicate. WPF asks again whenever the command
 * manager raises RequerySuggested, so neither class raises CanExecuteChanged itself.
 */
using System;
using System.Windows.Input;

namespace SybeTra.Mvvm.Commands
{
    /// <summary>
    /// A command running a delegate; WPF asks again whether it can run whenever the command manager
    /// suggests it.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public RelayCommand(Action execute, Func<bool> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            // With no predicate, the command is always available.
            return _canExecute == null || _canExecute();
        }

        public void Execute(object parameter)
        {
            _execute();
        }
    }

    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        public RelayCommand(Action<T> execute, Func<T, bool> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            // The command parameter is cast to T, so a parameter of another type, or null when T
            // is a value type, throws here and in Execute.
            return _canExecute == null || _canExecute((T)parameter);
        }

        public void Execute(object parameter)
        {
            _execute((T)parameter);
        }
    }
}
