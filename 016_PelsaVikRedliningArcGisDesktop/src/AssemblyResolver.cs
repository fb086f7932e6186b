using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Common.Logging;

namespace PelsaVik.Redlining.ArcGisDesktop
{
	/// <summary>
	/// Provides advanced assembly-resolution capabilities to assist applications
	/// that utilize assemblies distributed from a central directory.
	/// </summary>
	/// <remarks>
	/// <para>
	/// This class is meant to streamline the development and distribution of
	/// .NET applications that utilize assemblies that are deployed from a
	/// common distribution location location (such as a "plugins" folder).
	/// Often, when dealing with applications like this, developers tend to
	/// have to perform special steps to ensure that all assemblies are
	/// available when loading dependant assemblies (since by default the
	/// CLI only checks in the working-directory and the binary base directory).
	/// </para>
	/// <para>
	/// The goal of this class is to create a  zero-configuration support system
	/// for loading dependant assemblies from the same directory that the dependant
	/// assembly was loaded from.
	/// </para>
	/// <para>
	/// Developers wishing to take advantage of this functionality need only
	/// instantiate one <c>AssemblyResolver</c> object during application 
	/// initialization.
	/// </para>
	/// <example>
	/// To use this class in your own utility, simply:
	/// <code>
	/// new AssemblyResolver();
	/// </code>
	/// </example>
	/// </remarks>
	internal class AssemblyResolver
	{
		private static readonly ILog Log = LogManager.GetLogger<AssemblyResolver>();

		private readonly HashSet<string> _ignorableAssemblies;
		private readonly string _assemblyFolder;

		/// <summary>
		/// Initializes an instance of the <c>AssemblyResolver</c> class.
		/// </summary>
		public AssemblyResolver()
			: this(new HashSet<string>())
		{ }

		/// <summary>
		/// Initializes an instance of the <c>AssemblyResolver</c> class which
		/// will skip loading the indicated assemblies when attempting to load 
		/// dependant assemblies from the application's distribution-directory.
		/// </summary>
		public AssemblyResolver(HashSet<string> ignorableAssemblies)
		{
			_ignorableAssemblies = ignorableAssemblies;
			// The folder is taken from this assembly's own file location, so companion libraries
			// are found beside the add-in rather than beside the host executable.
			_assemblyFolder = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			AdviseToAppDomainEvents();
		}

		private void AdviseToAppDomainEvents()
		{
			// The handler is never removed, so each instance stays subscribed for the life of the
			// AppDomain; creating several adds several handlers.
			AppDomain.CurrentDomain.AssemblyResolve += CurrentDomainOnAssemblyResolve;
		}

		private Assembly CurrentDomainOnAssemblyResolve(object sender, ResolveEventArgs e)
		{
			Assembly assembly = null;
			if (ShouldAttemptToResolveAssembly(e))
			{
				// An assembly already loaded under the exact full name is reused first, so a
				// second copy is not loaded from disk.
				assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(x => x.FullName == e.Name);

				if (assembly == null)
				{
					assembly = LoadAssemblyFromFolder(e);
					if (assembly != null)
					{
						Log.Debug($"Resolved assembly [{e.Name}] to [{assembly.Location}]");
					}
					else
					{
						// Returning null lets other handlers or the runtime continue and report
						// the load failure.
						Log.WarnFormat("Unresolved assembly [{0}] requested by [{1}]", e.Name, e.RequestingAssembly != null ? e.RequestingAssembly.FullName : "(null)");
					}
				}
			}
			return assembly;
		}

		private bool ShouldAttemptToResolveAssembly(ResolveEventArgs e)
		{
			var name = e.Name;
			// Satellite resource and serializer assemblies are skipped because a missing one is
			// normal and the runtime falls back on its own.
			return !name.Contains(".resources")
				&& !name.Contains(".XmlSerializers")
				&& !_ignorableAssemblies.Contains(AssemblyFileName(name));
		}

		private static string AssemblyFileName(string name)
		{
			return name.Split(new [] { ',' }, StringSplitOptions.RemoveEmptyEntries).First();
		}

		private Assembly LoadAssemblyFromFolder(ResolveEventArgs e)
		{
			Assembly assembly = null;
			var assemblyFileName = AssemblyFileName(e.Name);
			if (!string.IsNullOrEmpty(assemblyFileName))
			{
				if (!assemblyFileName.EndsWith(".dll", StringComparison.OrdinalIgnoreCase))
				{
					// Only ".dll" is probed, so a dependency shipped as an ".exe" is not found
					// here.
					assemblyFileName += ".dll";
				}
				var projectedPath = System.IO.Path.Combine(_assemblyFolder, assemblyFileName);
				if (System.IO.File.Exists(projectedPath))
				{
					// LoadFile ignores version and key, so whatever file has the matching simple
					// name is loaded even if its version differs from the one requested.
					assembly = Assembly.LoadFile(projectedPath);
				}
			}
			
			return assembly;
		}
	}
}
