/*
 * Gives one place to reach the access, key-value storage and tenancy service clients, plus an
 * HttpClientHandler.
 */
using PelsaVik.Services.Access.SDK;
using PelsaVik.KvStorage.SDK;
using PelsaVik.Services.Tenancy.SDK;

namespace PelsaVik.ArcFMSolutionCenter.Contracts;

public interface ICoreServiceClients
{
    AccessServicesClient Access { get; }

    KvStorageClient KvStorage { get; }

    TenancyServiceClient Tenancy { get; }

    HttpClientHandler InnerHandler { get; }
}
