/*
 * Adds a KvStorage entry point to ArcFmServices. It looks up the tenant's info through the
 * configured TenantInfoProvider, takes that tenant's "KvStorage" service resource, and builds a
 * KvStorageClient bound to the services object, the resource and the tenant info. The tenant info
 * is fetched again on every call.
 */
using PelsaVik.Services.Common.Extensions;
using PelsaVik.Services.Common.SDK;
using PelsaVik.Services.Common.Security;

namespace PelsaVik.KvStorage.SDK
{
    using PelsaVik.Services.Common.SDK;
	using System.Net.Http;
	using System.Net.Http.Headers;
	using Azure.Storage.Blobs;
	using Azure.Storage.Blobs.Models;
	using Azure.Storage.Blobs.Specialized;
	using Azure.Storage.DataMovement;
	using Azure.Storage.DataMovement.Blobs;
	using BlobManagement;
	using Contracts.Parameters;
	using Contracts.Resources;
	using Extensions;
	using Newtonsoft.Json;
	using Newtonsoft.Json.Linq;
	using Operations;
	using PelsaVik.Services.Common.SDK.Exceptions;

	public static class ServiceClientExtensions
	{
		public static KvStorageClient KvStorage(this ArcFmServices arcFm, string tenantId)
		{
			var tenantInfo = arcFm.Config.TenantInfoProvider.GetTenantInfo(tenantId);
			var serviceResource = tenantInfo.RequiredServiceResource("KvStorage");
			return new KvStorageClient(arcFm, serviceResource, tenantInfo);
		}
	}
}
