/*
 * Reads and writes Solution Center settings and the known-product list in the key-value store of
 * the tenant given at construction. Shortcut, theme and icon scaling values use the My scope,
 * while product info tries the Kv scope, then Global. Failures go to the optional notification
 * service and are replaced with defaults: an empty product list, the Light theme or icon scaling
 * 100. Shortcut bindings are fetched once and shared with every concurrent or later caller through
 * a single task completion source.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PelsaVik.ArcFMSolutionCenter.Models;
using PelsaVik.Client.Common.Notifications;
using PelsaVik.Desktop.Common.ViewModels.Notifications;
using PelsaVik.KvStorage.Contracts.Resources;
using PelsaVik.KvStorage.SDK;
using PelsaVik.KvStorage.SDK.Operations;
using PelsaVik.Services.Common.SDK;
using PelsaVik.Services.Common.SDK.Exceptions;
using PelsaVik.Services.Common.Security;
using PelsaVik.WindowsPresentation;

namespace PelsaVik.ArcFMSolutionCenter.Services.Implementation
{
    public class KvStorageOperations
    {
        /// <summary>
        /// May be null; every report uses ?. so errors are then dropped silently.
        /// </summary>
        private readonly INotificationService? _notificationService;
        private readonly ArcFmServices _arcFm;
        private readonly ITenantInfo _tenantInfo;

        public const string ShortcutKeyBindingsKey = $"SolutionCenter/ShortcutKeyBindings";
        public const string IconScalingKey = $"SolutionCenter/IconScaling";
        public const string ThemeKey = $"SolutionCenter/Theme";
        public const string BackgroundImageKey = $"SolutionCenter/BackgroundImage";
        public const string KnownProductsKey = $"ArcFM/ProductInfo";

        /// <summary>
        /// Bindings from the first load; stays null when that load fails with anything but a 404,
        /// and that null is what all callers receive.
        /// </summary>
        private ShortcutKeyBindingValueDocument? _shortcutKeys;
        /// <summary>
        /// Created under _lock by the first caller of GetShortcutKeyBindingsAsync and never reset
        /// here, so the bindings are read at most once per instance.
        /// </summary>
        private TaskCompletionSource<ShortcutKeyBindingValueDocument>? _completionSource;
        private readonly object _lock = new object();

        public KvStorageOperations(ArcFmServices arcFm, ITenantInfo tenantInfo, INotificationService? notificationService = null)
        {
            _notificationService = notificationService;
            _arcFm = arcFm;
            _tenantInfo = tenantInfo;
        }

        public async Task<IEnumerable<KnownProductDocument>> GetKnownProducts()
        {
            KeyValueResource? keyValue = null;
            try
            {
                // The Kv scope is tried first; only a 404 from it falls through to the Global
                // scope, and any other failure is reported.
                keyValue = await _arcFm.KvStorage(_tenantInfo.TenantId).Kv.GetKeyAsync(KnownProductsKey);
            }
            catch (DetailedHttpRequestException ex)
            {
                if (ex.StatusCode == HttpStatusCode.NotFound)
                {
                    try
                    {
                        keyValue = await _arcFm.KvStorage(_tenantInfo.TenantId).Global.GetKeyAsync(KnownProductsKey);
                    }
                    catch (Exception globalEx)
                    {
                        _notificationService?.AddMessage(new ErrorNotificationViewModel("Could not retrieve known application setting", globalEx,
                            nameof(GetKnownProducts)));
                    }
                }
                else
                {
                    _notificationService?.AddMessage(new ErrorNotificationViewModel("Could not retrieve known application setting", ex,
                        nameof(GetKnownProducts)));
                }
            }
            catch (Exception ex)
            {
                _notificationService?.AddMessage(new ErrorNotificationViewModel("Could not retrieve known application setting", ex,
                    nameof(GetKnownProducts)));
            }

            // With no key found anywhere, or after any error, the result is an empty array rather
            // than null.
            return keyValue?.Value?.ToObject<KnownProductDocument[]>() ?? Array.Empty<KnownProductDocument>();
        }

        public async Task<ShortcutKeyBindingValueDocument> GetShortcutKeyBindingsAsync()
        {
            var first = false;
            // The lock lets exactly one caller see a null source and become the loader; the rest
            // await its task.
            lock (_lock)
            {
                if (_completionSource == null)
                {
                    _completionSource = new TaskCompletionSource<ShortcutKeyBindingValueDocument>();
                    first = true;
                }
            }

            if (!first)
            {
                // Later callers wait here until the loader calls SetResult, even if they arrive
                // while the remote read is still running.
                return await _completionSource.Task;
            }

            try
            {
                _shortcutKeys = (await _arcFm.KvStorage(_tenantInfo.TenantId).My.GetKeyAsync(ShortcutKeyBindingsKey)).Value
                    .ToObject<ShortcutKeyBindingValueDocument>();
            }
            catch (DetailedHttpRequestException ex)
            {
                if (ex.StatusCode == HttpStatusCode.NotFound)
                {
                    // A 404 means no bindings were saved yet: an empty document is used and
                    // written back, and it is still returned if that write fails.
                    _shortcutKeys = new ShortcutKeyBindingValueDocument();
                    try
                    {
                        await _arcFm.KvStorage(_tenantInfo.TenantId).My.PutKeyAsync(ShortcutKeyBindingsKey, JToken.FromObject(_shortcutKeys));
                    }
                    catch (Exception putEx)
                    {
                        _notificationService?.AddMessage(new ErrorNotificationViewModel("Could not store shortcut key settings", putEx,
                            nameof(GetShortcutKeyBindingsAsync)));
                    }
                }
                else
                {
                    _notificationService?.AddMessage(new ErrorNotificationViewModel("Could not retrieve shortcut key settings", ex,
                        nameof(GetShortcutKeyBindingsAsync)));
                }
            }
            catch (Exception ex)
            {
                _notificationService?.AddMessage(new ErrorNotificationViewModel("Could not retrieve shortcut key settings", ex,
                    nameof(GetShortcutKeyBindingsAsync)));
            }

            if (first)
            {
                // Publishing after all error handling releases the waiting callers with the same
                // document, or null.
                _completionSource.SetResult(_shortcutKeys);
            }

            return _shortcutKeys;
        }

        public async Task SetIconScaling(int value)
        {
            try
            {
                // Only HTTP request errors are caught here; other exceptions propagate to the
                // caller.
                await _arcFm.KvStorage(_tenantInfo.TenantId).My.PutKeyAsync(IconScalingKey, value);
            }
            catch (DetailedHttpRequestException ex)
            {
                _notificationService?.AddMessage(new ErrorNotificationViewModel("Could not set Icon Scaling settings", ex,
                    nameof(SetIconScaling)));
            }
        }

        public async Task SetTheme(Theme theme)
        {
            try
            {
                // As with icon scaling, only HTTP request errors are reported; others propagate.
                await _arcFm.KvStorage(_tenantInfo.TenantId).My.PutKeyAsync(ThemeKey, theme);
            }
            catch (DetailedHttpRequestException ex)
            {
                _notificationService?.AddMessage(new ErrorNotificationViewModel("Could not set theme settings", ex,
                    nameof(SetTheme)));
            }
        }

        public async Task<Theme> GetThemeAsync()
        {
            try
            {
                // A missing key or value falls back to ThemingManager.Light, the same default used
                // after errors.
                return (await _arcFm.KvStorage(_tenantInfo.TenantId).My.GetKeyOrNullAsync(ThemeKey))?.Value?.ToObject<Theme>() ??
                       ThemingManager.Light;
            }
            catch (DetailedHttpRequestException ex)
            {
                _notificationService?.AddMessage(new ErrorNotificationViewModel("Could not retrieve theme settings", ex,
                    nameof(GetThemeAsync)));
            }
            catch (Exception ex)
            {
                _notificationService?.AddMessage(new ErrorNotificationViewModel("Could not retrieve theme settings", ex,
                    nameof(GetThemeAsync)));
            }

            return ThemingManager.Light;
        }

        public async Task<int> GetIconScalingAsync()
        {
            try
            {
                // ToObject is reached only for a present value; e.g. a stored 125 returns 125, and
                // a missing key returns 100.
                return (await _arcFm.KvStorage(_tenantInfo.TenantId).My.GetKeyOrNullAsync(IconScalingKey))?.Value?.ToObject<int>() ?? 100;
            }
            catch (DetailedHttpRequestException ex)
            {
                _notificationService?.AddMessage(new ErrorNotificationViewModel("Could not retrieve Icon Scaling settings", ex,
                    nameof(GetIconScalingAsync)));
            }
            catch (Exception ex)
            {
                _notificationService?.AddMessage(new ErrorNotificationViewModel("Could not retrieve Icon Scaling settings", ex,
                    nameof(GetIconScalingAsync)));
            }

            return 100;
        }
    }

    /// <summary>
    /// Serialized form of the bindings, stored under the keyBindings JSON property; new instances
    /// start with an empty dictionary.
    /// </summary>
    public class ShortcutKeyBindingValueDocument
    {
        [JsonProperty("keyBindings")]
        public Dictionary<string, string> KeyBindings { get; set; } = new Dictionary<string, string>();

    }
}
