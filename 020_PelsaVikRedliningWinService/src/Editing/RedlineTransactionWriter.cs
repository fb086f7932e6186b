/*
 * Gathers every transaction of a redline from the redlining service, merges their feature edits
 * per layer, and sends the result to the redline's ArcGIS feature service as one applyEdits
 * request. The public ApplyEditsAsync loads the redline. FlattenAsync then walks its transactions
 * in listed order. For each transaction it fetches metadata for layers not yet cached and routes
 * each insert, update or delete into that layer's LayerEditCollection. The two dictionaries are
 * instance state that the shown code only adds to.
 */
namespace PelsaVik.Redlining.WinService.Editing
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Immutable;
    using System.Linq;
    using System.Threading.Tasks;

    using MELSALIO.ArcGIS.Driver;
    using MELSALIO.ArcGIS.Driver.Extensions;
    using MELSALIO.ArcGIS.Driver.FeatureService;
    using MELSALIO.ArcGIS.Driver.ResourceObjects;

    using Common.Logging;

    using Newtonsoft.Json;

    using Contracts.Resources;
    using Extensions;
    using SDK;

    internal class RedlineTransactionWriter
    {
        private readonly ILog _log;

        private readonly ArcGisClient _arcgis;

        private readonly RedliningServiceClient _redlining;

        /// <summary>
        /// Edits grouped by layer id. Flatten fills it and ApplyEditsAsync reads it to build one
        /// LayerEditSet per layer.
        /// </summary>
        private readonly Dictionary<int, LayerEditCollection> _layerEdits = new Dictionary<int, LayerEditCollection>();

        /// <summary>
        /// Layer metadata keyed by layer id. RetrieveMissingLayerInfoAsync fetches only ids missing
        /// here, and GetLayerEdits expects an entry to exist.
        /// </summary>
        private readonly Dictionary<int, FeatureServiceLayer> _layerInfos = new Dictionary<int, FeatureServiceLayer>();

        public RedlineTransactionWriter(ILog log, ArcGisClient arcgis, RedliningServiceClient redlining)
        {
            this._log = log;
            // A default ArcGisClient is created when none is passed. The log and redlining client
            // are stored as given.
            this._arcgis = arcgis ?? new ArcGisClient();
            this._redlining = redlining;
        }

        public async Task<LayerEditResultSet[]> ApplyEditsAsync(Guid redlineId)
        {
            this._log.Debug($"Get redline {redlineId}");
            var redline = await this._redlining.Redlines.GetAsync(redlineId);
            return await this.ApplyEditsAsync(redline);
        }

        /// <summary>
        /// Returns an empty array without calling ArcGIS when the redline has no feature service
        /// URI.
        /// </summary>
        private async Task<LayerEditResultSet[]> ApplyEditsAsync(RedlineResource redline)
        {
            var featureServiceUri = redline.FeatureServiceUri;

            if (featureServiceUri != null)
            {
                // Must run before the loop, because it fills both dictionaries the loop reads.
                await this.FlattenAsync(redline);

                var featureServiceEdits = new List<LayerEditSet>();
                FeatureServiceLayer layerInfo;

                foreach (var layerEdit in this._layerEdits)
                {
                    var lel = new LayerEditSet { LayerId = layerEdit.Key };
                    // WriteTo copies the grouped adds, updates and deletes of this layer into the
                    // set.
                    layerEdit.Value.WriteTo(lel);
                    featureServiceEdits.Add(lel);

                    // Adds are stamped only when the cached layer schema has a RedlineId field.
                    // For example, every add on a layer with that field gets RedlineId =
                    // redline.Id, while a layer without it is sent unchanged. Updates and deletes
                    // are never stamped.
                    if (this._layerInfos.TryGetValue(layerEdit.Key, out layerInfo)
                        && layerInfo.ContainsField("RedlineId"))
                    {
                        foreach (var add in lel.Adds)
                        {
                            add.Attributes["RedlineId"] = redline.Id;
                        }
                    }
                }

                var bodyJson = JsonConvert.SerializeObject(featureServiceEdits, Formatting.Indented);
                this._log.Debug($"POST {featureServiceUri}/applyEdits payload = {bodyJson}");

                // A single request covers all layers. Rollback on failure makes the service
                // discard every edit if any one fails, and global IDs identify features instead of
                // object IDs.
                var featureServiceEditResponse = await this._arcgis.FeatureService.ApplyEdits(
                                              featureServiceUri,
                                              req =>
                                              {
                                                  req.Edits(featureServiceEdits);
                                                  req.RollbackOnFailure(true);
                                                  req.UseGlobalIds(true);
                                              }).ConfigureAwait(false);

                var responseJson = JsonConvert.SerializeObject(featureServiceEditResponse, Formatting.Indented);
                this._log.Debug($"applyEdits response = {responseJson}");

                // The response is returned only after the add, update and delete results of every
                // layer have been checked.
                this.EnsureSuccess(featureServiceEditResponse);

                return featureServiceEditResponse;
            }

            this._log.Warn($"Redline {redline.Id} has null featureServiceUri -- treating as empty!");
            return Enumerable.Empty<LayerEditResultSet>().ToArray();
        }

        private async Task FlattenAsync(RedlineResource redline)
        {
            if (redline == null)
            {
                throw new ArgumentNullException(nameof(redline));
            }

            var featureServiceUri = redline.FeatureServiceUri;

            var featureServiceInfo = await this._arcgis.FeatureService.GetServiceInfoAsync(featureServiceUri, null);
            // Only warns. The request in ApplyEditsAsync still asks for global IDs.
            if (!featureServiceInfo.SupportsApplyEditsWithGlobalIds)
            {
                this._log.Warn(
                    $"Feature service [{featureServiceUri}] does not support client-generated GlobalIDs");
            }

            var transactionsResource = await this._redlining.Redlines.GetTransactionsAsync(redline);

            // Transactions are fetched one at a time and flattened in listing order, so later
            // edits are applied after earlier ones for each layer.
            foreach (var txListing in transactionsResource.Values)
            {
                this._log.Debug($"Get redline {txListing.RedlineId} transaction {txListing.Id}");

                var txDetail = await this._redlining.Redlines.GetTransactionAsync(
                                   txListing.RedlineId,
                                   txListing.Id);

                await this.FlattenAsync(txDetail);
            }
        }

        private async Task FlattenAsync(RedlineTransactionResource transaction)
        {
            if (transaction == null)
            {
                throw new ArgumentNullException(nameof(transaction));
            }

            // Must come first, since GetLayerEdits indexes _layerInfos directly and throws for a
            // layer that was never loaded.
            await this.RetrieveMissingLayerInfoAsync(transaction);

            // Then stack the edits, in order, on a per-layer basis
            foreach (var edit in transaction.Edits)
            {
                this.Flatten(edit);
            }
        }

        private async Task RetrieveMissingLayerInfoAsync(RedlineTransactionResource transaction)
        {
            var featureServiceUri = transaction.FeatureServiceUri;

            var layerTasks1 =
                from edit in transaction.Edits
                select edit.LayerId;

            var layerTasks2 =
                layerTasks1.ToImmutableHashSet();

            // Distinct layer ids of this transaction minus those already cached. For example,
            // edits on layers 0, 2, 2 with layer 0 cached leave only 2 to fetch.
            var layerTasks3 =
                layerTasks2.Except(this._layerInfos.Keys);

            // PLINQ runs at most three of the async lambdas at once up to their first await.
            // WhenAll then waits for every returned task.
            var layerTasks =
                layerTasks3.AsParallel().WithDegreeOfParallelism(3).Select(
                    async layerId =>
                    {
                        var layer = await this._arcgis.FeatureService.GetLayerAsync(featureServiceUri, layerId, null).ConfigureAwait(false);
                        return Tuple.Create(layerId, layer);
                    });

            var wt = Task.WhenAll(layerTasks);

            var layerTaskResults = await wt.ConfigureAwait(false);

            // Ids are distinct after the set difference, so the dictionary build sees no duplicate
            // keys.
            foreach (var layer in layerTaskResults.ToImmutableDictionary(t => t.Item1, v => v.Item2))
            {
                this._layerInfos.Add(layer.Key, layer.Value);
            }
        }

        /// <summary>
        /// Result lists that are null are skipped by the null-conditional calls.
        /// </summary>
        private void EnsureSuccess(IEnumerable<LayerEditResultSet> resultSets)
        {
            foreach (var layerEditResultSet in resultSets)
            {
                layerEditResultSet.AddResults?.EnsureSuccess();
                layerEditResultSet.UpdateResults?.EnsureSuccess();
                layerEditResultSet.DeleteResults?.EnsureSuccess();
            }
        }

        private void Flatten(FeatureEditResource edit)
        {
            var layer = this.GetLayerEdits(edit.LayerId);

            // Each edit is routed to the matching Insert, Update or Delete method of its layer's
            // collection.
            edit.Match(
                insert => layer.Insert(insert),
                update => layer.Update(update),
                delete => layer.Delete(delete));
        }

        /// <summary>
        /// Creates the collection on first use for a layer, built from that layer's cached
        /// metadata.
        /// </summary>
        private LayerEditCollection GetLayerEdits(int layerId)
        {
            LayerEditCollection layerEdits;
            if (!this._layerEdits.TryGetValue(layerId, out layerEdits))
            {
                layerEdits = new LayerEditCollection(this._layerInfos[layerId]);
                this._layerEdits.Add(layerId, layerEdits);
            }

            return layerEdits;
        }
    }
}
