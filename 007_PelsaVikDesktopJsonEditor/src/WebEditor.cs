/*
 * Declares the editor modes and the kinds of schema that a schema option can carry.
 */
namespace PelsaVik.Desktop.JsonEditor
{

    public enum EditorType
    {
        Form,
        Both,
        Json
    }

    public enum SchemaType
    {
        Inherited,
        NotSpecified,
        Boolean,
        String,
        Integer,
        Double,
        Object,
        Array,
        Custom
    }
}
