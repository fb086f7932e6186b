/*
 * Exercises the ArcGisClient feature-service calls against the Redlines feature service on the
 * StubServer: service and layer metadata, applyEdits by global id with and without rollback,
 * adding and deleting features, coded-value extraction, and an error body turned into
 * ArcGisException. One client is shared by all tests of the class, and every write is checked by
 * reading rows back through QueryAsync. Where clauses filter on fresh GUIDs or on Comment text
 * used by no other test, so rows written elsewhere are not matched.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MELSALIO.ArcGIS.Driver;
using MELSALIO.ArcGIS.Driver.ResourceObjects;
using PelsaVik.Tests;
using Xunit;

namespace MELSALIO.ArcGIS.Tests
{
    public class FeatureServiceTests : StubServerTests
    {
        private readonly ArcGisClient _arcgis = new ArcGisClient();

        public FeatureServiceTests(StubServer stub) : base(stub)
        {
        }

        private Uri FeatureService => Stub.Url("arcgis/rest/services/Redlines/FeatureServer");

        /// <summary>
        /// Attribute names are matched case-insensitively, so "GlobalID" and "globalid" find the
        /// same value; passing the same name twice, in any casing, makes ToDictionary throw.
        /// </summary>
        private static Feature Feature(params (string Name, object Value)[] attributes) =>
            new Feature { Attributes = attributes.ToDictionary(a => a.Name, a => a.Value, StringComparer.OrdinalIgnoreCase) };

        /// <summary>
        /// Feature-service layers are read back through the map-service query at the same URL,
        /// asking for every field so the tests can assert on any attribute.
        /// </summary>
        private async Task<Feature[]> QueryAsync(int layer, string where) =>
            (await _arcgis.MapService.QueryLayerAsync(FeatureService, layer, req => { req.Where(where); req.AllOutFields(); })).Features;

        [Fact]
        public async Task Service_information_and_layers_are_read()
        {
            var info = await _arcgis.FeatureService.GetServiceInfoAsync(FeatureService);
            var layer = await _arcgis.FeatureService.GetLayerAsync(FeatureService, 0);

            // These values are the ones seeded for the Redlines service; 206 expects the first
            // coded value of the Status domain to be named "Open".
            Assert.True(info.SupportsApplyEditsWithGlobalIds);
            Assert.Equal(MapUnit.Meters, info.Units);
            Assert.Equal(new[] { "Redline Points", "Redline Lines" }, info.Layers.Select(l => l.Name));
            Assert.Equal("GlobalID", layer.GlobalIdField);
            Assert.Equal(FieldType.GUID, layer.Fields.Single(f => f.Name == "RedlineId").Type);
            Assert.Equal("Open", layer.Fields.Single(f => f.Name == "Status").Domain.CodedValues[0].Name);
        }

        [Fact]
        public async Task ApplyEdits_adds_updates_and_deletes_by_global_id_with_a_result_per_edit()
        {
            // Two fresh global ids for the features, plus one RedlineId shared by both, which the
            // later query filters on so only this test's rows come back.
            var (kept, dropped, redline) = (Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid());
            // The adds carry GlobalIDs chosen by the caller, and UseGlobalIds(true) asks the
            // service to use them; 221 expects them echoed in the order the adds were sent.
            var added = await _arcgis.FeatureService.ApplyEdits(FeatureService, req =>
            {
                req.Edits(new[]
                {
                    new LayerEditSet { LayerId = 0, Adds = new[] { Feature(("GlobalID", kept), ("RedlineId", redline), ("Comment", "Added"), ("Status", 1)), Feature(("GlobalID", dropped), ("RedlineId", redline)) } }
                });
                req.UseGlobalIds(true);
            });
            Assert.Equal(new Guid?[] { kept, dropped }, added.Single().AddResults.Select(r => r.GlobalId));
            Assert.All(added.Single().AddResults, r => Assert.True(r.Success));

            var edited = await _arcgis.FeatureService.ApplyEdits(FeatureService, req =>
            {
                // The update and the delete go in one edit set, both addressed by global id: kept
                // is changed and dropped is removed (FeatureId.Create wraps the GUID).
                req.Edits(new[]
                {
                    new LayerEditSet { LayerId = 0, Updates = new[] { Feature(("GlobalID", kept), ("Comment", "Updated"), ("Status", 2)) }, Deletes = new[] { FeatureId.Create(dropped) } }
                });
                req.RollbackOnFailure(true);
                req.UseGlobalIds(true);
            });

            Assert.True(edited.Single().UpdateResults.Single().Success);
            Assert.Equal(dropped, edited.Single().DeleteResults.Single().GlobalId);
            // Formatting the GUID with "B" gives the braced form, e.g. {xxxxxxxx-xxxx-...}; after
            // the delete only kept should match.
            var feature = Assert.Single(await QueryAsync(0, $"RedlineId='{redline:B}'"));
            Assert.Equal("Updated", feature.Attributes["Comment"]);
            // Status is sent as int 2 but read back as a long, so the expected value must be 2L
            // for Assert.Equal to pass.
            Assert.Equal(2L, feature.Attributes["Status"]);
        }

        [Fact]
        public async Task ApplyEdits_with_rollbackOnFailure_keeps_nothing_when_one_edit_fails()
        {
            // Layer 1 gets two adds; the second sets "Nope", which the layer is not expected to
            // have, so that add fails. The Comment is tagged with the flag so the rows of the two
            // runs can be queried apart.
            Task<LayerEditResultSet[]> ApplyAsync(bool rollback) => _arcgis.FeatureService.ApplyEdits(FeatureService, req =>
            {
                req.Edits(new[] { new LayerEditSet { LayerId = 1, Adds = new[] { Feature(("Comment", $"rollback-{rollback}")), Feature(("Nope", 1)) } } });
                req.RollbackOnFailure(rollback);
            });

            var rolledBack = (await ApplyAsync(true)).Single().AddResults;
            var applied = (await ApplyAsync(false)).Single().AddResults;

            // With rollback, both adds report errors: the valid first add gets a different code
            // from the failing second, and 254 expects neither row stored. Without rollback, the
            // first add succeeds and only it is kept.
            Assert.Equal(new[] { 1003, 1000 }, rolledBack.Select(r => r.Error.Code));
            Assert.Empty(await QueryAsync(1, "Comment='rollback-True'"));
            Assert.Equal(new[] { true, false }, applied.Select(r => r.Success));
            Assert.Single(await QueryAsync(1, "Comment='rollback-False'"));
        }

        [Fact]
        public async Task AddFeatures_gives_each_new_feature_an_object_id()
        {
            // AddFeaturesAsync posts straight to layer 1 rather than through an edit set; 266
            // reads the row back by the object id returned for it.
            var added = await _arcgis.FeatureService.AddFeaturesAsync(FeatureService, 1, req => req.AddFeatures(new[] { Feature(("Comment", "add-features"), ("Length", 3.5)) }));

            var result = Assert.Single(added.AddResults);
            Assert.True(result.Success);
            Assert.Equal(3.5, Assert.Single(await QueryAsync(1, $"OBJECTID={result.ObjectId}")).Attributes["Length"]);
        }

        [Fact]
        public async Task DeleteFeatures_by_where_clause_by_object_ids_and_by_features_read_back()
        {
            // Four rows: the two "delete-me" rows are deleted by where clause, row 2 by object id,
            // and row 3 by passing the Feature objects read back from a query.
            var added = await _arcgis.FeatureService.AddFeaturesAsync(FeatureService, 1, req => req.AddFeatures(
                new[] { "delete-me", "delete-me", "delete-by-id", "delete-read-back" }.Select(c => Feature(("Comment", c)))));

            var byWhere = await _arcgis.FeatureService.DeleteFeaturesAsync(FeatureService, 1, req => req.Where("Comment='delete-me'"));
            var byIds = await _arcgis.FeatureService.DeleteFeaturesAsync(FeatureService, 1, req => req.DeleteObjectIds(new[] { added.AddResults[2].ObjectId }));
            var readBack = await QueryAsync(1, "Comment='delete-read-back'");
            var byFeatures = await _arcgis.FeatureService.DeleteFeaturesAsync(FeatureService, 1, req => req.DeleteFeatures(readBack));

            // The where-clause delete must report both matching object ids in the order they were
            // added.
            Assert.Equal(added.AddResults.Take(2).Select(r => r.ObjectId), byWhere.DeleteResults.Select(r => r.ObjectId));
            Assert.Equal(added.AddResults[2].ObjectId, Assert.Single(byIds.DeleteResults).ObjectId);
            Assert.Equal(added.AddResults[3].ObjectId, Assert.Single(byFeatures.DeleteResults).ObjectId);
            Assert.Empty(await QueryAsync(1, "Comment='delete-me'"));
        }

        [Fact]
        public async Task FeatureAttributeExtractor_shows_coded_values_under_field_aliases()
        {
            var layer = await _arcgis.FeatureService.GetLayerAsync(FeatureService, 0);
            // ObjectIds(1) picks a seeded feature instead of one added by a test, so the values
            // checked below are fixed.
            var feature = (await _arcgis.MapService.QueryLayerAsync(FeatureService, 0, req => { req.ObjectIds(1); req.AllOutFields(); })).Features.Single();

            var extractor = new FeatureAttributeExtractor(layer);
            // Extract returns values keyed by field alias, with the coded Status value given as
            // its name and the GUID given in upper-case braced form.
            var attributes = extractor.Extract(feature.Attributes).ToDictionary(a => a.Alias, a => a.Value);

            Assert.Equal("Open", attributes["Status"]);
            Assert.Equal("{A1B2C3D4-0000-4000-8000-000000000001}", attributes["Redline"]);
            Assert.Equal("Move pole", extractor.GetDisplayName(feature.Attributes));
        }

        [Fact]
        public async Task An_ArcGIS_error_body_raises_ArcGisException_with_code_and_details()
        {
            // The where clause names RedlineId, which is not a field of layer 1, so the service
            // answers with an error body; the exception is expected to carry its code, its details
            // and the URI of the deleteFeatures request.
            var error = await Assert.ThrowsAsync<ArcGisException>(() =>
                _arcgis.FeatureService.DeleteFeaturesAsync(FeatureService, 1, req => req.Where($"RedlineId='{Guid.NewGuid():B}'")));

            Assert.Equal(400, error.Code);
            Assert.Contains("'RedlineId' is not a field of layer 1", error.Details);
            Assert.EndsWith("/FeatureServer/1/deleteFeatures", error.Uri.AbsolutePath);
        }
    }
}
