/*
 * Rebuilds URIs from scheme, authority and path, which drops any query and fragment, and derives
 * ArcGIS REST addresses from any address on a site. AppendPath joins segments after trimming
 * slashes from each one. The site, server-root and portal-root helpers all start from
 * GetArcGisSiteUri, which cuts the path at the first rest or sharing segment.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MELSALIO.ArcGIS.Driver.Extensions
{
  public static class UriExtensions
  {
    public static Uri RemoveTrailingWhack(this Uri uri)
    {
      if (uri == null)
      {
        return null;
      }
      var absolutePath = uri.AbsolutePath;
      if (!string.IsNullOrEmpty(absolutePath) && absolutePath.EndsWith("/"))
      {
        absolutePath = absolutePath.Remove(absolutePath.Length - 1, 1);
      }
      return new Uri($"{uri.Scheme}://{uri.Authority}{absolutePath}");
    }

    public static Uri GetSchemeAuthorityAndPath(this Uri uri)
    {
      return new Uri($"{uri.Scheme}://{uri.Authority}{uri.AbsolutePath}");
    }

    public static Uri AppendPath(this Uri uri, params object[] pathSegments)
    {
      if (uri == null)
      {
        throw new ArgumentNullException(nameof(uri));
      }
      string absolutePath = uri.AbsolutePath;
      if (!string.IsNullOrEmpty(absolutePath) && absolutePath.EndsWith("/"))
      {
        absolutePath = absolutePath.Remove(absolutePath.Length - 1, 1);
      }
      IEnumerable<string> allSegments = new object[] { absolutePath }.Concat(pathSegments)
          .Select(x => (x as string)?.Trim('/') ?? x.ToString());
      string path = string.Join("/", allSegments);
      return new Uri(Uri.EscapeUriString($"{uri.Scheme}://{uri.Authority}/{path}"));
    }

    /// <summary>
    /// The ArcGIS site (web adaptor) of any of its addresses: the path before its "rest" or
    /// "sharing" segment, e.g. http://host/arcgis/rest/services/x/FeatureServer gives http://host/arcgis.
    /// </summary>
    public static Uri GetArcGisSiteUri(this Uri uri)
    {
      if (uri == null)
      {
        throw new ArgumentNullException(nameof(uri));
      }
      var segments = uri.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
      var site = segments.TakeWhile(s => !s.Equals("rest", StringComparison.OrdinalIgnoreCase)
                                         && !s.Equals("sharing", StringComparison.OrdinalIgnoreCase));
      return new Uri($"{uri.Scheme}://{uri.Authority}/{string.Join("/", site)}".TrimEnd('/'));
    }

    /// <summary>The ArcGIS Server REST root of an address, e.g. http://host/arcgis/rest.</summary>
    public static Uri GetArcGisServerRootUri(this Uri uri) => uri.GetArcGisSiteUri().AppendPath("rest");

    /// <summary>The portal REST root of an address, e.g. http://host/portal/sharing/rest.</summary>
    public static Uri GetArcGisPortalRootUri(this Uri uri) => uri.GetArcGisSiteUri().AppendPath("sharing", "rest");
  }
}
