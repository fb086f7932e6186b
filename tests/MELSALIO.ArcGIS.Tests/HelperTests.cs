/*
 * Unit tests for the ArcGIS driver's helpers, each building its input in memory: attribute values
 * coerced to requested types, a replica request's geometry, JSON reading and writing of feature
 * ids and Unix-millisecond dates, and a check on edit results. The tests share no state.
 */
using System;
using System.Collections.Generic;
using MELSALIO.ArcGIS.Driver;
using MELSALIO.ArcGIS.Driver.Converters;
using MELSALIO.ArcGIS.Driver.Extensions;
using MELSALIO.ArcGIS.Driver.FeatureService;
using MELSALIO.ArcGIS.Driver.ResourceObjects;
using MELSALIO.ArcGIS.Driver.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MELSALIO.ArcGIS.Tests
{
    public class HelperTests
    {
        private class Stamps
        {
            [JsonConverter(typeof(UnixTimestampMillisConverter))]
            public DateTimeOffset At { get; set; }

            [JsonConverter(typeof(UnixTimestampMillisConverter))]
            public long Millis { get; set; }
        }

        [Fact]
        public void TypeCoercion_turns_ArcGIS_values_into_the_requested_types()
        {
            var attributes = new Dictionary<string, object> { ["When"] = 86400000L, ["Count"] = "5", ["Kind"] = "esriFieldTypeGUID", ["Empty"] = "" };

            // 86400000 ms is one day after the Unix epoch, so the expected date is 1970-01-02 UTC.
            Assert.Equal(new DateTime(1970, 1, 2, 0, 0, 0, DateTimeKind.Utc), attributes.Get<DateTime>("When"));
            var at = new DateTime(2024, 5, 6, 7, 8, 9, 123, DateTimeKind.Utc);
            Assert.Equal(at, TypeCoercion.CoerseTo<DateTime?>(at));
            Assert.Equal(5, attributes.Get<int?>("Count"));
            Assert.Equal(FieldType.GUID, TypeCoercion.CoerseTo<FieldType>(attributes["Kind"]));
            Assert.Equal(0, attributes.Get<int>("Empty"));
            // A key absent from the dictionary is expected to give the type's default, here null,
            // rather than throw.
            Assert.Null(attributes.Get<string>("Missing"));
        }

        [Fact]
        public void A_replica_geometry_whose_hasZ_flag_comes_first_is_taken_by_its_rings()
        {
            var polygon = JObject.Parse("{\"hasZ\":true,\"rings\":[[[0,0,1],[1,0,1],[1,1,1],[0,0,1]]]}");

            // The test passes as long as Geometry does not throw; it asserts nothing.
            new CreateReplicaRequest().Geometry(polygon);
        }

        [Fact]
        public void Feature_ids_and_Unix_dates_are_read_and_written()
        {
            var id = Guid.NewGuid();
            // Deletes mixes a number and a braced GUID string; both are expected to read as
            // FeatureId values.
            var edits = JsonConvert.DeserializeObject<LayerEditSet>($"{{\"id\":0,\"deletes\":[3,\"{id:B}\"]}}");
            var stamps = JsonConvert.DeserializeObject<Stamps>("{\"At\":1500,\"Millis\":1500}");

            Assert.Equal(new[] { FeatureId.Create(3), FeatureId.Create(id) }, edits.Deletes);
            // On writing, the GUID is expected back braced and in upper case.
            Assert.Contains($"\"deletes\":[3,\"{id.ToString("B").ToUpperInvariant()}\"]", JsonConvert.SerializeObject(edits));
            Assert.Equal(DateTimeOffset.FromUnixTimeMilliseconds(1500), stamps.At);
            Assert.Equal(1500L, stamps.Millis);
            // The same converter serves a DateTimeOffset and a long, and writes each back as 1500.
            Assert.Equal("{\"At\":1500,\"Millis\":1500}", JsonConvert.SerializeObject(stamps));
        }

        [Fact]
        public void A_failed_edit_result_without_an_error_object_raises_ArcGisException()
        {
            // Only the second result fails, and it sets no error; that one is enough for
            // EnsureSuccess to throw.
            var results = new[] { new EditResult { ObjectId = 7, Success = true }, new EditResult { ObjectId = 8, Success = false } };

            Assert.Throws<ArcGisException>(() => results.EnsureSuccess());
        }
    }
}
