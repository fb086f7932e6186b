/*
 * Checks that a string, or the text of a TextHolder, parses as JSON. When the static JsonSchema is
 * set, it also validates that JSON against the schema and puts each schema error into
 * ErrorMessage. Blank text passes only when no schema is set.
 */
using NJsonSchema;
using System;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace PelsaVik.Desktop.JsonEditor.Validation
{
    public class KeyValueStorageStringJsonAttribute : ValidationAttribute
    {
        /// <summary>
        /// Shared by every use of this attribute; while it is null, only JSON syntax is checked.
        /// </summary>
        public static JsonSchema JsonSchema { get; set; }

        public KeyValueStorageStringJsonAttribute() : base(Properties.Resources.Validation_Error_Json)
        { }

        public override bool IsValid(object? value)
        {
            string jsonString;

            if (value is TextHolder editor)
            {
                jsonString = editor.Text;
            }
            else
            {
                jsonString = value as string;
                if (jsonString == null)
                {
                    this.ErrorMessage = Properties.Resources.Validation_Error_Json;
                    return false;
                }
            }

            // When a schema is set, blank text is not accepted here and goes on to parsing.
            if (JsonSchema == null && string.IsNullOrWhiteSpace(jsonString))
            {
                return true;
            }

            // Text from a TextHolder can still be null at this point when a schema is set, so it
            // becomes an empty string before parsing.
            jsonString = jsonString?.Trim() ?? string.Empty;

            JToken jToken;
            try
            {
                jToken = JToken.Parse(jsonString);
            }
            catch (JsonReaderException)
            {
                this.ErrorMessage = Properties.Resources.Validation_Error_Json;
                return false;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());

                this.ErrorMessage = Properties.Resources.Validation_Error_Json;
                return false;
            }

            return ValidateSchemaIfNeeded(jToken);
        }

        private bool ValidateSchemaIfNeeded(JToken jToken)
        {
            bool okay = true;

            var errors = JsonSchema?.Validate(jToken);

            if (errors != null && errors.Any())
            {
                // Braces are doubled because ValidationAttribute.FormatErrorMessage treats
                // ErrorMessage as a format string. Each error goes on its own line.
                var errorMessage = string.Join("\r\n", errors.Select(e => e.ToString().Replace("{", "{{").Replace("}", "}}")));
                this.ErrorMessage = errorMessage;
                okay = false;
            }

            return okay;
        }
    }
}
