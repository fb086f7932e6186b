/*
 * Builds the parameters for creating a replica of a feature service, each setter storing one value
 * under its service parameter name. Geometry accepts a typed geometry or raw JSON. For a JSON
 * object it also fills geometryType and inSR from that object, so one call writes three keys.
 * SetupFor fills layers and syncModel from a FeatureServiceInfo. ClientTime stores a
 * Unix-millisecond value rather than the date itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using MELSALIO.ArcGIS.Driver.Extensions;
using MELSALIO.ArcGIS.Driver.ResourceObjects;
using MELSALIO.ArcGIS.Driver.ResourceObjects.Replication;

namespace MELSALIO.ArcGIS.Driver.FeatureService
{
    public class CreateReplicaRequest : Request
    {
        public void ReplicaName(string replicaName)
        {
            Parameters.Set("replicaName", replicaName);
        }

        public void Layers(params int[] layers)
        {
            Parameters.Set("layers", layers);
        }

        public void LayerQueries(IDictionary<int, LayerQuery> layerQueries)
        {
            Parameters.Set("layerQueries", layerQueries);
        }

        public void Geometry(JToken geometry)
        {
            Parameters.Set("geometry", geometry);

            // Only a JSON object is inspected; an array or plain value is stored as geometry with
            // no geometryType or inSR written.
            if (geometry is JObject jObject)
            {
                var geometryType = DetectGeometryType(jObject);
                GeometryType(geometryType);

                // When the object has no spatialReference property this passes null, so inSR is
                // still written, with a null value.
                var spatialReference = DetectSpatialReference(jObject);
                InSpatialReference(spatialReference);
            }
        }

        public void Geometry(Geometry geometry)
        {
            // The typed geometry is serialized to JSON and sent through the JToken overload, so
            // type and spatial reference detection apply to it too.
            Geometry(JToken.FromObject(geometry));
        }

        public void GeometryType(GeometryType geometryType)
        {
            Parameters.Set("geometryType", geometryType);
        }

        public void InSpatialReference(SpatialReference spatialReference)
        {
            Parameters.Set("inSR", spatialReference);
        }

        public void InSpatialReference(int wkid)
        {
            Parameters.Set("inSR", SpatialReference.Create(wkid));
        }

        public void OutSpatialReference(SpatialReference spatialReference)
        {
            Parameters.Set("replicaSR", spatialReference);
        }

        public void OutSpatialReference(int wkid)
        {
            Parameters.Set("replicaSR", SpatialReference.Create(wkid));
        }

        public void TransportType(TransportType transportType)
        {
            Parameters.Set("transportType", transportType);
        }

        public void ReturnAttachments(bool returnAttachments)
        {
            Parameters.Set("returnAttachments", returnAttachments);
        }

        public void ReturnAttachmentsDataByUrl(bool returnAttachmentsDataByUrl)
        {
            Parameters.Set("returnAttachmentsDatabyURL", returnAttachmentsDataByUrl);
        }

        public void AttachmentsSyncDirection(AttachmentsSyncDirection attachmentsSyncDirection)
        {
            Parameters.Set("attachmentsSyncDirection", attachmentsSyncDirection);
        }

        public void Async(bool async)
        {
            Parameters.Set("async", async);
        }

        public void SyncModel(SyncModel syncModel)
        {
            Parameters.Set("syncModel", syncModel);
        }

        public void DataFormat(DataFormat dataFormat)
        {
            Parameters.Set("dataFormat", dataFormat);
        }

        public void ClientTime(DateTimeOffset clientTime)
        {
            Parameters.Set("clientTime", clientTime.AsUnixTimestampMillis());
        }

        // Configures this request to replicate all layers and tables
        public void SetupFor(FeatureServiceInfo info)
        {
            // Layers that list sub-layer ids are left out; for example layers 0 (with sub-layers 1
            // and 2), 1, 2 and table 3 give [1, 2, 3].
            var layers = info.Layers
                .Where(x => x.SubLayerIds == null)
                .Select(x => x.Id);

            // Tables may be absent, in which case only layers are replicated.
            if (info.Tables != null)
            {
                layers = layers.Concat(info.Tables.Select(x => x.Id));
            }

            // ToArray runs the deferred query once, so the stored value is a fixed int array.
            Layers(layers.ToArray());

            // The per-layer model is chosen only when the service reports support for per-layer
            // sync; otherwise PerReplica is used.
            var syncModel = info.SyncCapabilities.SupportsPerLayerSync
                ? ResourceObjects.Replication.SyncModel.PerLayer
                : ResourceObjects.Replication.SyncModel.PerReplica;
            SyncModel(syncModel);
        }

        private static GeometryType DetectGeometryType(JObject geometry)
        {
            // Type is chosen from the first property other than "spatialReference", "hasZ" and
            // "hasM", so property order matters; an object holding only those makes First throw.
            var firstPropName = geometry.Properties()
                .First(p => p.Name != "spatialReference" && p.Name != "hasZ" && p.Name != "hasM").Name;
            switch (firstPropName)
            {
                // Example: {"spatialReference":{...},"x":1,"y":2} skips spatialReference, reaches
                // "x" and yields Point; an envelope is recognized by any of its four bound names.
                case "rings":
                    return ResourceObjects.GeometryType.Polygon;
                case "paths":
                case "curvePaths":
                    return ResourceObjects.GeometryType.Polyline;
                case "points":
                    return ResourceObjects.GeometryType.Multipoint;
                case "x":
                case "y":
                    return ResourceObjects.GeometryType.Point;
                case "xmin":
                case "xmax":
                case "ymin":
                case "ymax":
                    return ResourceObjects.GeometryType.Envelope;
                // Any other leading property, such as "z" placed before "x", ends here, and the
                // exception text carries the whole JSON object.
                default:
                    throw new NotImplementedException(
                        "Unsupported geometry type: " + geometry);
            }
        }

        private static SpatialReference DetectSpatialReference(JObject geometry)
        {
            // Returns null rather than throwing when the property is missing.
            SpatialReference sr = null;

            var sDescriptor = geometry["spatialReference"];
            if (sDescriptor != null)
            {
                sr = sDescriptor.ToObject<SpatialReference>();
            }

            return sr;
        }
    }
}
