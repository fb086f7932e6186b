/*
 * Collects parameters for adding features: the features themselves, a geodatabase version name and
 * a rollback flag, each stored in the inherited Parameters under its own key.
 */
using System.Collections.Generic;
using MELSALIO.ArcGIS.Driver.ResourceObjects;

namespace MELSALIO.ArcGIS.Driver.FeatureService
{
    public class AddFeaturesRequest : Request
    {
        public void AddFeatures(IEnumerable<Feature> features)
        {
            Parameters.Set("features", features);
        }

        public void GeodatabaseVersion(string version)
        {
            Parameters.Set("gdbVersion", version);
        }

        public void RollbackOnFailure(bool rollback)
        {
            Parameters.Set("rollbackOnFailure", rollback);
        }
    }
}
