/*
 * Options for listing keys under api/v1/my; Recursive adds a recursive flag to the inherited
 * Parameters.
 */
namespace PelsaVik.KvStorage.SDK.Operations
{
    public class MyListKeysRequest : Request
    {
        public void Recursive(bool recursive)
        {
            Parameters.Add("recursive", recursive);
        }

        public MyListKeysRequest()
        {
        }
    }
}
