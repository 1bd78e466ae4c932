/*
 * Maps node_view rows, each with a Guid UID beside its inherited Id, and a description.
 * NodesViewsFieldIndex in FieldAttributes must keep these property names, since its attribute
 * passes the enum name as the field name.
 */
using QuaraNo.Orm.Entities;

namespace QuaraNo.Cms.Entities
{
    /// <summary>A view of a node, by unique id.</summary>
    [EntityTable("node_view")]
    public class NodeViewEntity : EntityBase
    {
        public Guid? UID { get => Get<Guid?>(); set => Set(value); }
        public string Description { get => Get<string>(); set => Set(value); }
    }

    public static class NodeViewFields
    {
        public static readonly EntityTable Table = EntityTable.Get<NodeViewEntity>();

        public static readonly EntityField Id = Table[nameof(NodeViewEntity.Id)];
        public static readonly EntityField UID = Table[nameof(NodeViewEntity.UID)];
        public static readonly EntityField Description = Table[nameof(NodeViewEntity.Description)];
    }
}
