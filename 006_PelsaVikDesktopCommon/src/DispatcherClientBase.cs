/*
 * Routes work onto one WPF Dispatcher's thread through IDispatcherClient, either blocking
 * (Invoke), queued without waiting (BeginInvoke, optionally after a delay) or awaitable
 * (InvokeAsync), and every member forwards to the dispatcher fixed at construction.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using PelsaVik.Client.Common;

namespace PelsaVik.Desktop.Common; 

public class DispatcherClientBase : IDispatcherClient
{
    private Dispatcher _dispatcher;

    /// <summary>
    /// Reads Application.Current, so it needs a running WPF Application; without one, use the
    /// overload that takes a dispatcher.
    /// </summary>
    public DispatcherClientBase()
    {
        _dispatcher = Application.Current.Dispatcher;
    }

    public DispatcherClientBase(Dispatcher dispatcher)
    {
        _dispatcher = dispatcher;
    }

    public bool CheckAccess()
    {
        return _dispatcher.CheckAccess();
    }

    public T Invoke<T>(System.Func<T> func)
    {
        return _dispatcher.Invoke(func);
    }

    public void Invoke(System.Action action)
    {
        _dispatcher.Invoke(action);
    }

    public void BeginInvoke(System.Action action)
    {
        _dispatcher.BeginInvoke(action);
    }

    /// <summary>
    /// The delay is in milliseconds and the wait happens off the dispatcher, so this returns at
    /// once and the action is queued only after the delay.
    /// </summary>
    public void BeginInvoke(System.Action action, int delay)
    {
        Task.Delay(delay).ContinueWith(_ => _dispatcher.BeginInvoke(action));
    }

    public async Task<T> InvokeAsync<T>(System.Func<T> func)
    {
        return await _dispatcher.InvokeAsync(func);
    }

    public async Task InvokeAsync(System.Action action)
    {
        await _dispatcher.InvokeAsync(action);
    }
}
