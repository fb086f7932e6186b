/*
 * Creates COM objects by ProgID through the registry; GetSingleton rejects null and creates from
 * the wrapper's ProgID.
 */
using System;

namespace PelsaVik.Redlining.ArcGisDesktop.ArcObjectsHelpers
{
    internal static class ArcObjectsFactory
    {
        public static T Create<T>(string progId)
        {
            Type t = Type.GetTypeFromProgID(progId);
            // An unregistered ProgID yields a null type, which raises a plain Exception naming it.
            if (t == null) throw new Exception($"Type for PROGID {progId} not found");

            return (T)Activator.CreateInstance(t);
        }

        public static T GetSingleton<T>(ArcObjectsSingleton singleton)
        {
            if (singleton == null)
            {
                throw new ArgumentNullException(nameof(singleton));
            }

            return Create<T>(singleton.ProgId);
        }
    }
}
