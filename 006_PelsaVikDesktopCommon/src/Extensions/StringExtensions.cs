/*
 * Hashes a string's UTF-8 bytes with SHA-256 and encodes byte arrays as URL-safe Base64.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace PelsaVik.Desktop.Common.Extensions
{
    internal static class StringExtensions
    {
        public static byte[] ToSHA256(this string s)
        {
            var bytes = Encoding.UTF8.GetBytes(s);
            using SHA256 sha256 = SHA256.Create();
            return sha256.ComputeHash(bytes);
        }

        /// <summary>
        /// Drops the '=' padding and maps '+' to '-' and '/' to '_'. A 32-byte hash gives 43
        /// characters.
        /// </summary>
        public static string ToBase64UrlSafe(this byte[] bytes)
        {
            // Standard Base64
            var base64 = Convert.ToBase64String(bytes);

            // Make Base64 url safe
            string base64UrlSafe = base64
                .TrimEnd('=')
                .Replace('+', '-')
                .Replace('/', '_');

            return base64UrlSafe;
        }
    }
}
