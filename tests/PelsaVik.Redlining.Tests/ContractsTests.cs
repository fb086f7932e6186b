/*
 * Checks that assignment dates are written in UTC and survive a round trip under each date-parsing
 * mode. Also checks that a feature edit of an unknown type fails to deserialize.
 */
using System;
using Newtonsoft.Json;
using PelsaVik.Redlining.Contracts.Resources;
using Xunit;

namespace PelsaVik.Redlining.Tests
{
    public class ContractsTests
    {
        [Fact]
        public void Dates_are_written_in_utc_and_read_back_whichever_way_the_reader_parses_them()
        {
            var assignment = new AssignmentResource
            {
                CreatedOn = new DateTimeOffset(2026, 5, 1, 10, 0, 0, TimeSpan.FromHours(2)),
                DueOn = new DateTimeOffset(2026, 5, 2, 10, 0, 0, TimeSpan.FromHours(-5))
            };

            var json = JsonConvert.SerializeObject(assignment);
            // 10:00 at +02:00 is written as 08:00 at +00:00, and 10:00 at -05:00 as 15:00, each
            // with seven fraction digits.
            Assert.Contains("\"createdOn\":\"2026-05-01T08:00:00.0000000+00:00\"", json);
            Assert.Contains("\"dueOn\":\"2026-05-02T15:00:00.0000000+00:00\"", json);

            foreach (var parsing in new[] { DateParseHandling.DateTime, DateParseHandling.DateTimeOffset, DateParseHandling.None })
            {
                var read = JsonConvert.DeserializeObject<AssignmentResource>(json, new JsonSerializerSettings { DateParseHandling = parsing });
                // DateTimeOffset equality compares instants, so values read back with a zero
                // offset still equal the originals.
                Assert.Equal((assignment.CreatedOn, assignment.DueOn), (read.CreatedOn, read.DueOn));
            }
        }

        [Fact]
        public void A_feature_edit_of_unknown_type_is_refused_with_the_value()
        {
            // An unknown type value throws a JsonSerializationException whose message quotes that
            // value.
            var error = Assert.Throws<JsonSerializationException>(() => JsonConvert.DeserializeObject<FeatureEditResource>("{\"type\":\"move\",\"layerId\":1}"));
            Assert.Contains("'move'", error.Message);
        }
    }
}
