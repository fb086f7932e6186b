/*
 * Collects edits for the features of one feature service layer, keyed by feature Guid, and folds
 * repeated edits to the same feature into one pending add, update or delete. Insert, Update and
 * Delete apply merge rules against whatever edit is already held for that id, and inserts and
 * updates get the id stamped into their global id attribute. WriteTo splits the held edits by kind
 * into a LayerEditSet and coerces each attribute value to the CLR type that its layer field
 * declares.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MELSALIO.ArcGIS.Driver.ResourceObjects;
using MELSALIO.ArcGIS.Driver.Utilities;
using PelsaVik.Redlining.Contracts.Resources;
using MELSALIO.ArcGIS.Driver.Extensions;

namespace PelsaVik.Redlining.WinService.Editing
{
    public class LayerEditCollection
    {
        private readonly FeatureServiceLayer _layer;
        /// <summary>
        /// Holds at most one edit per feature id, and the merge rules keep it that way, so each
        /// feature lands in only one of the three output arrays.
        /// </summary>
        private readonly Dictionary<Guid, FeatureEditResource> _edits;
        /// <summary>
        /// Built on first use by NormalizeAttributeCollection, so the layer's Fields are read once
        /// and later changes to them are not seen.
        /// </summary>
        private readonly Lazy<IDictionary<string, Field>> _fieldLookup;

        /// <summary>
        /// Falls back to "GLOBALID" when the layer leaves its global id field name null or empty.
        /// </summary>
        private string GlobalIdFieldName => string.IsNullOrEmpty(_layer?.GlobalIdField) ? "GLOBALID" : _layer.GlobalIdField;

        public LayerEditCollection(FeatureServiceLayer layer)
        {
            _layer = layer ?? throw new ArgumentNullException(nameof(layer));
            _edits = new Dictionary<Guid, FeatureEditResource>();
            _fieldLookup = new Lazy<IDictionary<string, Field>>(CreateFieldLookup);
        }

        /// <summary>
        /// Names match case-insensitively, so an attribute key "redlineid" finds the field
        /// "RedlineId". Two field names that differ only by case make ToDictionary throw when the
        /// lookup is first built.
        /// </summary>
        private IDictionary<string, Field> CreateFieldLookup()
            => _layer?.Fields?.ToDictionary(field => field.Name, field => field, StringComparer.OrdinalIgnoreCase) ?? new Dictionary<string, Field>();

        public void Insert(FeatureEditResource.Insert insert)
        {
            var id = insert.Id;
            // The id is written before the merge check, so an insert that replaces an earlier one
            // still carries the global id attribute. Attributes must be non-null for the indexer
            // to work.
            SetGlobalId(insert.Attributes, id);

            // A second insert for the same id replaces the first one whole rather than merging
            // with it. An insert after an update or a delete throws.
            if (_edits.TryGetValue(id, out var existingEdit))
            {
                existingEdit.Match<FeatureEditResource>(
                    existingInsert =>
                    {
                        return _edits[id] = insert;
                    },
                    existingUpdate => throw new InvalidOperationException($"Cannot insert when an update exists for feature {id}"),
                    existingDelete => throw new InvalidOperationException($"Cannot insert when an delete exists for feature {id}"));
            }
            else
            {
                _edits.Add(id, insert);
            }
        }

        public void Update(FeatureEditResource.Update update)
        {
            var id = update.Id;
            SetGlobalId(update.Attributes, id);

            // An update after an insert folds into the insert, so the feature is still sent as a
            // single add. An update after an update folds into the earlier update, and an update
            // after a delete throws.
            if (_edits.TryGetValue(id, out var existingEdit))
            {
                existingEdit.Match(
                    existingInsert =>
                    {
                        UpdateExistingInsert(existingInsert, update);
                    },
                    existingUpdate =>
                    {
                        UpdateExistingUpdate(existingUpdate, update);
                    },
                    existingDelete => throw new InvalidOperationException($"Cannot update when an delete exists for feature {id}"));
            }
            else
            {
                _edits.Add(id, update);
            }
        }

        public void Delete(FeatureEditResource.Delete delete)
        {
            var id = delete.Id;

            // An insert followed by a delete cancels out: the entry is removed and nothing at all
            // is sent for that feature.
            if (_edits.TryGetValue(id, out var existingEdit))
            {
                existingEdit.Match(
                    existingInsert => _edits.Remove(id),
                    existingUpdate =>
                    {
                        // The update is dropped and replaced by the delete.
                        _edits.Remove(id);
                        _edits.Add(id, delete);
                    },
                    // A delete on top of a delete keeps the existing delete.
                    existingDelete => { });
            }
            else
            {
                _edits.Add(id, delete);
            }
        }

        /// <summary>
        /// A null geometry leaves the insert's geometry as it was. Attributes overwrite or add keys
        /// one at a time, so keys missing from the update keep their inserted values.
        /// </summary>
        private void UpdateExistingInsert(FeatureEditResource.Insert existing, FeatureEditResource.Update update)
        {
            if (update.Geometry != null)
            {
                existing.Geometry = update.Geometry;
            }

            if (update.Attributes != null)
            {
                foreach (var attribute in update.Attributes)
                {
                    existing.Attributes[attribute.Key] = attribute.Value;
                }
            }
        }

        /// <summary>
        /// The same merge as for an insert. For example, a held update {A=1,B=2} followed by
        /// {B=3,C=4} leaves {A=1,B=3,C=4}.
        /// </summary>
        private void UpdateExistingUpdate(FeatureEditResource.Update existing, FeatureEditResource.Update update)
        {
            if (update.Geometry != null)
            {
                existing.Geometry = update.Geometry;
            }

            if (update.Attributes != null)
            {
                foreach (var attribute in update.Attributes)
                {
                    existing.Attributes[attribute.Key] = attribute.Value;
                }
            }
        }

        /// <summary>
        /// ToArray materialises each output, so the LayerEditSet holds no lazy queries over _edits.
        /// Each Feature gets the held attribute dictionary itself, normalised in place, not a copy.
        /// </summary>
        public void WriteTo(LayerEditSet layerEdits)
        {
            var adds = _edits.Values
                .OfType<FeatureEditResource.Insert>()
                .Select(x => new Feature
                {
                    Geometry = x.Geometry,
                    Attributes = NormalizeAttributeCollection(x.Attributes)
                });

            layerEdits.Adds = adds.ToArray();

            var updates = _edits.Values
                .OfType<FeatureEditResource.Update>()
                .Select(x => new Feature
                {
                    Geometry = x.Geometry,
                    Attributes = NormalizeAttributeCollection(x.Attributes)
                });

            layerEdits.Updates = updates.ToArray();

            // Deletes carry only the feature id built from the Guid, with no geometry or
            // attributes.
            var deletes = _edits.Values
                .OfType<FeatureEditResource.Delete>()
                .Select(featureEdit => FeatureId.Create(featureEdit.Id));

            layerEdits.Deletes = deletes.ToArray();
        }

        private void SetGlobalId(IDictionary<string, object> attributes, Guid globalId)
        {
            attributes[GlobalIdFieldName] = globalId;
        }

        /// <summary>
        /// Writes the coerced values back into the same dictionary and returns it. A null
        /// dictionary comes back as null. Keys with no matching field, or all keys when the layer
        /// has no Fields, pass through unchanged.
        /// </summary>
        private IDictionary<string, object> NormalizeAttributeCollection(IDictionary<string, object> attributes)
        {
            if (attributes != null)
            {
                if (_layer?.Fields != null)
                {
                    var fieldLookup = _fieldLookup.Value;
                    foreach (var attribute in attributes.ToList()) // ToList to take copy of collection as we modify while iterating!!!
                    {
                        if (fieldLookup.TryGetValue(attribute.Key, out var field))
                        {
                            attributes[attribute.Key] = NormalizeAttribute(attribute, field);
                        }
                    }
                }
            }

            return attributes;
        }

        /// <summary>
        /// Normalize an attribute to the correct clr type based on the feature service field type.
        /// </summary>
        /// <param name="attribute">attribute to normalise to field (attribute.Value SHOULD BE NON-NULL)</param>
        /// <param name="field">feature service field</param>
        /// <returns>attribute value coerced to correct clr type as determined by field type</returns>
        private static object NormalizeAttribute(KeyValuePair<string, object> attribute, Field field)
        {
            object result = attribute.Value;
            // Field types not listed below keep the value as given. So do Date and GUID values
            // that do not coerce to a value.
            switch (field.Type)
            {
                case FieldType.Int16:
                    result = TypeCoercion.CoerseTo<short?>(attribute.Value);
                    break;
                case FieldType.Int32:
                case FieldType.OID:
                    result = TypeCoercion.CoerseTo<int?>(attribute.Value);
                    break;
                case FieldType.Float32:
                    result = TypeCoercion.CoerseTo<float?>(attribute.Value);
                    break;
                case FieldType.Float64:
                    result = TypeCoercion.CoerseTo<double?>(attribute.Value);
                    break;
                case FieldType.String:
                    result = TypeCoercion.CoerseTo<string>(attribute.Value);
                    break;
                case FieldType.Date:
                    var value = TypeCoercion.CoerseTo<DateTimeOffset?>(attribute.Value);

                    if (value.HasValue)
                    {
                        result = value.Value.AsUnixTimestampMillis();
                    }

                    break;
                case FieldType.GlobalId:
                case FieldType.GUID:
                    var guid = TypeCoercion.CoerseTo<Guid?>(attribute.Value);
                    if (guid.HasValue)
                    {
                        // Format "B" gives the braced form, upper-cased here, for example
                        // {0F8FAD5B-D9CB-469F-A165-70867728950E}.
                        result = guid.Value.ToString("B").ToUpperInvariant();
                    }

                    break;
            }

            return result;
        }
    }
}
