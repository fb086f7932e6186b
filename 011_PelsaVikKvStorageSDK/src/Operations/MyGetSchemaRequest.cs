/*
 * Options for reading a schema under api/v1/my; adds nothing to Request.
 */
namespace PelsaVik.KvStorage.SDK.Operations
{
    public class MyGetSchemaRequest : Request
    {
        public MyGetSchemaRequest()
        {
        }
    }
}
