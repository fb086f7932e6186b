using System;
using System.Reflection;

namespace PelsaVik.WindowsPresentation
{
    /// <summary>
    /// A resource dictionary (e.g. of icons) compiled into an assembly, at a path relative to the
    /// assembly's root.
    /// </summary>
    public class AssemblyIconResource
    {
        public AssemblyIconResource(Assembly assembly, string path)
        {
            Source = new Uri($"/{assembly.GetName().Name};component/{path}", UriKind.Relative);
        }

        public Uri Source { get; }
    }
}
