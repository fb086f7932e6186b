using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Common.Logging;

namespace PelsaVik.Redlining.ArcGisDesktop
{
    /// <summary>
    ///     in ArcMap, Assemblies in the main plug-in folder are not scanned for automatically. Because of this I explicitly
    ///     load the referenced assemblies
    /// </summary>
    internal static class AssemblyResolutionInitializer
    {
        private static readonly ILog Log;

        /// <summary>
        ///     static constructor will be called once when first calling this class.
        /// </summary>
        static AssemblyResolutionInitializer()
        {
            // The logger is created before the handler is attached, so the handler can log from
            // its first call.
            Log = LogManager.GetLogger(typeof(AssemblyResolutionInitializer));
            AdviseToAppDomainEvents();
        }
        
        /// <summary>
        ///     Methods that I can use to trigger the static constructor. Won't do anything.
        /// </summary>
        public static void EnsureInitialized()
        {
            //just do nothing as we call the static constructor which takes care of all.
        }

        /// <summary>
        ///     Advises the current app domain to resolve assemblies that are not in the same directory
        /// </summary>
        private static void AdviseToAppDomainEvents()
        {
            // The handler is attached once, in the static constructor, so repeated
            // EnsureInitialized calls never attach it twice.
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomainOnAssemblyResolve;
        }

        /// <summary>
        ///     Resolves the given assembly
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="ResolveEventArgs" /> instance containing the event data.</param>
        /// <returns></returns>
        private static Assembly CurrentDomainOnAssemblyResolve(object sender, ResolveEventArgs e)
        {
            Assembly asm = null;
            // Satellite resource and serializer assemblies are left to the runtime; returning null
            // lets it fall back to its own probing.
            if (!e.Name.Contains(".resources") && !e.Name.Contains(".XmlSerializers"))
            {
                asm = LoadAssemblyFromFolder(e);
                if (asm != null)
                {
                    Log.DebugFormat("Resolved assembly [{0}] to [{1}]", e.Name, asm.Location);
                }
            }

            return asm;
        }

        /// <summary>
        ///     Loads the given assembly from the folder I ma located in!
        /// </summary>
        /// <param name="e">The <see cref="ResolveEventArgs" /> instance containing the event data.</param>
        /// <returns></returns>
        private static Assembly LoadAssemblyFromFolder(ResolveEventArgs e)
        {
            Assembly asm = null;

            var pluginFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // The display name looks like "Name, Version=..., Culture=..."; only the simple name
            // before the first comma is used.
            var name = e.Name.Split(new[] {','}, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();
            if (!string.IsNullOrEmpty(name))
            {
                // A simple name such as "Akavache" becomes "Akavache.dll"; a name already ending
                // in ".dll" is left unchanged.
                if (!name.EndsWith(".dll", StringComparison.OrdinalIgnoreCase))
                {
                    name += ".dll";
                }

                var fixedName = Path.Combine(pluginFolder, name);
                // Returning null when the file is absent lets other AssemblyResolve handlers or
                // the default failure take over.
                if (File.Exists(fixedName))
                {
                    // LoadFile ignores the requested version and loads whatever file sits in the
                    // plug-in folder.
                    asm = Assembly.LoadFile(fixedName);
                }
            }

            return asm;
        }
    }
}
