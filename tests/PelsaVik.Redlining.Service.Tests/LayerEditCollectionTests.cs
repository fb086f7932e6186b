/*
 * Checks how a layer's edit collection folds the inserts, updates and deletes of each feature into
 * a single edit, and how writing it to an edit set turns attribute values into the types of the
 * layer's fields. Each test builds a collection on the same layer, feeds it edits by feature id,
 * and reads the adds, updates and deletes from the fresh set that Write fills.
 */
using System;
using System.Linq;
using MELSALIO.ArcGIS.Driver.ResourceObjects;
using PelsaVik.Redlining.Contracts.Resources;
using PelsaVik.Redlining.WinService.Editing;
using Xunit;

namespace PelsaVik.Redlining.Service.Tests
{
    public class LayerEditCollectionTests
    {
        /// <summary>
        /// GlobalID is both the layer's global-id field and a field of type GlobalId. The other
        /// fields give one of each type that the coercion test covers.
        /// </summary>
        private static readonly FeatureServiceLayer Layer = new FeatureServiceLayer
        {
            GlobalIdField = "GlobalID",
            Fields = new[]
            {
                new Field { Name = "GlobalID", Type = FieldType.GlobalId }, new Field { Name = "Status", Type = FieldType.Int16 },
                new Field { Name = "Count", Type = FieldType.Int32 }, new Field { Name = "Length", Type = FieldType.Float64 },
                new Field { Name = "Comment", Type = FieldType.String }, new Field { Name = "CreatedOn", Type = FieldType.Date },
                new Field { Name = "RedlineId", Type = FieldType.GUID }
            }
        };

        private static LayerEditSet Write(LayerEditCollection edits)
        {
            var set = new LayerEditSet();
            edits.WriteTo(set);
            return set;
        }

        [Fact]
        public void Edits_of_one_feature_fold_into_one()
        {
            var edits = new LayerEditCollection(Layer);
            Guid added = Guid.NewGuid(), updated = Guid.NewGuid(), dropped = Guid.NewGuid(), deleted = Guid.NewGuid(), twiceDeleted = Guid.NewGuid();
            edits.Insert(new FeatureEditResource.Insert { Id = added, Attributes = { ["Comment"] = "first" } });
            // A second insert of the same id replaces the first one's attributes, so "first" is
            // absent from the expected add. The later update's Status 2 is merged into that add
            // and written as a short.
            edits.Insert(new FeatureEditResource.Insert { Id = added, Attributes = { ["Comment"] = "pole", ["Status"] = 1 } });
            edits.Update(new FeatureEditResource.Update { Id = added, Attributes = { ["Status"] = 2 } });
            edits.Update(new FeatureEditResource.Update { Id = updated, Attributes = { ["Comment"] = "span" } });
            edits.Update(new FeatureEditResource.Update { Id = updated, Attributes = { ["Status"] = 3 } });
            edits.Insert(new FeatureEditResource.Insert { Id = dropped });
            // An insert followed by a delete of the same id leaves no edit at all, neither an add
            // nor a delete.
            edits.Delete(new FeatureEditResource.Delete { Id = dropped });
            edits.Update(new FeatureEditResource.Update { Id = deleted, Attributes = { ["Comment"] = "gone" } });
            edits.Delete(new FeatureEditResource.Delete { Id = deleted });
            edits.Delete(new FeatureEditResource.Delete { Id = twiceDeleted });
            // An update followed by a delete becomes a single delete, and a repeated delete is
            // kept once. The expected deletes are therefore exactly deleted and twiceDeleted,
            // compared without regard to order.
            edits.Delete(new FeatureEditResource.Delete { Id = twiceDeleted });

            var set = Write(edits);

            var add = Assert.Single(set.Adds).Attributes;
            // The add gains a GlobalID value, which is the feature id in braces and upper case,
            // although no attribute named it.
            Assert.Equal(("pole", (short)2, added.ToString("B").ToUpperInvariant()), (add["Comment"], add["Status"], add["GlobalID"]));
            var update = Assert.Single(set.Updates).Attributes;
            Assert.Equal(("span", (short)3), (update["Comment"], update["Status"]));
            Assert.Equal(new[] { FeatureId.Create(deleted), FeatureId.Create(twiceDeleted) }.OrderBy(d => d.ToString()), set.Deletes.OrderBy(d => d.ToString()));
        }

        [Fact]
        public void A_feature_cannot_be_inserted_after_an_update_or_a_delete_nor_updated_after_a_delete()
        {
            var edits = new LayerEditCollection(Layer);
            Guid updated = Guid.NewGuid(), deleted = Guid.NewGuid();
            edits.Update(new FeatureEditResource.Update { Id = updated });
            edits.Delete(new FeatureEditResource.Delete { Id = deleted });

            // Each of these edits meets an edit the collection already holds for that id. All
            // three are refused with InvalidOperationException rather than folded.
            Assert.Throws<InvalidOperationException>(() => edits.Insert(new FeatureEditResource.Insert { Id = updated }));
            Assert.Throws<InvalidOperationException>(() => edits.Insert(new FeatureEditResource.Insert { Id = deleted }));
            Assert.Throws<InvalidOperationException>(() => edits.Update(new FeatureEditResource.Update { Id = deleted }));
        }

        [Fact]
        public void Attributes_are_coerced_to_their_field_types()
        {
            var edits = new LayerEditCollection(Layer);
            var redline = Guid.NewGuid();
            edits.Insert(new FeatureEditResource.Insert
            {
                Id = Guid.NewGuid(),
                Attributes =
                {
                    ["status"] = "7", ["Count"] = 7L, ["Length"] = "2.5", ["Comment"] = 42, ["CreatedOn"] = "1970-01-01T00:00:01Z",
                    ["RedlineId"] = redline.ToString(), ["Other"] = "kept"
                }
            });

            var attributes = Assert.Single(Write(edits).Adds).Attributes;

            // The expected values, field by field: "status" matches Status despite its case, and
            // "7" becomes the short 7. The long 7 becomes an int, "2.5" becomes a double and 42
            // becomes "42". One second past the epoch becomes 1000, a count of milliseconds. The
            // GUID string is braced and upper-cased, and "Other", which matches no field, passes
            // through unchanged.
            Assert.Equal(((short)7, 7, 2.5, "42", 1000L, redline.ToString("B").ToUpperInvariant(), "kept"),
                (attributes["status"], attributes["Count"], attributes["Length"], attributes["Comment"], attributes["CreatedOn"], attributes["RedlineId"], attributes["Other"]));
        }
    }
}
