using System.Collections.Generic;
using System.Linq;
using MELSALIO.ArcGIS.Driver.ResourceObjects;

namespace MELSALIO.ArcGIS.Driver.FeatureService
{
    /// <summary>
    /// Parameters for deleting features by object id or by a where clause.
    /// </summary>
    public class DeleteFeaturesRequest : Request
    {
        public void DeleteFeatures(IEnumerable<Feature> features)
        {
            // Ids stored under "objectId" are kept whether boxed as int or as long (as read from
            // JSON); null ids are dropped, and a missing key may throw depending on the dictionary.
            var ids = features.Select(f => f.Attributes["objectId"])
                .Where(x => x != null)
                .Select(System.Convert.ToInt32);

            DeleteObjectIds(ids);
        }

        public void DeleteObjectIds(IEnumerable<int> objectIds)
        {
            // Sent as a comma-separated list, e.g. 3, 7 becomes "3,7"; an empty list sends an
            // empty string.
            Parameters.Set("objectIds", string.Join(",", objectIds));
        }

        public void GeodatabaseVersion(string version)
        {
            Parameters.Set("gdbVersion", version);
        }

        public void RollbackOnFailure(bool rollback)
        {
            Parameters.Set("rollbackOnFailure", rollback);
        }

        public void Where(string where)
        {
            Parameters.Set("where", where);
        }
    }
}
