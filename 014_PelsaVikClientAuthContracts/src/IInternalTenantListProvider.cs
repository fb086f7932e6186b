using System.Collections.Generic;
using PelsaVik.Services.Tenancy.Contracts.Resources;

namespace PelsaVik.Client.Auth.Contracts
{
  /// <summary>
  /// The tenants a signed-in client may switch between, as full tenant records.
  /// </summary>
  public interface IInternalTenantListProvider
  {
    IEnumerable<TenantInfoResource> ListTenantResources();
  }
}
