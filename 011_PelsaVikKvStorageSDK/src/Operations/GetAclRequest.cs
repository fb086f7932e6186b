namespace PelsaVik.KvStorage.SDK.Operations
{
    /// <summary>
    /// Carries no query parameters or headers of its own.
    /// </summary>
    public class GetAclRequest : Request
    {
        // API does not currently have any parameters
    }
}
