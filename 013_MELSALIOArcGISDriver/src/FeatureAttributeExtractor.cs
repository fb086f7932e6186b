/*
 * Turns a feature's raw attribute dictionary into display values using a layer schema: field names
 * map to aliases, and coded values are replaced by their descriptions from subtype or field
 * domains. The three lookups are built lazily from the schema on first use and then reused, so
 * later schema changes are not seen. Both public methods first find the feature's subtype from its
 * type id field, then pass each value through FieldValue.
 */
using MELSALIO.ArcGIS.Driver.ResourceObjects;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MELSALIO.ArcGIS.Driver
{
    public sealed class FeatureAttributeExtractor
    {
        /// <summary>
        /// Built with ToDictionary and no comparer, so field-name keys match case-sensitively, and
        /// duplicate field names throw when Value is first read.
        /// </summary>
        private readonly Lazy<Dictionary<string, string>>       _fieldNameLookup;
        private readonly Lazy<Dictionary<string, Domain>>       _fieldDomainLookup;
        /// <summary>
        /// Keyed by subtype Id and matched against the type id value's ToString, so a raw 3 matches
        /// Id "3".
        /// </summary>
        private readonly Lazy<Dictionary<string, SubType>>      _subTypeDomainLookup;
        private readonly ILayerSchema                           _layer;

        public FeatureAttributeExtractor(ILayerSchema layer)
        {
            if (layer == null) throw new ArgumentNullException(nameof(layer));

            _layer               = layer;
            // The factories only capture the layer; the schema is not read until a lookup's Value
            // is first accessed.
            _fieldNameLookup     = new Lazy<Dictionary<string, string>>(FieldNameLookupFactory(_layer));
            _fieldDomainLookup   = new Lazy<Dictionary<string, Domain>>(FieldDomainLookupFactory(_layer));
            _subTypeDomainLookup = new Lazy<Dictionary<string, SubType>>(SubTypeDomainLookupFactory(_layer));
        }

        public string GetDisplayName(IDictionary<string, object> rawAttributes)
        {
            object value;
            // A missing display field yields "--", and so does a present null value, because
            // FieldValue then returns null.
            if (!rawAttributes.TryGetValue(_layer.DisplayField, out value))
            {
                return "--";
            }

            var subType = SubTypeFromFeatureAttributes(rawAttributes);
            return FieldValue(_layer.DisplayField, value, subType)?.ToString() ?? "--";
        }

        public IEnumerable<FeatureAttribute> Extract(IDictionary<string, object> rawAttributes)
        {
            var subType = SubTypeFromFeatureAttributes(rawAttributes);
            // Iterates the schema's fields, not the raw keys: raw attributes absent from the
            // schema are dropped, as are fields with a blank alias. As an iterator, this runs only
            // when the result is enumerated.
            foreach (var field in _fieldNameLookup.Value)
            {
                object fieldValue;
                if (!rawAttributes.TryGetValue(field.Key, out fieldValue)) continue;

                var alias = field.Value;
                if (string.IsNullOrWhiteSpace(alias)) continue;

                var value = FieldValue(field.Key, fieldValue, subType);
                yield return new FeatureAttribute(field.Key, alias, value);
            }
        }

        private SubType SubTypeFromFeatureAttributes(IDictionary<string, object> attributes)
        {
            // The type id key is matched case-insensitively here. If no key matches, the default
            // pair gives a null value and therefore no subtype.
            var subTypeValue = attributes
                .FirstOrDefault(attribute => attribute.Key.Equals(TypeIdFieldName(), StringComparison.OrdinalIgnoreCase)).Value;

            SubType subType = null;
            if (subTypeValue != null)
            {
                _subTypeDomainLookup.Value.TryGetValue(subTypeValue.ToString(), out subType);
            }

            return subType;
        }

        private string TypeIdFieldName()
        {
            return _layer.TypeIdField;
        }

        private object FieldValue(string fieldName, object fieldValue, SubType subType)
        {
            object displayValue = null;

            // NOTE: typeId fields are coded values. The value is stored in the subType.Name
            if (subType != null && fieldName.Equals(TypeIdFieldName(), StringComparison.OrdinalIgnoreCase))
            {
                displayValue = subType.Name;
            }
            else
            {
                Domain domain;
                // A subtype domain wins over the field-level domain. If that domain has no coded
                // values, the field domain is tried instead. A code with no match keeps its raw
                // value.
                if (fieldValue != null && subType != null && subType.Domains.TryGetValue(fieldName, out domain) && domain.CodedValues != null)
                {
                    string codedValue;
                    displayValue = domain.TryGetCodedValue(fieldValue.ToString(), out codedValue) ? codedValue : fieldValue;
                }
                else if (fieldValue != null && _fieldDomainLookup.Value.TryGetValue(fieldName, out domain))
                {
                    string codedValue;

                    displayValue = domain.TryGetCodedValue(fieldValue.ToString(), out codedValue) ? codedValue : fieldValue;
                }
            }

            // displayValue stays null when no domain applies, so the raw value passes through
            // unchanged.
            return displayValue ?? fieldValue;
        }

        private static Func<Dictionary<string, Domain>> FieldDomainLookupFactory(ILayerSchema layer)
        {
            // Only fields that carry a domain are included.
            return () => layer.Fields.Where(f => f.Domain != null).ToDictionary(field => field.Name, field => field.Domain);
        }

        private static Func<Dictionary<string, SubType>> SubTypeDomainLookupFactory(ILayerSchema layer)
        {
            return () => layer.SubTypes.ToDictionary(subType => subType.Id);
        }

        private static Func<Dictionary<string, string>> FieldNameLookupFactory(ILayerSchema layer)
        {
            return () => layer.Fields.ToDictionary(field => field.Name, field => field.Alias);
        }
    }
}
