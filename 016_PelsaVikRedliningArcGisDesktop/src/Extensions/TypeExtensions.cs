using System;
using System.Runtime.InteropServices;

namespace PelsaVik.Redlining.ArcGisDesktop.Extensions
{
    internal static class TypeExtensions
    {
        /// <summary>
        /// The COM ProgID the type is registered under (its [ProgId], else its full name).
        /// </summary>
        public static string ProgIdForType(this Type type) => Marshal.GenerateProgIdForType(type);

        /// <summary>
        /// The COM CLSID of the type (its [Guid]).
        /// </summary>
        public static Guid GuidForType(this Type type) => Marshal.GenerateGuidForType(type);
    }
}
