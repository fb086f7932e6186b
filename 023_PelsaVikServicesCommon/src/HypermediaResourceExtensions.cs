using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using PelsaVik.Services.Common.ResourceObjects;

namespace PelsaVik.Services.Common
{
    /// <summary>
    /// Rel names are matched by ordinal, case-sensitive comparison, so "update" or "UPDATE" never
    /// count as "Update".
    /// </summary>
    public static class HypermediaResourceExtensions
    {
        /// <summary>
        /// Check to see if the UPDATE link was returned in the list of links (if there was even a list)
        /// </summary>
        /// <param name="resource">the resource to check if it has an update link available</param>
        /// <returns>true if it has links and they contain an update link</returns>
        public static bool CanUpdate(this HypermediaResource resource)
        {
            // A null resource, null Links or an empty list all report false rather than throwing.
            if (resource?.Links == null || !resource.Links.Any())
            {
                return false;
            }
            // Several "Update" links still give true; only presence is checked.
            return resource.Links.Any(l => l.Rel == "Update");
        }
        
        /// <summary>
        /// A null linkName matches only links whose Rel is also null.
        /// </summary>
        public static bool ContainsLink(this HypermediaResource resource, string linkName)
        {
            if (resource?.Links == null || !resource.Links.Any())
            {
                return false;
            }
            return resource.Links.Any(l => l.Rel == linkName);
        }

        /// <summary>
        /// Get the Update Link for the resource.
        /// </summary>
        /// <param name="resource">the resource to get the update link from</param>
        /// <returns>a LinkResource if one exists, otherwise null</returns>
        public static LinkResource GetUpdateLink(this HypermediaResource resource)
        {
            if (resource?.Links == null || !resource.Links.Any())
            {
                return null;
            }
            // When duplicates exist, the first "Update" link in list order wins.
            return resource.Links.FirstOrDefault(l => l.Rel == "Update");
        }
        
        public static LinkResource GetLink(this HypermediaResource resource, string linkName)
        {
            if (resource?.Links == null || !resource.Links.Any())
            {
                return null;
            }
            // Returns the first match in list order, or null when none match or there are no
            // links.
            return resource.Links.FirstOrDefault(l => l.Rel == linkName);
        }

        /// <summary>
        /// Check to see if the DELETE link was returned in the list of links (if there was even a list)
        /// </summary>
        /// <param name="resource">the resource to check if it has a DELETE link available</param>
        /// <returns>true if it has links and they contain an DELETE link</returns>
        public static bool CanDelete(this HypermediaResource resource)
        {
            if (resource?.Links == null || !resource.Links.Any())
            {
                return false;
            }
            return resource.Links.Any(l => l.Rel == "Delete");
        }

        /// <summary>
        /// Get the DELETE Link for the resource.
        /// </summary>
        /// <param name="resource">the resource to get the DELETE link from</param>
        /// <returns>a LinkResource if one exists, otherwise null</returns>
        public static LinkResource GetDeleteLink(this HypermediaResource resource)
        {
            if (resource?.Links == null || !resource.Links.Any())
            {
                return null;
            }
            // When duplicates exist, the first "Delete" link in list order wins.
            return resource.Links.FirstOrDefault(l => l.Rel == "Delete");
        }
        
        public static HttpMethod GetMethod(this LinkResource resource)
        {
            // A null link throws here, because the Verb property is read before any check.
            return resource.Verb.GetMethod();
        }
        public static HttpRequestMessage CreateRequest(this LinkResource resource)
        {
            if (resource == null)
            {
                // Throws NullReferenceException rather than ArgumentNullException, so callers
                // catching argument errors will not see it.
                throw new NullReferenceException(nameof(resource));
            }
            // HRef is passed to HttpRequestMessage as given; that constructor decides how a
            // relative or malformed value is treated.
            return new HttpRequestMessage(resource.GetMethod(), resource.HRef);
        }
        
        public static HttpRequestMessage CreateRequest(this LinkResource resource, HttpContent content)
        {
            var message = resource.CreateRequest();
            // Content is set after creation, so a null link still throws before the content is
            // used.
            message.Content = content;
            return message;
        }
        
        public static HttpRequestMessage CreateRequest(this LinkResource resource, string content)
        {
            // The string is sent as UTF-8 with an application/json type and is not validated as
            // JSON first.
            return resource.CreateRequest(new StringContent(content, Encoding.UTF8, "application/json"));
        }
    }
}
