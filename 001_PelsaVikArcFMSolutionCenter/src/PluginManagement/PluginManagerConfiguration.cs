/*
 * Carries plugin-manager settings as plain mutable properties with no defaults, checks or logic,
 * so whoever builds it decides what is filled in. Reference-typed members stay null and the three
 * flags stay false until set.
 */
using PelsaVik.Client.Auth.Contracts;
using PelsaVik.KvStorage.SDK;
using PelsaVik.Services.Common.ResourceObjects;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using PelsaVik.ArcFMSolutionCenter.PluginManagement.Utilities;

namespace PelsaVik.ArcFMSolutionCenter.PluginManagement
{
    public class PluginManagerConfiguration
    {
        public string ApplicationName { get; set; }

        public bool IsProduction { get; set; }

        public bool IsDebugEnabled { get; set; }

        public bool SkipLoadingPlugins { get; set; }
        
        public KvStorageClient KvStorageClient { get; set; }

        public IUserInfoProvider UserInfoProvider { get; set; }

        public IAssemblySource AssemblySource { get; set; }

        public IPluginCache Cache { get; set; }

        /// <summary>
        /// Receives the plugin manager and returns a Task, so the work it starts can be awaited.
        /// </summary>
        public Func<IPluginManager, Task> PreInitializationAction { get; set; }

        public IEnumerable<Auth0AppInfoResource> Auth0Apps { get; set; }

        public IEnumerable<AssemblyName> SharedAssemblies { get; set; }

        public string TenantId { get; set; }

        public Action<string, bool, double> StatusUpdate { get; set; }

        public IKvStoragePluginConfiguration PluginConfiguration { get; set; }
    }
}
