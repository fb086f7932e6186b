/*
 * Models one feature edit as a closed set of three subclasses, Insert, Update and Delete, tagged
 * in JSON by a "type" property. Reading goes through FeatureEditResourceConverter, which picks the
 * subclass from that tag. Match lets callers handle each case without casting. Insert and Update
 * carry geometry and attributes, while Delete carries only the shared id and layer. The Order
 * values write id, layerId and type first, then geometry and attributes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using PelsaVik.Redlining.Contracts.Converters;

namespace PelsaVik.Redlining.Contracts.Resources
{
    /// <summary>
    /// Placed on the abstract base, so every property or list element typed as FeatureEditResource
    /// is read through the converter.
    /// </summary>
    [JsonConverter(typeof(FeatureEditResourceConverter))]
    public abstract class FeatureEditResource
    {
        /// <summary>
        /// Shared by the property attribute and the converter's lookup, so the written tag and the
        /// read tag stay the same name.
        /// </summary>
        public const string EditTypeJsonPropertyName = "type";

        [JsonProperty("id", Order = -9)]
        public Guid Id { get; set; }

        [JsonProperty("layerId", Order = -8)]
        public int LayerId { get; set; }

        /// <summary>
        /// Include keeps the tag in output even under settings that skip default values. This
        /// matters because Insert is enum value 0, the default. StringEnumConverter writes the
        /// EnumMember value, for example "insert".
        /// </summary>
        [JsonProperty(EditTypeJsonPropertyName, Order = -7, DefaultValueHandling = DefaultValueHandling.Include)]
        [JsonConverter(typeof(StringEnumConverter))]
        public abstract FeatureEditType EditType { get; }

        /// <summary>
        /// Each subclass calls exactly one of the three functions, the one for its own case, and
        /// returns its result.
        /// </summary>
        public abstract T Match<T>(Func<Insert, T> insert, Func<Update, T> update, Func<Delete, T> delete);

        /// <summary>
        /// Wraps each action as a function returning null. A null action is skipped, so passing
        /// null for a case ignores edits of that kind.
        /// </summary>
        public void Match(Action<Insert> insert, Action<Update> update, Action<Delete> delete)
        {
            Match<object>(
                i => { insert?.Invoke(i); return null; },
                u => { update?.Invoke(u); return null; },
                d => { delete?.Invoke(d); return null; }
            );
        }

        /// <summary>
        /// Keys are compared ignoring case, so "Name" and "name" address the same attribute.
        /// </summary>
        private static Dictionary<string, object> CreateAttributeDictionary()
        {
            return new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        }

        public class Insert : FeatureEditResource
        {
            /// <summary>
            /// Kept as raw JSON and left out of output when null.
            /// </summary>
            [JsonProperty("geometry", Order = -3, NullValueHandling = NullValueHandling.Ignore)]
            public JToken Geometry { get; set; }

            [JsonProperty("attributes", Order = -2)]
            public IDictionary<string, object> Attributes
            {
                // Created lazily, so the getter never returns null. A null assigned through the
                // setter is replaced by a new empty dictionary at the next read.
                get => _attributes ?? (_attributes = CreateAttributeDictionary());
                set => _attributes = value;
            }

            public override FeatureEditType EditType => FeatureEditType.Insert;

            public override T Match<T>(Func<Insert, T> insert, Func<Update, T> update, Func<Delete, T> delete)
            {
                return insert(this);
            }

            private IDictionary<string, object> _attributes;
        }

        public class Update : FeatureEditResource
        {
            [JsonProperty("geometry", Order = -3, NullValueHandling = NullValueHandling.Ignore)]
            public JToken Geometry { get; set; }

            [JsonProperty("attributes", Order = -2)]
            public IDictionary<string, object> Attributes
            {
                get => _attributes ?? (_attributes = CreateAttributeDictionary());
                set => _attributes = value;
            }

            public override FeatureEditType EditType => FeatureEditType.Update;

            public override T Match<T>(Func<Insert, T> insert, Func<Update, T> update, Func<Delete, T> delete)
            {
                return update(this);
            }

            private IDictionary<string, object> _attributes;
        }

        /// <summary>
        /// Has no geometry or attributes; only id, layerId and type are written.
        /// </summary>
        public class Delete : FeatureEditResource
        {
            public override FeatureEditType EditType => FeatureEditType.Delete;

            public override T Match<T>(Func<Insert, T> insert, Func<Update, T> update, Func<Delete, T> delete)
            {
                return delete(this);
            }
        }
    }

    /// <summary>
    /// The EnumMember values are the wire names, used both by the converter when reading and by
    /// StringEnumConverter when writing.
    /// </summary>
    public enum FeatureEditType
    {
        [EnumMember(Value = "insert")]
        Insert,
        [EnumMember(Value = "update")]
        Update,
        [EnumMember(Value = "delete")]
        Delete
    }
}
