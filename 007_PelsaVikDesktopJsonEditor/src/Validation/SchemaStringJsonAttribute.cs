/*
 * Passes when a string, or the text of a TextHolder, is blank or loads as a JSON Schema through
 * NJsonSchema. Any exception from loading sets the schema error message and fails validation.
 */
using NJsonSchema;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace PelsaVik.Desktop.JsonEditor.Validation
{
    public class SchemaStringJsonAttribute : ValidationAttribute
    {
        public SchemaStringJsonAttribute() : base(Properties.Resources.Validation_Error_Schema)
        { }

        public override bool IsValid(object? value)
        {
            var strInput = value as string;

            if (value is TextHolder editor)
            {
                strInput = editor.Text;
            }
            else
            {
                strInput = value as string;
                if (strInput == null)
                {
                    this.ErrorMessage = Properties.Resources.Validation_Error_Schema;
                    return false;
                }
            }

            if (string.IsNullOrWhiteSpace(strInput))
            {
                return true;
            }

            strInput = strInput.Trim();

            try
            {
                // The async load runs on the default thread pool scheduler and is blocked on, so
                // IsValid stays synchronous and the awaits inside do not need the calling thread's
                // context to resume.
                _ = Task.Factory.StartNew(async () =>
                {
                    return await JsonSchema.FromJsonAsync(strInput);
                }, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default).Unwrap().GetAwaiter().GetResult();
                // The loaded schema is thrown away; only whether loading throws decides the
                // result.
                return true;
            }
            catch
            {
                this.ErrorMessage = Properties.Resources.Validation_Error_Schema;
                return false;
            }
        }
    }
}
