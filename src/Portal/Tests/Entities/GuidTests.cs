/*
 * Saves a `NodeViewEntity` with a new `Guid` inside a transaction and reads it back by `Id` in two
 * ways: `FetchEntity` and a projector `Merge` into `Model`. Both reads must return the same `UID`
 * that was saved.
 */
using QuaraNo.Cms.Entities;
using QuaraNo.Cms.Testing.Host;
using QuaraNo.Orm;
using QuaraNo.Orm.Entities;
using Xunit;

namespace QuaraNo.Cms.Portal.Tests.Entities
{
    public class GuidTests : IClassFixture<PortalTestHostContext>
    {
        UnitTestWebHost<PortalTestStartup> _webhost;

        public GuidTests(PortalTestHostContext fixture)
        {
            _webhost = fixture;

            var host = _webhost.Host;
        }

        [Fact]
        public void StoreGuidAsStringTest()
        {
            using (var helper = EntityHelper.Create())
            {
                helper.Transaction();

                var guid = Guid.NewGuid();

                var view = new NodeViewEntity();
                view.UID = guid;
                // `Description` stores the guid's string form alongside the `UID` property.
                view.Description = guid.ToString();

                Assert.NotNull(view.UID);

                Assert.True(helper.Save(view).OK);

                var view2 = helper.FetchEntity<NodeViewEntity>(NodeViewFields.Id == view.Id);

                Assert.NotNull(view2?.Id);

                // The first read path: the entity fetched by `Id` must carry the same `UID`.
                Assert.Equal(view.UID, view2!.UID);

                var projector = EntityProjector<Model>.CreateFromModel();

                var query = new Query()
                    .SetTable(NodeViewFields.Table)
                    .AddCondition(NodeViewFields.Id == view.Id)
                    .AddGroupingAndFields(projector);

                // The second read path: the attribute-mapped `Model` must also get back the `UID`
                // through the projector.
                var results = projector.Merge(helper, query);

                var result = results.FirstOrDefault();

                Assert.NotNull(result?.UID);

                // The explicit `uint?` type argument makes both sides compare as `uint?`, the type
                // of `Model.Id`.
                Assert.Equal<uint?>(view.Id, result!.Id);

                Assert.Equal(view.UID, result.UID);
            }
        }

        public class Model
        {
            [NodesViewsField(NodesViewsFieldIndex.Id)]
            public uint? Id { get; set; }
            [NodesViewsField(NodesViewsFieldIndex.UID)]
            public Guid? UID { get; set; }
        }
    }
}
