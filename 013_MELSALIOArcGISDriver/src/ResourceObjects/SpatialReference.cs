namespace MELSALIO.ArcGIS.Driver.ResourceObjects
{
    using System.ComponentModel;
    using System.Linq;
    using Newtonsoft.Json;

    /// <summary>
    /// Zero ids and a null Wkt are left out on write; Create(3857) serializes as just the wkid
    /// field.
    /// </summary>
    public class SpatialReference
    {
        /// <summary>
        ///     For well-known spatial references, this is the well-known ID (WKID).
        /// </summary>
        [DefaultValue(0)]
        [JsonProperty("wkid", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int WellknownId { get; set; }

        /// <summary>
        ///     Useful in re-projecting geometries, this field is searched and set from an internal dictionary in all cases where
        ///     Wkid is transmitted. It can be used to force re-projection between WKIDs with different origins that use the same
        ///     datum transformation file (e.g. with different false easting values).
        /// </summary>
        [DefaultValue(0)]
        [JsonProperty("latestWkid", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int LatestWellknownId { get; set; }

        /// <summary>
        ///     For custom spatial references, this is the Well-Known Text that describes the spatial reference.
        /// </summary>
        [JsonProperty("wkt", NullValueHandling = NullValueHandling.Ignore)]
        public string Wkt { get; set; }

        /// <summary>
        ///     Determines whether the specified well-known ID (WKID) is any of <see cref="WellknownId" /> OR
        ///     <see cref="LatestWellknownId" />.
        /// </summary>
        /// <param name="wkid"></param>
        /// <returns>true if <paramref name="wkid" /> is equal to <see cref="WellknownId" /> or <see cref="LatestWellknownId" />.</returns>
        public bool Equals(int wkid)
        {
            // An unset id is 0, so Equals(0) is true when either id is unset. Example: wkid 3857,
            // latestWkid 0 matches 3857 and 0, not 4326.
            return WellknownId == wkid || LatestWellknownId == wkid;
        }

        /// <summary>
        ///     Determines whether and specified well-known ID (WKIDs) equal the spatial reference's WKIDs.
        /// </summary>
        /// <param name="wkids">A collection of well-known IDs (WKIDs).</param>
        /// <returns>
        ///     true if any of the specified WKIDs equals either <see cref="WellknownId" /> or
        ///     <see cref="LatestWellknownId" />.
        /// </returns>
        public bool EqualsAny(params int[] wkids)
        {
            // Equals binds to Equals(int) here, as Any needs Func<int, bool>. An empty list gives
            // false; a null array throws ArgumentNullException.
            return wkids.Any(Equals);
        }

        /// <summary>
        /// Only WellknownId is set; LatestWellknownId stays 0 and Wkt null.
        /// </summary>
        public static SpatialReference Create(int wkid)
        {
            return new SpatialReference { WellknownId = wkid };
        }
    }
}
