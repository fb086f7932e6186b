/*
 * Supplies the shared update service with the address it checks for new builds and logs that
 * address on construction. A non-blank UpgradeUrl app setting wins; otherwise the address is the
 * tenant's Apps service URL plus geo-solutioncenter and a branch segment. A fixed apps host is
 * used instead if that lookup throws for any reason.
 */
using System;
using System.ComponentModel.Composition;
using System.Configuration;
using System.Net.Http;
using PelsaVik.Client.Auth.Contracts;
using PelsaVik.Client.Common.Notifications;
using PelsaVik.Desktop.Update;
using PelsaVik.Metrics.Application;
using PelsaVik.Services.Common.Extensions;
using PelsaVik.Services.Common.SDK.Extensions;
using PelsaVik.Services.Tenancy.Contracts.Resources;
using Serilog;

namespace PelsaVik.ArcFMSolutionCenter.Services.Implementation
{
    [Export(typeof(IAppUpdate))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class AppUpdate : AppUpdateBase
    {
        [ImportingConstructor]
        public AppUpdate(IAuthenticationSettingsStorage storage, DiagnosticLoggingHandlerFactory factory,INotificationService notifications)
            : base(UpdateUrl(storage), () => factory.Create(), notifications)
        {
            // UpdateUrl runs again here, repeating the setting read and the tenant lookups.
            Log.Logger.Information("Update Url:" + UpdateUrl(storage));
        }

        private static string UpdateUrl(IAuthenticationSettingsStorage storage)
        {
            if (!String.IsNullOrWhiteSpace(ConfigurationManager.AppSettings["UpgradeUrl"]))
            {
                return ConfigurationManager.AppSettings["UpgradeUrl"];
            }
            else
            {
                // Only an exact match with this tenancy address selects master and the host
                // without -dev; any other address gives develop and -dev.
                var isDev = ThreadingExtensions.Invoke(() => storage.GetTenancyServiceUri()) == "https://tenancy.geoplatform.example";
                try
                {
                    return $"{ThreadingExtensions.Invoke(() => storage.GetTenantInfoAsync()).RequiredServiceResource("Apps").Url}geo-solutioncenter/{(isDev ? "master" : "develop")}/";
                }
                catch
                {
                    return $"https://apps-westus-01{(isDev ? "" : "-dev")}.geoplatform.example/apps/geo-solutioncenter/{(isDev ? "master" : "develop")}/";
                }
            }
        }
    }
}
