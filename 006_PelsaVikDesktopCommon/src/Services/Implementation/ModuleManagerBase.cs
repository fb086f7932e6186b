/*
 * Runs the lifecycle calls of all composed modules in a single order fixed by CompositionOrderer
 * from each module's IOrderable metadata. The module list is built lazily on first access and kept
 * as an array, so each module is instantiated once. Setup, Initialize and TearDown walk it in that
 * order; shell-loaded, startup and shutdown calls go only to modules implementing the matching
 * interface.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using PelsaVik.Client.Common;
using PelsaVik.Desktop.Common.Composition;
using PelsaVik.Desktop.Common.Interfaces;

namespace PelsaVik.Desktop.Common.Services.Implementation
{
    public abstract class ModuleManagerBase : IModuleManager
    {
        private readonly System.Lazy<IList<IModule>> _modules;

        protected ModuleManagerBase(IEnumerable<System.Lazy<IModule, IOrderable>> modules)
        {
            // Nothing is created until the first member needs Modules; ToArray then resolves every
            // Lazy at once and fixes the order.
            _modules = new System.Lazy<IList<IModule>>(() => CompositionOrderer
                .Order(modules)
                .Select(i => i.Value)
                .ToArray());
        }

        private IEnumerable<IModule> Modules => _modules.Value;
        
        public T Find<T>() where T : IModule
        {
            // Returns the first module assignable to T in composition order, or null when none
            // matches.
            return Modules.OfType<T>().FirstOrDefault();
        }

        public virtual void Setup()
        {
            foreach (var module in Modules)
            {
                module.Setup();
            }
        }
        
        public virtual void TearDown()
        {
            // Tear-down uses the same forward order as Setup, not the reverse.
            foreach (var module in Modules)
            {
                module.TearDown();
            }
        }

        public virtual void Initialize()
        {
            foreach (var module in Modules)
            {
                module.Initialize();
            }
        }

        public void ShellLoaded(IShell shell)
        {
            foreach (var module in Modules.OfType<IShellStateModule>())
            {
                module.OnShellLoaded(shell);
            }
        }

        public virtual Task OnStartup(StartupEventArgs e)
        {
            // Startup modules receive an empty argument array; the StartupEventArgs are not read.
            var args = new string[0];
            // All startup modules are started together, and the returned task finishes when every
            // one of them has.
            return Task.WhenAll(Modules.OfType<IStartupModule>().Select(m =>
                m.OnStartup(args)));
        }

        public virtual Task OnShutDown(System.ComponentModel.CancelEventArgs e)
        {
            // Every shutdown module receives the same CancelEventArgs instance.
            return Task.WhenAll(Modules.OfType<IShutdownModule>().Select(m => m.OnShutdown(e)));
        }
    }
}
