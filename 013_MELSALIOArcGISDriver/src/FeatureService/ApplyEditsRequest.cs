/*
 * Collects parameters for applying edits across layers, with version, rollback and global-id flags
 * stored in the inherited Parameters.
 */
using System.Collections.Generic;
using MELSALIO.ArcGIS.Driver.ResourceObjects;

namespace MELSALIO.ArcGIS.Driver.FeatureService
{
    public class ApplyEditsRequest : Request
    {
        public void Edits(IEnumerable<LayerEditSet> edits)
        {
            Parameters.Set("edits", edits);
        }

        /// <summary>
        /// A Json string of Edits
        /// </summary>
        public void Edits(string editsJson)
        {
            // Both Edits overloads write the same "edits" key, so typed edit sets and pre-built
            // JSON text are alternatives for one parameter.
            Parameters.Set("edits", editsJson);
        }

        public void GeodatabaseVersion(string version)
        {
            Parameters.Set("gdbVersion", version);
        }

        public void RollbackOnFailure(bool rollback)
        {
            Parameters.Set("rollbackOnFailure", rollback);
        }

        public void UseGlobalIds(bool value)
        {
            Parameters.Set("useGlobalIds", value);
        }
    }
}
