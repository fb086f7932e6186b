/*
 * Names the ArcGIS field types for C# code. Where a property asks for StringEnumConverter, each
 * member maps to and from its EnumMember text. A wire value not listed here cannot be read into
 * this enum. As numbers, the members follow their declared order, from Int16 as 0 to XML as 12.
 */
using System.Runtime.Serialization;

namespace MELSALIO.ArcGIS.Driver.ResourceObjects
{
    /// <summary>
    /// The type of a field; the EnumMember text is the wire value.
    /// </summary>
    public enum FieldType
    {
        [EnumMember(Value = "esriFieldTypeSmallInteger")]
        Int16,

        [EnumMember(Value = "esriFieldTypeInteger")]
        Int32,

        [EnumMember(Value = "esriFieldTypeSingle")]
        Float32,

        [EnumMember(Value = "esriFieldTypeDouble")]
        Float64,

        [EnumMember(Value = "esriFieldTypeString")]
        String,

        [EnumMember(Value = "esriFieldTypeDate")]
        Date,

        [EnumMember(Value = "esriFieldTypeOID")]
        OID,

        [EnumMember(Value = "esriFieldTypeGeometry")]
        Geometry,

        [EnumMember(Value = "esriFieldTypeBlob")]
        Blob,

        [EnumMember(Value = "esriFieldTypeRaster")]
        Raster,

        [EnumMember(Value = "esriFieldTypeGUID")]
        GUID,

        [EnumMember(Value = "esriFieldTypeGlobalID")]
        GlobalId,

        [EnumMember(Value = "esriFieldTypeXML")]
        XML
    }
}
