using System;
using Newtonsoft.Json;

namespace PelsaVik.ArcFMSolutionCenter.ViewModels.Panes.Settings.Favorites;

/// <summary>
/// Contains properties that reflect the schema of the favorite resource used with arcfm-favorites in KvService
/// </summary>
public class FavoriteResource
{
    /// <summary>
    /// Gets the id of the favorite entry that is stored in the TenantKv.
    /// </summary>
    [JsonProperty("id")]
    public Guid Id { get; set; }

    /// <summary>
    /// Gets the title of the favorite entry.
    /// </summary>
    [JsonProperty("title")]
    public string Title { get; set; }

    /// <summary>
    /// Gets the deep link URI that will be used to process the URI and load the plugin.
    /// </summary>
    [JsonProperty("deepLink")]
    public string DeepLink { get; set; }

    /// <summary>
    /// Gets the shortcut key combo entry for the favorite entry.
    /// </summary>
    [JsonProperty("shortcutKey")]
    public string ShortcutKey { get; set; }
}
