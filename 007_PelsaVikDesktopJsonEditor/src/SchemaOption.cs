/*
 * Builds the choices a schema picker can list, each pairing a label, a SchemaType id and the
 * schema JSON text that choice applies. CreateAvailableOptions gives one of two fixed lists: a
 * plain one, or, when the value inherits a schema, one that starts with the inherited schema and
 * labels every other entry as an override. The array and object schemas are literal JSON, while
 * the boolean, string, integer and double schemas are generated from CLR types once per process.
 * DisplayName and Schema raise property-change notifications, so a bound list updates when they
 * are reassigned.
 */
using System.Collections.Generic;
using Caliburn.Micro;
using NJsonSchema;

namespace PelsaVik.Desktop.JsonEditor
{
    public class SchemaOption : PropertyChangedBase
    {
        /// <summary>
        /// Hand-written draft-04 schemas: an object that accepts any extra properties, and an array
        /// whose items schema is empty, so any item passes.
        /// </summary>
        private const string ObjectSchema = "{\r\n  \"$schema\": \"http://json-schema.org/draft-04/schema#\",\r\n  \"title\": \"Object\",\r\n  \"type\": \"object\",\r\n  \"additionalProperties\": true\r\n}";

        private const string ArraySchema = "{\r\n  \"$schema\": \"http://json-schema.org/draft-04/schema#\",\r\n  \"title\": \"Array\",\r\n  \"type\": \"array\",\r\n  \"items\": {\r\n  }\r\n}";

        /// <summary>
        /// The four primitive schemas are generated by NJsonSchema when the type initializes and
        /// are then shared by every option; Integer is built from long and Double from double.
        /// </summary>
        private static readonly string BooleanSchema = JsonSchema.FromType<bool>().ToJson();

        private static readonly string StringSchema = JsonSchema.FromType<string>().ToJson();

        private static readonly string IntegerSchema = JsonSchema.FromType<long>().ToJson();

        private static readonly string DoubleSchema = JsonSchema.FromType<double>().ToJson();

        private string _displayName;
        private string _schema;

        /// <summary>
        /// Yields options lazily, so each enumeration builds fresh instances. With inherited false
        /// there are eight: Not Specified, Array, Boolean, Double, Integer, Object, String and
        /// Custom Schema. With inherited true there are nine: an Inherited entry first, then the
        /// same eight labelled as overrides. inheritedSchema and customSchema are passed through
        /// unchanged, null included.
        /// </summary>
        public static IEnumerable<SchemaOption> CreateAvailableOptions(bool inherited, string inheritedSchema, string customSchema)
        {
            if (!inherited)
            {
                // A null Schema stands for no schema at all.
                yield return new SchemaOption
                             {
                                 DisplayName = "Not Specified",
                                 Id = SchemaType.NotSpecified,
                                 Schema = null
                             };
                yield return new SchemaOption
                             {
                                 DisplayName = "Array",
                                 Id = SchemaType.Array,
                                 Schema = ArraySchema
                             };
                yield return new SchemaOption
                             {
                                 DisplayName = "Boolean",
                                 Id = SchemaType.Boolean,
                                 Schema = BooleanSchema
                             };
                yield return new SchemaOption
                             {
                                 DisplayName = "Double",
                                 Id = SchemaType.Double,
                                 Schema = DoubleSchema
                             };
                yield return new SchemaOption
                             {
                                 DisplayName = "Integer",
                                 Id = SchemaType.Integer,
                                 Schema = IntegerSchema
                             };
                yield return new SchemaOption
                             {
                                 DisplayName = "Object",
                                 Id = SchemaType.Object,
                                 Schema = ObjectSchema
                             };
                yield return new SchemaOption
                             {
                                 DisplayName = "String",
                                 Id = SchemaType.String,
                                 Schema = StringSchema
                             };
                // The custom entry carries whatever text the caller supplied, with no parsing or
                // checking.
                yield return new SchemaOption
                             {
                                 DisplayName = "Custom Schema",
                                 Id = SchemaType.Custom,
                                 Schema = customSchema
                             };
            }
            else
            {
                // Only this entry uses the Inherited id. The entries after it keep the same Id and
                // Schema as the plain list and differ only in DisplayName.
                yield return new SchemaOption
                             {
                                 DisplayName = "Inherited",
                                 Id = SchemaType.Inherited,
                                 Schema = inheritedSchema
                             };
                yield return new SchemaOption
                             {
                                 DisplayName = "Not Specified (Override)",
                                 Id = SchemaType.NotSpecified,
                                 Schema = null
                             };
                yield return new SchemaOption
                             {
                                 DisplayName = "Array (Override)",
                                 Id = SchemaType.Array,
                                 Schema = ArraySchema
                             };
                yield return new SchemaOption
                             {
                                 DisplayName = "Boolean (Override)",
                                 Id = SchemaType.Boolean,
                                 Schema = BooleanSchema
                             };
                yield return new SchemaOption
                             {
                                 DisplayName = "Double (Override)",
                                 Id = SchemaType.Double,
                                 Schema = DoubleSchema
                             };
                yield return new SchemaOption
                             {
                                 DisplayName = "Integer (Override)",
                                 Id = SchemaType.Integer,
                                 Schema = IntegerSchema
                             };
                yield return new SchemaOption
                             {
                                 DisplayName = "Object (Override)",
                                 Id = SchemaType.Object,
                                 Schema = ObjectSchema
                             };
                yield return new SchemaOption
                             {
                                 DisplayName = "String (Override)",
                                 Id = SchemaType.String,
                                 Schema = StringSchema
                             };
                yield return new SchemaOption
                             {
                                 DisplayName = "Custom Schema (Override)",
                                 Id = SchemaType.Custom,
                                 Schema = customSchema
                             };
            }
        }

        public string DisplayName
        {
            get => _displayName;
            set => Set(ref _displayName, value);
        }

        /// <summary>
        /// Unlike DisplayName and Schema, Id raises no change notification when it is assigned.
        /// </summary>
        public SchemaType Id { get; set; }

        public string Schema
        {
            get => _schema;
            set => Set(ref _schema, value);
        }
    }
}
