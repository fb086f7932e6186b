/*
 * Two string prefixes naming connection types, held as compile-time constants.
 */
namespace PelsaVik.Client.Auth.Contracts
{
  public class Constants
  {
    public const string EsriAgolConnectionPrefex = "ESRI-AGOL";
    public const string EsriPortalConnectionPrefex = "ESRI-Portal";
  }
}
