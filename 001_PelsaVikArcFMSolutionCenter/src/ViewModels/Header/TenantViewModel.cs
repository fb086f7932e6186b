/*
 * Shows one tenant's id, alias and production flag in the header and keeps them current from
 * TenantUpdated events. It subscribes to the event aggregator on construction, with events handled
 * on the publishing thread. Each update that names the same tenant id replaces the stored resource
 * and all three properties together through UpdateFromResource.
 */
using System.Threading;
using System.Threading.Tasks;

using Caliburn.Micro;
using PelsaVik.ArcFMSolutionCenter.Contracts.Messaging;
using PelsaVik.Services.Tenancy.Contracts.Resources;

namespace PelsaVik.ArcFMSolutionCenter.ViewModels.Header
{
    public class TenantViewModel : PropertyChangedBase, IHandle<TenantUpdated>
    {
        private string _tenantId;
        private string _tenantAlias;
        private bool _isProduction;

        public TenantViewModel(TenantInfoResource tenantInfoResource, IEventAggregator eventAggregator)
        {
            eventAggregator.SubscribeOnPublishedThread(this);

            UpdateFromResource(tenantInfoResource);
        }

        public TenantInfoResource Resource { get; set; }

        public string TenantId
        {
            get { return _tenantId; }
            set { Set(ref _tenantId, value); }
        }

        public string TenantAlias
        {
            get { return _tenantAlias; }
            set { Set(ref _tenantAlias, value); }
        }

        public bool IsProduction
        {
            get { return _isProduction; }
            set { Set(ref _isProduction, value); }
        }

        private void UpdateFromResource(TenantInfoResource tenantInfoResource)
        {
            Resource = tenantInfoResource;
            TenantId = tenantInfoResource.TenantId;
            TenantAlias = tenantInfoResource.TenantAlias;
            IsProduction = tenantInfoResource.IsProductionTenant;
        }

        /// <inheritdoc />
        public Task HandleAsync(TenantUpdated message, CancellationToken cancellation)
        {
            // Messages for any other tenant are ignored. The comparison is exact and
            // case-sensitive, so ids that differ only in case count as different tenants.
            if (message.TenantInfo.TenantId != _tenantId)
            {
                return Task.CompletedTask;
            }

            UpdateFromResource(message.TenantInfo);

            return Task.CompletedTask;
        }
    }
}
