using System;
using System.Collections.Generic;
using System.Linq;

namespace MELSALIO.ArcGIS.Driver.Extensions
{
  public static class UriExtensions
  {
    /// <summary>
    /// Keeps only scheme, authority and path, so query and fragment are dropped. Only one trailing
    /// slash is removed.
    /// </summary>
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
      // String segments lose slashes at both ends, and other segments use ToString. Example: path
      // /a/ with "b/" and 3 gives /a/b/3. Any query is dropped.
      IEnumerable<string> allSegments = new object[] { absolutePath }.Concat(pathSegments)
          .Select(x => (x as string)?.Trim('/') ?? x.ToString());
      string path = string.Join("/", allSegments);
      return new Uri(Uri.EscapeUriString($"{uri.Scheme}://{uri.Authority}/{path}"));
    }
  }
}
