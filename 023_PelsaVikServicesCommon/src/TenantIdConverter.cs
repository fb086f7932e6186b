/*
 * Converts strings into TenantId values for TypeConverter-based conversion, and hands every other
 * source type to the base converter.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace PelsaVik.Services.Common
{
    public class TenantIdConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string))
            {
                return true;
            }
            return base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // A null value also fails this pattern match, so it goes to the base call.
            if (!(value is string stringValue))
            {
                return base.ConvertFrom(context, culture, value);
            }
            // The cast uses TenantId's user-defined conversion from string.
            return (TenantId) stringValue;
        }
    }
}
