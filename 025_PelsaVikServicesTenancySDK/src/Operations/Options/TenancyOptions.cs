/*
 * Per-request options for tenancy calls, adding nothing to RequestOptionsBase.
 */
using PelsaVik.Services.Common.SDK;

namespace PelsaVik.Services.Tenancy.SDK.Operations.Options
{
    public class TenancyOptions : RequestOptionsBase
    {
        public TenancyOptions() : base()
        {
        }
    }
}
