/*
 * Options for listing global schema keys; every instance starts with returnSchemaKeys set to true.
 */
namespace PelsaVik.KvStorage.SDK.Operations
{
    public class GlobalGetSchemaKeysRequest : Request
    {
        public GlobalGetSchemaKeysRequest() : base()
        {
            Parameters.Add("returnSchemaKeys", true);
        }
    }
}
