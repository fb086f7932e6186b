/*
 * Wraps a sequence of folder names under the JSON property folders.
 */
namespace PelsaVik.KvStorage.Contracts.Resources
{
    using System.Collections.Generic;
    using Newtonsoft.Json;

    public class KeyFolders
    {
        [JsonProperty("folders")]
        public IEnumerable<string> Folders { get; set; }
    }
}
