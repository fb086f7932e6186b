/*
 * Moves the ArcMap focus map to the redline linked to an assignment. The redline is fetched from
 * the redlining client and its feature service URI is resolved from the redline itself or its
 * type's defaults. A layer for that service is added if the map has none, and then the map is
 * filtered to the redline, panned to it or zoomed to it. A layer counts as a redline layer when
 * its workspace path equals a service URI, compared case-insensitively, and it has a RedlineId
 * field. Each step writes a status-bar message and runs under a progress animation, and
 * ClearDefinitionQueryAsync removes only single-redline filters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using log4net;
using Nito.AsyncEx;
using PelsaVik.Redlining.ArcGisDesktop.Extensions;
using PelsaVik.Redlining.Contracts;
using PelsaVik.Redlining.Contracts.Resources;
using PelsaVik.Redlining.SDK;
using PelsaVik.Services.Common.ResourceObjects;

namespace PelsaVik.Redlining.ArcGisDesktop.ArcObjectsHelpers {
    public sealed class AssignmentNavigator {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly IApplication _app;
        private readonly RedlineManager _redlineManager;
        /// <summary>
        /// Union of the service URIs of every redline type, so SetDefinitionQueryAsync can filter
        /// redline layers from all services, not only the current redline's service.
        /// </summary>
        private readonly AsyncLazy<HashSet<Uri>> _redlineFeatureServiceUris;


        public AssignmentNavigator(IApplication app, RedlineManager redlineManager) {
            _app = app;
            _redlineManager = redlineManager;
            // The set of known feature service URIs is fetched on first await (again after a failed
            // fetch) and reused for the life of this navigator; redline types added later are not picked up.
            _redlineFeatureServiceUris = new AsyncLazy<HashSet<Uri>>(() => GetAllRedlineFeatureServicesAsync(), AsyncLazyFlags.RetryOnFailure);
        }

        /// <summary>
        /// Null when no manager was given, so the first client call made through it throws
        /// NullReferenceException.
        /// </summary>
        private RedliningServiceClient RedliningClient => _redlineManager?.RedliningClient;

        /// <summary>
        /// The redline's own FeatureServiceUri wins; only when it is null is the redline type
        /// looked up (cached) for its default RedlineServiceUri. The result can still be null, and
        /// every caller then does nothing.
        /// </summary>
        private async Task<Uri> GetFeatureServiceUriAsync(RedlineResource redline) {
            if (redline == null) {
                throw new ArgumentNullException(nameof(redline));
            }
            var uri = redline.FeatureServiceUri;
            if (uri == null) {
                var redlineType = await RedliningClient.RedlineTypes.GetCachedAsync(redline.RedlineTypeId);
                uri = redlineType.DefaultSettings.RedlineServiceUri;
            }
            return uri;
        }

        /// <summary>
        /// Collects each type's default URI plus the URI of every per-service setting and skips
        /// nulls. The HashSet collapses repeats, so two types with the same default URI yield one
        /// entry.
        /// </summary>
        private async Task<HashSet<Uri>> GetAllRedlineFeatureServicesAsync() {
            CollectionResponseResource<RedlineTypeResource> redlineTypes = await RedliningClient.RedlineTypes.GetAllAsync();
            var redlineUris = new HashSet<Uri>();
            foreach (var redlineType in redlineTypes.Values) {
                if (redlineType.DefaultSettings.RedlineServiceUri != null) {
                    redlineUris.Add(redlineType.DefaultSettings.RedlineServiceUri);
                }
                foreach (var serviceSettingsKvp in redlineType.ServiceSettings) {
                    if (serviceSettingsKvp.Value.RedlineServiceUri != null) {
                        redlineUris.Add(serviceSettingsKvp.Value.RedlineServiceUri);
                    }
                }
            }
            return redlineUris;
        }


        /// <summary>
        /// Contains no await, so it runs to completion synchronously and returns an already
        /// finished task.
        /// </summary>
        public async Task ClearDefinitionQueryAsync() {
            var document = (IMxDocument)_app.Document;
            IMap map = document.ActiveView.FocusMap;
            // Anchored with \A and \z, so it clears only expressions that are exactly one
            // RedlineId equality with a braced GUID, such as "redlineid = '{...}'" in any case.
            // Layers whose queries combine that with other conditions keep their filters.
            var redlinesMatcher = new Regex(@"\ARedlineId\s*=\s*'\{[0-9A-F]{8}-[0-9A-F]{4}-[0-9A-F]{4}-[0-9A-F]{4}-[0-9A-F]{12}\}'\z", RegexOptions.ExplicitCapture | RegexOptions.IgnoreCase | RegexOptions.Singleline);

            SetStatusMessage("Show all redlines");

            using (ProgressAnimationScope.Start(_app)) {
                // enable all redline layers
                foreach (ILayer layer in map.Layers()) {
                    var fld = layer as IFeatureLayerDefinition;
                    string defExpr = fld?.DefinitionExpression;
                    if (!string.IsNullOrEmpty(defExpr)) {
                        // Trimming keeps leading or trailing spaces from defeating the anchored
                        // pattern.
                        string expr = defExpr.Trim();
                        if (redlinesMatcher.IsMatch(expr)) {
                            fld.DefinitionExpression = string.Empty;
                        }
                    }
                }

                document.ActiveView.Refresh();
            }
        }

        /// <summary>
        /// The presence check looks only at the workspace path, not the RedlineId field, so any
        /// layer on that service prevents a second one being added.
        /// </summary>
        private void EnsureMapContainsRedlineLayers(IMap map, Uri fs) {
            bool containsDesiredLayer = map.Layers().Any(layer => HasWorkspacePath(layer, fs));
            if (!containsDesiredLayer) {
                SetStatusMessage($"Adding redline feature service to map ({fs})");
                using (ProgressAnimationScope.Start(_app)) {
                    map.AddFeatureServiceLayer(fs);
                }
            }
        }


        /// <summary>
        /// An unknown redline gets a "not found" status; a redline with no resolvable URI returns
        /// silently with the map unchanged.
        /// </summary>
        public async Task SetDefinitionQueryAsync(AssignmentResource assignment) {
            if (assignment == null) {
                throw new ArgumentNullException(nameof(assignment));
            }
            var redlineId = assignment.AssociatedRedline;
            RedlineResource redline = await RedliningClient.Redlines.GetCachedAsync(redlineId);
            if (redline != null) {
                Uri uri = await GetFeatureServiceUriAsync(redline);
                if (uri != null) {
                    var mapDoc = (IMxDocument)_app.Document;
                    IMap map = mapDoc.ActiveView.FocusMap;
                    EnsureMapContainsRedlineLayers(map, uri);

                    SetStatusMessage($"Show only redline {redlineId}");

                    using (ProgressAnimationScope.Start(_app)) {
                        // The first await here fetches all redline types; later calls reuse the
                        // set.
                        HashSet<Uri> redlineFeatureServiceUris = await _redlineFeatureServiceUris;
                        // Every redline layer from any known service gets the filter, replacing
                        // whatever expression it had, so redlines from other services are hidden
                        // as well.
                        foreach (ILayer layer in GetRedlineLayers(map, redlineFeatureServiceUris)) {
                            var query = $"RedlineId='{redlineId.ToEsriString()}'";
                            var fld = (IFeatureLayerDefinition)layer;
                            fld.DefinitionExpression = query;
                        }
                        mapDoc.ActiveView.Refresh();
                    }
                }
            } else {
                SetStatusMessage($"Redline {redlineId} not found");
            }
        }

        /// <summary>
        /// Keeps the current scale and only recenters the view on the centroid of the redline's
        /// combined extent.
        /// </summary>
        public async Task PanToAsync(AssignmentResource assignment) {
            if (assignment == null) {
                throw new ArgumentNullException(nameof(assignment));
            }
            var redlineId = assignment.AssociatedRedline;
            RedlineResource redline = await RedliningClient.Redlines.GetCachedAsync(redlineId);
            if (redline != null) {
                Uri uri = await GetFeatureServiceUriAsync(redline);
                if (uri != null) {
                    var mapDoc = (IMxDocument)_app.Document;
                    IMap map = mapDoc.ActiveView.FocusMap;
                    EnsureMapContainsRedlineLayers(map, uri);

                    SetStatusMessage($"Panning to redline {redlineId}...");

                    using (ProgressAnimationScope.Start(_app)) {
                        IEnvelope env = GetRedlineEnvelope(map, uri, redlineId);
                        // Empty when none of the redline layers on this URI holds a feature with a
                        // non-empty extent for the redline.
                        if (!env.IsEmpty) {
                            IPoint center = ((IArea)env).Centroid;
                            Log.Debug($"Pan to ({center.Describe()})");
                            mapDoc.ActiveView.PanTo(center);
                            SetStatusMessage($"Panned to redline {redlineId}");
                        } else {
                            SetStatusMessage("Redline features not found in map");
                        }
                    }
                }
            } else {
                SetStatusMessage($"Redline {redlineId} not found");
            }
        }

        /// <summary>
        /// Same lookup path as PanToAsync, but it changes the scale so the whole redline is
        /// visible.
        /// </summary>
        public async Task ZoomToAsync(AssignmentResource assignment) {
            if (assignment == null) {
                throw new ArgumentNullException(nameof(assignment));
            }
            var redlineId = assignment.AssociatedRedline;
            RedlineResource redline = await RedliningClient.Redlines.GetCachedAsync(redlineId);
            if (redline != null) {
                Uri uri = await GetFeatureServiceUriAsync(redline);
                if (uri != null) {
                    var mapDoc = (IMxDocument)_app.Document;
                    IMap map = mapDoc.ActiveView.FocusMap;
                    EnsureMapContainsRedlineLayers(map, uri);

                    SetStatusMessage($"Zooming to redline {redlineId}...");

                    using (ProgressAnimationScope.Start(_app)) {
                        IEnvelope env = GetRedlineEnvelope(map, uri, redlineId);
                        if (!env.IsEmpty) {
                            // As a ratio, width and height grow 30% around the center; a 100 by 50
                            // envelope becomes 130 by 65, leaving a margin around the features.
                            env.Expand(1.3, 1.3, true);
                            Log.Debug($"Zoom to ({env.Describe()})");
                            mapDoc.ActiveView.ZoomTo(env);
                            SetStatusMessage($"Zoomed to redline {redlineId}");
                        } else {
                            SetStatusMessage("Redline features not found in map");
                        }
                    }
                }
            } else {
                SetStatusMessage($"Redline {redlineId} not found");
            }
        }


        /// <summary>
        /// Throws InvalidCastException if the object does not implement IClone.
        /// </summary>
        private static T EsriClone<T>(T obj) where T : class {
            return (T)((IClone)obj).Clone();
        }


        /// <summary>
        /// Starts from an empty envelope and unions in each matching feature's extent, projected
        /// into the map's spatial reference so extents from layers in other coordinate systems
        /// combine correctly. Only layers on the given URI that have a RedlineId field are
        /// searched.
        /// </summary>
        private static IEnvelope GetRedlineEnvelope(IMap map, Uri fs, Guid redlineId) {
            IEnvelope building = new EnvelopeClass();
            foreach (ILayer layer in GetRedlineLayers(map, fs)) {
                IQueryFilter queryFilter = new QueryFilterClass();
                queryFilter.WhereClause = $"RedlineId='{redlineId.ToEsriString()}'";
                // Search is called with recycling on, so the feature object is reused between
                // rows; the extent is cloned before projecting so the envelope being unioned is a
                // separate object.
                foreach (IFeature feature in ((IGeoFeatureLayer)layer).FeatureClass.Search(queryFilter, true).AsEnumerable(true).Where(FeatureHasNonEmptyExtent)) {
                    if (!feature.Extent.IsEmpty) {
                        IEnvelope projected = EsriClone(feature.Extent);
                        projected.Project(map.SpatialReference);
                        building.Union(projected);
                    }
                }
            }
            return building;
        }

        private static bool FeatureHasNonEmptyExtent(IFeature feature) {
            return feature?.Extent != null && !feature.Extent.IsEmpty;
        }


        [System.Diagnostics.Conditional("DEBUG")]
        private void EnsureRunningCorrectThread() {

        }


        /// <summary>
        /// Writes to status-bar pane 0 and logs the same text at Info level.
        /// </summary>
        public void SetStatusMessage(string message) {
            IStatusBar statusBar = _app.StatusBar;
            statusBar.Message[0] = message;
            Log.Info(message);
        }

        /// <summary>
        /// Produces "message -- detail", where detail comes from GetExceptionMessage and is empty
        /// for a null exception.
        /// </summary>
        public void SetErrorMessage(string message, Exception e) {
            var exceptionMessage = GetExceptionMessage(e);
            var errMessage = $"{message} -- {exceptionMessage}";
            SetStatusMessage(errMessage);
        }

        /// <summary>
        /// Unwraps to the most useful message. A COMException gets its HRESULT appended in decimal
        /// and hex, so ErrorCode 5 gives "[5 (0x5)]". An AggregateException recurses into its base
        /// exception, or into its first inner exception when GetBaseException returns the aggregate
        /// itself. A TargetInvocationException recurses into its inner exception, and a null
        /// exception yields null.
        /// </summary>
        private static string GetExceptionMessage(Exception e) {
            var errMessage = e?.Message;
            var comException = e as COMException;
            if (comException != null) {
                errMessage = $"{comException.Message} [{comException.ErrorCode} (0x{comException.ErrorCode:X})]";
            } else {
                var aggregateException = e as AggregateException;
                if (aggregateException != null) {
                    Exception baseException = aggregateException.GetBaseException();
                    if (ReferenceEquals(baseException, aggregateException)) {
                        baseException = aggregateException.InnerException;
                    }
                    if (baseException != null) {
                        errMessage = GetExceptionMessage(baseException);
                    }
                } else {
                    var targetInvocationException = e as System.Reflection.TargetInvocationException;
                    if (targetInvocationException?.InnerException != null) {
                        errMessage = GetExceptionMessage(targetInvocationException.InnerException);
                    }
                }
            }
            return errMessage;
        }

        private static IEnumerable<ILayer> GetRedlineLayers(IMap map, Uri uri) {
            // Lazy filter: layers are tested when enumerated, so results reflect the map at that
            // moment.
            return map.Layers().Where(layer => HasWorkspacePath(layer, uri) && HasRedlineIdField(layer));
        }

        private static bool HasRedlineIdField(ILayer layer) {
            var tableFields = layer as ITableFields;
            // Layers that do not expose ITableFields are never treated as redline layers.
            return tableFields != null && tableFields.ContainsField("RedlineId", StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Compares the workspace PathName with uri.ToString(), ignoring case, so a URI that
        /// differs only by a trailing slash does not match.
        /// </summary>
        private static bool HasWorkspacePath(ILayer layer, Uri uri) {
            var dataset = layer as IDataset;
            try {
                // A missing dataset or workspace, an empty path, or a COMException from an
                // unreachable database all count as no match.
                if (!string.IsNullOrEmpty(dataset?.Workspace?.PathName)) {
                    return string.Equals(dataset.Workspace.PathName, uri.ToString(), StringComparison.CurrentCultureIgnoreCase);
                }
            } catch (COMException) {
                //Esri throws a COM exception when attempting to get the path name on a database that is not available.
            }
            return false;
        }

        /// <summary>
        /// Same test as the single-URI overload, but a layer qualifies when its path matches any
        /// URI in the set.
        /// </summary>
        private static IEnumerable<ILayer> GetRedlineLayers(IMap map, IEnumerable<Uri> uris) {
            return map.Layers().Where(layer => HasWorkspacePath(layer, uris) && HasRedlineIdField(layer));
        }

        private static bool HasWorkspacePath(ILayer layer, IEnumerable<Uri> uris) {
            var dataset = layer as IDataset;
            try {
                if (!string.IsNullOrEmpty(dataset?.Workspace?.PathName)) {
                    return uris.Any(fs => string.Equals(dataset.Workspace.PathName, fs.ToString(), StringComparison.CurrentCultureIgnoreCase));
                }
            } catch (COMException) {
                //Esri throws a COM exception when attempting to get the path name on a database that is not available.
            }
            return false;
        }
    }
}
