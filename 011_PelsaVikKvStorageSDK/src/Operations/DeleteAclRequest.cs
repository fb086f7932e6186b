namespace PelsaVik.KvStorage.SDK.Operations
{
    /// <summary>
    /// Carries no query parameters or headers of its own.
    /// </summary>
    public class DeleteAclRequest : Request
    {
        // API does not yet support a verification parameters
    }
}
