/*
 * Options for listing schema keys under api/v1/my; every instance starts with returnSchemaKeys set
 * to true.
 */
namespace PelsaVik.KvStorage.SDK.Operations
{
    public class MyGetSchemaKeysRequest : Request
    {
        public MyGetSchemaKeysRequest() : base()
        {
            Parameters.Add("returnSchemaKeys", true);
        }
    }
}
