/*
 * Drives IModule instances through the application lifecycle, from setup and async startup through
 * shell loading to shutdown, which receives CancelEventArgs; also finds a module by type.
 */
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using PelsaVik.Desktop.Common.Interfaces;
using PelsaVik.Client.Common;

namespace PelsaVik.Desktop.Common.Services
{
    public interface IModuleManager
    {
        T Find<T>() where T : IModule;

        void TearDown();

        void Setup();

        void Initialize();

        void ShellLoaded(IShell shell);

        Task OnStartup(StartupEventArgs e);

        Task OnShutDown(CancelEventArgs e);
    }
}
