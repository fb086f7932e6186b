/*
 * Wraps a ProgID string so known ArcObjects classes can be named as static values and passed to
 * ArcObjectsFactory.GetSingleton.
 */
namespace PelsaVik.Redlining.ArcGisDesktop.ArcObjectsHelpers
{
    public class ArcObjectsSingleton
    {
        public ArcObjectsSingleton(string progId)
        {
            ProgId = progId;
        }
        public string ProgId { get; }

        public static ArcObjectsSingleton AGSServerConnectionFactory { get; } = new ArcObjectsSingleton("esriGISClient.AGSServerConnectionFactory");
    }
}
