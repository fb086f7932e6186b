/*
 * Json.NET naming strategy that upper-cases each property name with the current culture, so
 * "clientId" becomes "CLIENTID".
 */
using System;
using Newtonsoft.Json.Serialization;

namespace PelsaVik.Services.Common.ResourceObjects
{
    public class UpperCaseNamingStrategy : NamingStrategy
    {
        protected override string ResolvePropertyName(string name)
        {
            return name.ToUpper();
        }
    }
}
