using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Reflection;
using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.Extensibility;
using PelsaVik.Client.Auth.Contracts;
using PelsaVik.Metrics.Application;

namespace PelsaVik.ArcFMSolutionCenter.Services.Implementation
{
    [Export(typeof(ITelemetryInitializer))]
    internal class EnvironmentInitializer : EnvironmentInitializerBase
    {
        [ImportingConstructor]
        public EnvironmentInitializer(IUserInfoProvider userInfoProvider, ActiveScreenLinkProvider activeScreenLinkProvider)
            : base(userInfoProvider.SessionId)
        {
            Add(s => s.Context.User.Id = userInfoProvider?.User?.UserId);
            Add(s => s.Context.User.AccountId = userInfoProvider?.User?.TenantId);
            Add(s =>
            {
                var deepLinkUri = activeScreenLinkProvider.CreateDeepLinkUri();
                s.Context.Properties["ActiveScreen"] = $"[{deepLinkUri}]({deepLinkUri})";
            });

#if DEBUG
            const bool isDebug = true;
#else
            const bool isDebug = false;
#endif
            AddProperty("IsDebugBuild", isDebug.ToString());
            var version = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location).FileVersion;
            Add(s => s.Context.Properties["BuildNumber"] = version);
        }
    }
}
