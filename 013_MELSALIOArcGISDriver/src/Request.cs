using MELSALIO.ArcGIS.Driver.Authentication;
using MELSALIO.ArcGIS.Driver.Shared;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using static MELSALIO.ArcGIS.Driver.ResponseFormat;

namespace MELSALIO.ArcGIS.Driver
{
    public abstract class Request
    {
        /// <summary>Gets the parameters which make up this request.</summary>
        protected ParameterCollection Parameters { get; }
            = new ParameterCollection();

        /// <summary>Initializes a new instance of <see cref="Request"/> ready to default to JSON responses.</summary>
        protected Request()
        {
            // Every request starts with f set to JSON; callers change it with Set, since Add would
            // throw on the existing key.
            Parameters.Add("f", Json);
        }

        /// <summary>Gets the authenticator used to secure the requests.</summary>
        internal IArcGisAuthenticator Authenticator { get; private set; }

        internal void AppendQueryParameters(ref Uri uri)
        {
            string queryString = Parameters.ToQueryString();
            if (!string.IsNullOrEmpty(queryString))
            {
                // Setting Query replaces any query string already present on the uri rather than
                // appending to it.
                UriBuilder builder = new UriBuilder(uri) { Query = queryString };
                uri = builder.Uri;
            }
        }

        internal ArcGisFormUrlEncodedContent AsFormUrlEncodedContent()
        {
            return new ArcGisFormUrlEncodedContent(Parameters);
        }

        /// <summary>Gets the list of params along with their initial values.</summary>
        /// <remarks>Note that in the case of <see cref="ParameterCollection.Add(string)"/> overload, the HTTP
        /// client may omit an 'equals' sign.</remarks>
        internal IReadOnlyDictionary<string, string> GetParameters()
        {
            // NOTE: don't return the backing store
            return new ReadOnlyDictionary<string, string>(Parameters.ToDictionary(k => k.Key, e => e.Value));
        }

        internal void InitializeWithDefaults(Request defaultContext)
        {
            if (defaultContext == null) throw new ArgumentNullException(nameof(defaultContext));

            var initializable = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            BindingFlags bindingFlags = BindingFlags.Instance | BindingFlags.Public;
            // Only public instance methods returning void are scanned for the attribute.
            foreach (var method in GetType().GetMethods(bindingFlags).Where(m => m.ReturnType == typeof(void)))
            {
                var initAttributes = method.GetCustomAttributes<InitializeFromDefaultAttribute>();
                initializable.UnionWith(initAttributes.Select(a => a.ParameterName));
            }

            if (initializable.Any())
            {
                // Only names that the default request actually holds are copied; others keep their
                // current value.
                var allDefaultsToSet = defaultContext.Parameters.Where(pair => initializable.Contains(pair.Key)).ToArray();
                if (allDefaultsToSet.Any())
                {
                    foreach (var nameValue in allDefaultsToSet)
                    {
                        // Set overwrites, so defaults replace values already present on this
                        // request, including f.
                        Parameters.Set(nameValue.Key, nameValue.Value);
                    }
                }
            }
        }

        public void UseAuthenticator(IArcGisAuthenticator authenticator)
        {
            Authenticator = authenticator;
        }

        public void Token(string token)
        {
            // Repeated calls replace the previous token.
            Parameters.Set("token", token);
        }
    }
}
