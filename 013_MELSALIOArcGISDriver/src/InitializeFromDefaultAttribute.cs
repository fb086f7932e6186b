/*
 * Marks a public void request method with a parameter name. InitializeWithDefaults gathers these
 * names and copies matching values from a default request.
 */
using System;

namespace MELSALIO.ArcGIS.Driver
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    internal sealed class InitializeFromDefaultAttribute : Attribute
    {
        public InitializeFromDefaultAttribute(string parameterName)
        {
            ParameterName = parameterName;
        }

        public string ParameterName { get; private set; }
    }
}
