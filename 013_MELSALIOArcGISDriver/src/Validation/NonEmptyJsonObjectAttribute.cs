using System;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MELSALIO.ArcGIS.Driver.Validation
{
	/// <summary>
	/// Specifies that the property or field must contain a json object with at least one property.
	/// </summary>
	/// <seealso cref="System.ComponentModel.DataAnnotations.ValidationAttribute" />
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
	public class NonEmptyJsonObjectAttribute : ValidationAttribute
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
			// The flag reads as "invalid", but it is what gets returned as the validity result.
			var invalid = false;
			if (value == null)
			{
				invalid = true;
			}
			else
			{
				var jo = ToJObjectOrNull(value);
				if (jo != null && jo.HasValues)
				{
					invalid = true;
				}
			}
			return invalid;
		}

	    public override string FormatErrorMessage(string name)
	    {
	        return $"The {name} field must be a non-empty JSON object.";
	    }

        private JObject ToJObjectOrNull(object value)
		{
			JObject jo;
			var json = value as string;
			// A string that fails to parse falls through to the JObject cast, which yields null
			// for a string.
			if (json != null && TryParseJObject(json, out jo))
			{
				return jo;
			}

			jo = value as JObject;

			return jo;
		}

		private bool TryParseJObject(string value, out JObject jobject)
		{
			jobject = null;
			try
			{
				if (value != null)
				{
					jobject = JObject.Parse(value);
				}
			}
			catch (JsonReaderException)
			{
				// _ignore_
			}
			return jobject != null;
		}
	}
}
