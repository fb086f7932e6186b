/*
 * Declares a factory that builds an IAuth0Client from a domain and client id.
 */
namespace PelsaVik.Client.Auth
{
    public interface IAuth0ClientFactory
    {
        IAuth0Client CreateClient(string domain, string clientId);
    }
}
