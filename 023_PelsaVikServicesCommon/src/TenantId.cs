using System.ComponentModel;

namespace PelsaVik.Services.Common
{
    /// <summary>
    /// A tenant id as a value, built from text by an explicit conversion.
    /// </summary>
    [TypeConverter(typeof(TenantIdConverter))]
    public struct TenantId
    {
        public TenantId(string value)
        {
            Value = value;
        }

        public string Value { get; }

        public static explicit operator TenantId(string value) => new TenantId(value);

        public override string ToString() => Value;
    }
}
