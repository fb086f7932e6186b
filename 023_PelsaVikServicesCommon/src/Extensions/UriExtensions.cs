using System;

namespace PelsaVik.Services.Common.Extensions
{
    public static class UriExtensions
    {
        public static Uri RemoveTrailingWhack(this Uri uri)
        {
            if (uri == null)
            {
                return null;
            }

            var uriStr = uri.OriginalString;
            if (!string.IsNullOrEmpty(uriStr) && uriStr.EndsWith("/"))
            {
                uriStr = uriStr.Remove(uriStr.Length - 1, 1);
            }


            // The string constructor needs an absolute URI, so relative input throws
            // UriFormatException.
            return new Uri(uriStr);
        }
    }
}
