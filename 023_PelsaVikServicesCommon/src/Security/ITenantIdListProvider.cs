/*
 * Exposes the known tenant ids as a collection of strings.
 */
using System.Collections.Generic;

namespace PelsaVik.Services.Common.Security
{
    public interface ITenantIdListProvider
    {
        ICollection<string> TenantIds { get; }

    }
}
