// Stand-in for Nito.Mvvm.Async's NotifyTask: watches a task started without being awaited. A failure,
// even one thrown before the delegate returns its task, is held in Task instead of escaping or going unobserved.
using System;
using System.Threading.Tasks;

namespace Nito.Mvvm
{
    public class NotifyTask
    {
        protected NotifyTask(Task task)
        {
            Task = task;
            // Reading Exception marks a fault as observed.
            _ = task.ContinueWith(t => t.Exception, TaskContinuationOptions.OnlyOnFaulted | TaskContinuationOptions.ExecuteSynchronously);
        }

        public Task Task { get; }

        public bool IsCompleted => Task.IsCompleted;

        public static NotifyTask Create(Task task) => new NotifyTask(task);

        public static NotifyTask Create(Func<Task> asyncAction)
        {
            Task task;
            try
            {
                task = asyncAction();
            }
            catch (Exception ex)
            {
                task = Task.FromException(ex);
            }
            return new NotifyTask(task);
        }

        public static NotifyTask<TResult> Create<TResult>(Func<Task<TResult>> asyncAction)
        {
            Task<TResult> task;
            try
            {
                task = asyncAction();
            }
            catch (Exception ex)
            {
                task = Task.FromException<TResult>(ex);
            }
            return new NotifyTask<TResult>(task);
        }
    }

    public sealed class NotifyTask<TResult> : NotifyTask
    {
        internal NotifyTask(Task<TResult> task) : base(task)
        {
            Task = task;
        }

        public new Task<TResult> Task { get; }
    }
}
