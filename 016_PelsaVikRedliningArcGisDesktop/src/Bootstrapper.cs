/*
 * Adapts the Caliburn.Micro bootstrapper to a MEF container supplied by the caller, so
 * single-service lookups, collection lookups and import satisfaction are all answered by that
 * container. The constructor stores the container and dispatcher before calling Initialize, and
 * only the executing assembly is offered to the framework for discovery.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Reflection;
using System.Windows.Threading;
using Caliburn.Micro;

namespace PelsaVik.Redlining.ArcGisDesktop
{
	public class Bootstrapper : BootstrapperBase
	{
		private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private readonly CompositionContainer _container;

        public Bootstrapper(Dispatcher dispatcher, CompositionContainer container)
			: base(useApplication:true)
		{
			_container = container;
		    Dispatcher = dispatcher;
			// Runs last because the framework's initialization may call the overrides below, which
			// read _container.
			Initialize();
		}

	    public Dispatcher Dispatcher { get; }

	    protected override void Configure()
		{
			base.Configure();
        }

		protected override object GetInstance(Type serviceType, string key)
		{
			if (string.IsNullOrEmpty(key) && serviceType == null)
			{
				return null;
			}

			// An explicit key takes precedence; otherwise the contract name MEF derives from the
			// type is used.
			string contract = string.IsNullOrEmpty(key) ? AttributedModelServices.GetContractName(serviceType) : key;
			var exports = _container.GetExportedValues<object>(contract).ToList();

			if (exports.Any())
			{
				// Several matching exports are not an error: the first one is returned.
				return exports.First();
			}
			throw new Exception(string.Format("Could not locate any instances of contract {0}.", contract));
		}

		protected override IEnumerable<object> GetAllInstances(Type serviceType)
		{
			return _container.GetExportedValues<object>(AttributedModelServices.GetContractName(serviceType));
		}

		protected override void BuildUp(object instance)
		{
			AttributedModelServices.SatisfyImportsOnce(_container, instance);
		}

		protected override IEnumerable<Assembly> SelectAssemblies()
		{
			#region [Assemblies]
			var assemblyList = new List<Assembly>()
			{
				Assembly.GetExecutingAssembly(),
			};
			#endregion

            return assemblyList.Distinct();
        }
	}
}
