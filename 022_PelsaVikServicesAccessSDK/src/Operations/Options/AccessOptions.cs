/*
 * Request options for access calls, adding nothing to the shared base options.
 */
namespace PelsaVik.Services.Access.SDK.Operations.Options
{
    public class AccessOptions : Common.SDK.RequestOptions { }
}
