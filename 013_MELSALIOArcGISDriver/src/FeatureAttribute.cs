/*
 * Immutable name, alias and value for one feature field; the extractor fills Value with the
 * domain-decoded display value.
 */
namespace MELSALIO.ArcGIS.Driver
{
    public sealed class FeatureAttribute
    {
        public FeatureAttribute(string name, string alias, object value)
        {
            Name  = name;
            Alias = alias;
            Value = value;
        }

        public string Name { get; }

        public string Alias { get; }

        public object Value { get; }
    }
}
