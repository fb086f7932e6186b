using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using Microsoft.Win32;

namespace PelsaVik.Redlining.ArcGisDesktop.Debugging
{
    /// <summary>
    ///     Describes the COM interface implemented by a COM object.
    ///     within ArcGIS there is a special file per COM object which lists each member of the COM object and what interfaces
    ///     Each interface describes the methods and parameters of each interface, so we can begin to understand the
    ///     expected arguments for each function, and how to get and set properties and when to liste to which events.
    /// </summary>
    internal class DescribeComObject : IDisposable
    {
        /// <summary>
        /// Type libraries are loaded on first use, so a missing ArcGIS 10.2 install only throws
        /// when an interface list is first requested.
        /// </summary>
        private readonly Lazy<IList<ITypeLib>> _typeLibraries = new Lazy<IList<ITypeLib>>(InitializeTypeLibraries);
        private bool _disposed;

        public IEnumerable<string> ImplementsInterfaces(object obj)
        {
            return ImplementsInterfaces(obj, _typeLibraries.Value)
                .Select(x => x.GetName());
        }

        /// <summary>
        /// Runs lazily as an iterator: the IUnknown is acquired when enumeration starts and
        /// released by the finally block once the caller finishes or disposes the enumerator.
        /// </summary>
        private IEnumerable<ITypeInfo> ImplementsInterfaces(object obj, IEnumerable<ITypeLib> typeLibs)
        {
            var unknown = Marshal.GetIUnknownForObject(obj);

            try
            {
                foreach (var typeLib in typeLibs)
                    foreach (var iface in typeLib.GetInterfaces())
                    {
                        var guid = iface.GetTypeAttr().guid;

                        IntPtr p;
                        // A nonzero HRESULT means the object does not support this interface.
                        if (Marshal.QueryInterface(unknown, ref guid, out p) != 0)
                            continue;

                        // A successful QueryInterface adds a reference; drop it at once since only
                        // the type info is returned.
                        Marshal.Release(p);

                        yield return iface;
                    }
            }
            finally
            {
                if (unknown != IntPtr.Zero)
                {
                    Marshal.Release(unknown);
                }
            }
        }

        private static IList<ITypeLib> InitializeTypeLibraries()
        {
            var typeLibs = new List<ITypeLib>();

            // Wow6432Node is the 32-bit registry view on 64-bit Windows.
            using (var arcGisDesktop = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\ESRI\Desktop10.2"))
            {
                if (arcGisDesktop == null)
                {
                    throw new InvalidOperationException("ArcGIS 10.2 not found (is it installed?)");
                }

                var homeDir = new DirectoryInfo(Path.Combine(((string)arcGisDesktop.GetValue("InstallDir", @"C:\Program Files (x86)\ArcGIS\Desktop10.2\")), "com"));

                foreach (var oleb in homeDir.GetFiles("*.olb"))
                {
                    ITypeLib typeLib;
                    NativeMethods.LoadTypeLib(oleb.FullName, out typeLib);
                    typeLibs.Add(typeLib);
                }
            }

            return typeLibs;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~DescribeComObject()
        {
            Dispose(false);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            // Type library wrappers are released only on explicit Dispose; the finalizer leaves
            // managed objects alone.
            if (disposing)
            {
                if (_typeLibraries.IsValueCreated)
                    foreach (var typeLib in _typeLibraries.Value)
                    {
                        Marshal.ReleaseComObject(typeLib);
                    }
            }

            _disposed = true;
        }
    }
}
