using System;
using System.Windows;
using System.Windows.Media;
using Newtonsoft.Json;

namespace PelsaVik.Desktop.Common.ViewModels.RichTextEditor
{
    /// <summary>
    /// ColorSerializerConverter - Provides customer converter for the serializer to rebuild saved color properties.
    /// </summary>
    public class ColorSerializerConverter : JsonConverter
    {
        /// <summary>
        /// Writes a color value.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="value">The value.</param>
        /// <param name="serializer">The serializer.</param>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Non-colour values write nothing at all. Inside an object, that can leave a property
            // name with no value.
            if (value is Color)
            {
                var color = (Color)value;
                // Color.ToString gives the "#AARRGGBB" form, and ConvertFromString reads that form
                // back.
                serializer.Serialize(writer, color.ToString());
            }
        }

        /// <summary>
        /// Reads a color value.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <param name="objectType">Type of the object.</param>
        /// <param name="existingValue">The existing value.</param>
        /// <param name="serializer">The serializer.</param>
        /// <returns></returns>
        public override object ReadJson(JsonReader reader, Type objectType,object existingValue, JsonSerializer serializer)
        {
            // A JSON null, or any token with no value, such as an object start, reads as
            // Transparent.
            if (reader.Value == null)
            {
                return Colors.Transparent;
            }

            if (reader.TokenType == JsonToken.String && reader.Value != null)
            {

                // A string that isn't a colour makes ConvertFromString throw, rather than return
                // Transparent.
                var color = ColorConverter.ConvertFromString(reader.Value.ToString());
                if (color is Color)
                {
                    return (Color) color;
                }
            }

            return Colors.Transparent;
        }

        /// <summary>
        /// Determines whether this instance can convert the specified object type.
        /// </summary>
        /// <param name="objectType">Type of the object.</param>
        /// <returns>
        ///     <c>true</c> if this instance can convert the specified object type; otherwise, <c>false</c>.
        /// </returns>
        public override bool CanConvert(Type objectType)
        {
            // A null type also counts as convertible.
            return objectType == typeof(Color) || objectType == null;
        }

    }
  
}
