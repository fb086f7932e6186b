/*
 * Options for deleting a schema under api/v1/my; adds nothing to the base Request.
 */
namespace PelsaVik.KvStorage.SDK.Operations
{
    public class MyDeleteSchemaRequest : Request
    {
        public MyDeleteSchemaRequest() : base()
        {
        }
    }
}
