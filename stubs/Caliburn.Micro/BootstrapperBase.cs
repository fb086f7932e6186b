// Stand-in for Caliburn.Micro's WPF platform part (not served): the bootstrapper. Initialize makes
// the platform provider the WPF one, collects the subclass's assemblies in AssemblySource, hooks
// the application's Startup and Exit to OnStartup and OnExit, runs Configure and points IoC at the
// subclass's GetInstance, GetAllInstances and BuildUp (so at the container it configures).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;

namespace Caliburn.Micro
{
    public abstract class BootstrapperBase
    {
        private readonly bool _useApplication;
        private bool _isInitialized;

        protected BootstrapperBase(bool useApplication = true)
        {
            _useApplication = useApplication;
        }

        public void Initialize()
        {
            if (_isInitialized)
                return;
            _isInitialized = true;

            PlatformProvider.Current = new XamlPlatformProvider();
            foreach (var assembly in SelectAssemblies().Where(a => !AssemblySource.Instance.Contains(a)))
                AssemblySource.Instance.Add(assembly);

            var application = _useApplication ? Application.Current : null;
            if (application != null)
            {
                application.Startup += OnStartup;
                application.Exit += OnExit;
            }

            Configure();
            IoC.GetInstance = GetInstance;
            IoC.GetAllInstances = GetAllInstances;
            IoC.BuildUp = BuildUp;
        }

        protected virtual void Configure()
        {
        }

        protected virtual IEnumerable<Assembly> SelectAssemblies()
        {
            return new[] { GetType().Assembly };
        }

        protected virtual object GetInstance(Type service, string key)
        {
            if (service == null)
                throw new InvalidOperationException("Could not locate an instance for key " + key + ".");
            return Activator.CreateInstance(service);
        }

        protected virtual IEnumerable<object> GetAllInstances(Type service)
        {
            return new[] { Activator.CreateInstance(service) };
        }

        protected virtual void BuildUp(object instance)
        {
        }

        protected virtual void OnStartup(object sender, StartupEventArgs e)
        {
        }

        protected virtual void OnExit(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Shows the view model of the given type, from IoC, as a window through the window manager.
        /// </summary>
        protected Task DisplayRootViewForAsync(Type viewModelType)
        {
            var viewModel = IoC.GetInstance(viewModelType, null);
            return IoC.Get<IWindowManager>().ShowWindowAsync(viewModel);
        }

        protected Task DisplayRootViewForAsync<TViewModel>()
        {
            return DisplayRootViewForAsync(typeof(TViewModel));
        }
    }
}
