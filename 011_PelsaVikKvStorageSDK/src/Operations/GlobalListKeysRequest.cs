/*
 * Options for listing global keys; Recursive adds a recursive flag to the inherited Parameters.
 */
namespace PelsaVik.KvStorage.SDK.Operations
{
    public class GlobalListKeysRequest : Request
    {
        public void Recursive(bool recursive)
        {
            Parameters.Add("recursive", recursive);
        }

        public GlobalListKeysRequest()
        {
        }
    }
}
