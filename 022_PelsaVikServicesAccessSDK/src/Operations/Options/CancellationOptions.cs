/*
 * Options for link-based calls, whose callers read only the cancellation token.
 */
using PelsaVik.Services.Common.SDK;

namespace PelsaVik.Services.Access.SDK.Operations.Options
{
    public class CancellationOptions : RequestOptionsBase
    {
    }
}
