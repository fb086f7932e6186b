/*
 * Reads environment variables and fills a missing USERDNSDOMAIN with the computer's Active
 * Directory domain name, which is looked up once and cached.
 */
using System;
using System.DirectoryServices.ActiveDirectory;
using System.Reflection;
using log4net;

namespace PelsaVik.Redlining.WinService.Settings
{
    public class EnvironmentReader : IEnvironmentReader
    {
        public const string UserDnsDomainVariableName = "USERDNSDOMAIN";

        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Defers the domain lookup until it is first needed and then caches the result, including
        /// a null one, for the process lifetime.
        /// </summary>
        private static readonly Lazy<string> ComputerDomain = new Lazy<string>(GetComputerDomain);

        public string GetEnvironmentVariable(string variable)
        {
            var value = Environment.GetEnvironmentVariable(variable);
            // The name matches in any letter case, and only when the variable is unset; an empty
            // value is returned unchanged.
            if (string.Equals(variable, UserDnsDomainVariableName, StringComparison.OrdinalIgnoreCase) && value == null)
            {
                value = ComputerDomain.Value;
                if (value != null)
                {
                    Log.DebugFormat("Environment variable [{0}] is not set, using computer domain [{1}] instead", UserDnsDomainVariableName, value);
                }
            }

            return value;
        }

        private static string GetComputerDomain()
        {
            try
            {
               // Returns null when no domain is found; other lookup errors propagate to the
               // caller.
               return Domain.GetComputerDomain().Name;
            }
            catch (ActiveDirectoryObjectNotFoundException)
            {
                return null;
            }
        }
    }
}
