using System.ComponentModel;
using PelsaVik.Client.Common;

namespace PelsaVik.Desktop.Common.Interfaces
{
    /// <summary>
    /// A module told when the shell has loaded.
    /// </summary>
    public interface IShellStateModule : IModule
    {
        void OnShellLoaded(IShell shell);
    }

    /// <summary>
    /// A module that runs work at application startup.
    /// </summary>
    public interface IStartupModule : IModule
    {
        Task OnStartup(string[] args);
    }

    /// <summary>
    /// A module asked at application shutdown; it may set Cancel.
    /// </summary>
    public interface IShutdownModule : IModule
    {
        Task OnShutdown(CancelEventArgs e);
    }
}
