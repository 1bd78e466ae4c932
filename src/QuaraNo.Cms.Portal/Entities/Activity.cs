/*
 * Maps activity kinds and the activity stream. Each stream row refers to an activity kind and an
 * account, and holds a progress number, a string payload and its creation and change times. The
 * Fields classes resolve table and field handles by property name for queries.
 * ActivityStreamFields.Relation joins stream rows to their account and their activity kind.
 */
using QuaraNo.Orm.Entities;

namespace QuaraNo.Cms.Entities
{
    /// <summary>A kind of activity, by label.</summary>
    [EntityTable("activity")]
    public class ActivityEntity : EntityBase
    {
        public string Label { get => Get<string>(); set => Set(value); }
        public DateTime? DateCreated { get => Get<DateTime?>(); set => Set(value); }
    }

    public static class ActivityFields
    {
        /// <summary>
        /// Table comes first because the field lookups below read it during static initialization,
        /// in textual order.
        /// </summary>
        public static readonly EntityTable Table = EntityTable.Get<ActivityEntity>();

        /// <summary>
        /// Id is the key inherited from the base class, not declared on ActivityEntity.
        /// </summary>
        public static readonly EntityField Id = Table[nameof(ActivityEntity.Id)];
        public static readonly EntityField Label = Table[nameof(ActivityEntity.Label)];
        public static readonly EntityField DateCreated = Table[nameof(ActivityEntity.DateCreated)];
    }

    /// <summary>One stored activity with its serialized data.</summary>
    [EntityTable("activity_stream")]
    public class ActivityStreamEntity : EntityBase
    {
        public uint? FkActivity { get => Get<uint?>(); set => Set(value); }
        public uint? FkAccount { get => Get<uint?>(); set => Set(value); }
        public uint? FkRefProp { get => Get<uint?>(); set => Set(value); }
        public int? Progress { get => Get<int?>(); set => Set(value); }
        /// <summary>
        /// ObjData is a plain string column; this class neither serializes nor parses it, so
        /// writers and readers must agree on its format.
        /// </summary>
        public string ObjData { get => Get<string>(); set => Set(value); }
        public DateTime? DateCreated { get => Get<DateTime?>(); set => Set(value); }
        public DateTime? DateModified { get => Get<DateTime?>(); set => Set(value); }
    }

    public static class ActivityStreamFields
    {
        /// <summary>
        /// Declared before the field lookups for the same initialization-order reason as
        /// ActivityFields.Table.
        /// </summary>
        public static readonly EntityTable Table = EntityTable.Get<ActivityStreamEntity>();

        public static readonly EntityField Id = Table[nameof(ActivityStreamEntity.Id)];
        public static readonly EntityField FkActivity = Table[nameof(ActivityStreamEntity.FkActivity)];
        public static readonly EntityField FkAccount = Table[nameof(ActivityStreamEntity.FkAccount)];
        public static readonly EntityField FkRefProp = Table[nameof(ActivityStreamEntity.FkRefProp)];
        public static readonly EntityField Progress = Table[nameof(ActivityStreamEntity.Progress)];
        public static readonly EntityField ObjData = Table[nameof(ActivityStreamEntity.ObjData)];
        public static readonly EntityField DateCreated = Table[nameof(ActivityStreamEntity.DateCreated)];
        public static readonly EntityField DateModified = Table[nameof(ActivityStreamEntity.DateModified)];

        public static class Relation
        {
            /// <summary>
            /// Both relations start at the stream's foreign keys and end at the referenced Id, so
            /// joins begin at the stream row.
            /// </summary>
            public static readonly EntityRelation Account = new(FkAccount, AccountFields.Id);
            public static readonly EntityRelation Activity = new(FkActivity, ActivityFields.Id);
        }
    }
}
