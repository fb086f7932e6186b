/*
 * Validation attribute that accepts only non-blank strings that parse as absolute URIs with the
 * https scheme, and sets ErrorMessage to tell a value that is not a URL apart from a URL that is
 * not https.
 */
using System;
using System.ComponentModel.DataAnnotations;
using PelsaVik.Desktop.Common.Properties;

namespace PelsaVik.Desktop.Common.Validation
{
    public class HttpsUrlRequiredAttribute : ValidationAttribute
    {
        public override bool IsValid(object value)
        {
            var isValid = false;
            if (TryParseUrl(value, out var uri))
            {
                if (uri.Scheme == Uri.UriSchemeHttps)
                {
                    isValid = true;
                }
                else
                {
                    ErrorMessage = Resources.Validation_HttpsUrlIsRequired;
                }
            }
            else
            {
                ErrorMessage = Resources.Validation_ValidUrl;
            }

            return isValid;
        }

        private static bool TryParseUrl(object value, out Uri parsedUri)
        {
            parsedUri = null;
            // Non-string values, including null, and blank strings fail before any parsing.
            return value is string url && !string.IsNullOrWhiteSpace(url) && Uri.TryCreate(url, UriKind.Absolute, out parsedUri);
        }
    }
}
