using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace PelsaVik.WindowsPresentation.Data
{
    /// <summary>
    /// A command that calls delegates. CanExecuteChanged is raised by RaiseCanExecuteChanged, and
    /// also whenever WPF suggests a requery when automatic requery is enabled.
    /// </summary>
    public class DelegateCommand : DelegateCommand<object>
    {
        public DelegateCommand(Action execute, Func<bool> canExecute = null, bool isAutomaticRequeryEnabled = false)
            : base(_ => execute(), canExecute == null ? null : _ => canExecute(), isAutomaticRequeryEnabled)
        {
        }
    }

    /// <summary>
    /// A command that calls delegates with the command parameter.
    /// </summary>
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;
        private readonly bool _isAutomaticRequeryEnabled;
        // Strong references: WPF's requery event only holds its handlers weakly.
        private readonly List<EventHandler> _handlers = new List<EventHandler>();

        public DelegateCommand(Action<T> execute, Func<T, bool> canExecute = null, bool isAutomaticRequeryEnabled = false)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
            _isAutomaticRequeryEnabled = isAutomaticRequeryEnabled;
        }

        public event EventHandler CanExecuteChanged
        {
            add
            {
                _handlers.Add(value);
                if (_isAutomaticRequeryEnabled)
                    AddRequery(value);
            }
            remove
            {
                _handlers.Remove(value);
                if (_isAutomaticRequeryEnabled)
                    RemoveRequery(value);
            }
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute((T)parameter);
        }

        public void Execute(object parameter)
        {
            if (CanExecute(parameter))
                _execute((T)parameter);
        }

        public void RaiseCanExecuteChanged()
        {
            foreach (var handler in _handlers.ToArray())
                handler(this, EventArgs.Empty);
        }

        // Kept apart so a command without automatic requery never loads WPF's CommandManager.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void AddRequery(EventHandler handler) => CommandManager.RequerySuggested += handler;

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void RemoveRequery(EventHandler handler) => CommandManager.RequerySuggested -= handler;
    }
}
