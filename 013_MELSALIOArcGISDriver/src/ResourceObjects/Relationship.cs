namespace MELSALIO.ArcGIS.Driver.ResourceObjects
{
    /// <summary>
    /// A relationship of a layer or table to another one in the same service. Layers hold the list;
    /// no caller reads its members, so none are declared.
    /// </summary>
    public class Relationship
    {
    }
}
