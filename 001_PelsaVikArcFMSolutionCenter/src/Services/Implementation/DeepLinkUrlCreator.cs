/*
 * Builds a link that reopens the app on the active tenant with the current search text. The link
 * is either a custom-scheme URI or an HTTPS address of a LaunchCustomUriScheme function.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using Akavache;
using PelsaVik.ArcFMSolutionCenter.Contracts;
using PelsaVik.ArcFMSolutionCenter.ViewModels.Header;

namespace PelsaVik.ArcFMSolutionCenter.Services.Implementation
{
    [Export(typeof(DeepLinkUrlCreator))]
    public class DeepLinkUrlCreator
    {
        private readonly Lazy<SearchViewModel> _searchViewModel;
        private readonly ITenantListProvider _tenantListProvider;
        private readonly IProductionStatus _productionStatus;

        [ImportingConstructor]
        public DeepLinkUrlCreator(Lazy<SearchViewModel> searchViewModel, ITenantListProvider tenantListProvider,IProductionStatus productionStatus)
        {
            _searchViewModel = searchViewModel;
            _tenantListProvider = tenantListProvider;
            _productionStatus = productionStatus;
        }


        public string CreateDeepLinkUri(DeepLinkArgs deepLinkArgs, bool httpBasedLink = true)
        {
            // The passed args are cloned, not changed; tenant and search term are then always
            // overwritten, and the dev flag is only ever set here, never cleared.
            var result = deepLinkArgs?.Clone() ?? new DeepLinkArgs();
            result.RequestedTenantId = _tenantListProvider.ActiveTenant.TenantId;
            result.SearchTerm = _searchViewModel.Value.SearchText;
            if (!_productionStatus.IsProduction)
            {
                result.UseDevTenancyService = true;
            }
            // Scheme is the lower-cased text after the last dot of the cache application name,
            // e.g. Foo.Bar gives bar; a name with no dot gives LastIndexOf -1, so the whole name
            // is used.
            var scheme = BlobCache.ApplicationName.Substring(BlobCache.ApplicationName.LastIndexOf('.') + 1).ToLower();
            if (httpBasedLink)
            {
                var region = _tenantListProvider.ActiveTenant.Regions.FirstOrDefault();
                return region != null ? new Uri(new Uri($"https://{region.AppGateWay.Replace("gateway-","")}.geoplatform.example/functions/"), $"api/LaunchCustomUriScheme/{scheme}?{result.ToQueryString()}").ToString() :
                    new Uri(new Uri(_productionStatus.IsProduction ? "https://functions-westus.geoplatform.example" : "https://functions-westus-dev.geoplatform.example"), $"api/LaunchCustomUriScheme/{scheme}?{result.ToQueryString()}").ToString();
            }
            return $"{scheme}://?{result.ToQueryString()}";
        }
    }
}
