namespace MELSALIO.ArcGIS.Driver.ResourceObjects
{
    public static class SpatialReferences
    {
        /// <summary>
        ///     Represents the Web Mercator spatial reference (<see href="http://spatialreference.org/ref/sr-org/7483/html/" />).
        /// </summary>
        public static SpatialReference WebMercator
        {
            // Each access builds a new instance, so changing a returned reference never alters
            // later reads.
            get { return SpatialReference.Create(3857); }
        }

        /// <summary>
        ///     Represents the WGS84 spatial reference (<see href="http://spatialreference.org/ref/epsg/4326/html/" />).
        /// </summary>
        /// <remarks>Commonly used by GPS enabled mobile devices.</remarks>
        public static SpatialReference Wgs84
        {
            // Only the WKID is set; LatestWellknownId stays 0.
            get { return SpatialReference.Create(4326); }
        }
    }
}
