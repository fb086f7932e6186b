using System;
using System.ComponentModel.DataAnnotations;
using System.Text.RegularExpressions;

namespace MELSALIO.ArcGIS.Driver.Validation
{
	/// <summary>
	/// Specifies that the property or field is a valid featured service <see cref="string"/> or <see cref="Uri"/>.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
	public class FeatureServiceUriAttribute : ValidationAttribute
	{
		/// <summary>
		/// Determines whether the specified value of the object is valid.
		/// </summary>
		/// <param name="value">The value of the object to validate.</param>
		/// <returns>
		/// <c>true</c> if the specified value is valid; otherwise, <c>false</c>.
		/// </returns>
		public override bool IsValid(object value)
		{
			bool isValid;
			var uri = GetUriString(value);

			// Null or empty counts as valid, so a Required attribute is needed to demand a value.
			if (String.IsNullOrEmpty(uri))
			{
				isValid = true;
			}
			else
			{
				// The address must use http or https and end with a FeatureServer segment, with or
				// without a trailing slash.
				var pattern = @"^https?://.*/FeatureServer/?$";
				var options = RegexOptions.Singleline | RegexOptions.ExplicitCapture | RegexOptions.IgnoreCase;
				isValid = Regex.IsMatch(uri, pattern, options);
			}

			return isValid;
		}

		private string GetUriString(object value)
		{
			var uri = value as string;
			var uriObject = value as Uri;

			if (uriObject != null)
			{
				// OriginalString keeps the text as given, so case and a trailing slash are checked
				// as written.
				uri = uriObject.OriginalString;
			}
			return uri;
		}
	}
}
