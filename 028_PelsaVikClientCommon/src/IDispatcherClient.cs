using System;
using System.Threading.Tasks;

namespace PelsaVik.Client.Common
{
    /// <summary>
    /// Runs work on the thread of a UI dispatcher.
    /// </summary>
    public interface IDispatcherClient
    {
        bool CheckAccess();

        T Invoke<T>(Func<T> func);

        void Invoke(Action action);

        void BeginInvoke(Action action);

        void BeginInvoke(Action action, int delay);

        Task<T> InvokeAsync<T>(Func<T> func);

        Task InvokeAsync(Action action);
    }
}
