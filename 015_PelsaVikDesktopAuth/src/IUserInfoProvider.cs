/*
 * Declares three string getters: UserDisplayName, UserUpn and TenantId.
 */
using PelsaVik.Services.Tenancy.Contracts.Resources;

namespace PelsaVik.Desktop.Auth
{
    public interface IUserInfoProvider
    {
        string UserDisplayName();
        string UserUpn();
        string TenantId();
    }
}
