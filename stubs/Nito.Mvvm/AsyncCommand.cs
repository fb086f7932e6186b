// Stand-in for Nito.Mvvm.Async's AsyncCommand: an ICommand that runs an async delegate, cannot run again
// while a run is under way, and keeps the run (with any failure) in Execution.
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Nito.Mvvm
{
    public sealed class AsyncCommand : ICommand
    {
        private readonly Func<Task> _executeAsync;

        public AsyncCommand(Func<Task> executeAsync)
        {
            _executeAsync = executeAsync;
        }

        public event EventHandler CanExecuteChanged;

        public NotifyTask Execution { get; private set; }

        public bool IsExecuting => Execution != null && !Execution.IsCompleted;

        public bool CanExecute(object parameter) => !IsExecuting;

        public async void Execute(object parameter)
        {
            Execution = NotifyTask.Create(_executeAsync);
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            await Execution.Task.ContinueWith(_ => { }, TaskScheduler.Current);
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
