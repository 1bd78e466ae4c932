/*
 * Maps the session table to an entity whose properties read and write their values through the
 * base class's Get and Set. It pairs the entity with a static class of field handles that other
 * code compares with == to build conditions on that table.
 */
using QuaraNo.Orm.Entities;

namespace QuaraNo.Cms.Entities
{
    /// <summary>A visitor's session, found by its key.</summary>
    [EntityTable("session")]
    public class SessionEntity : EntityBase
    {
        public string SessionKey { get => Get<string>(); set => Set(value); }
        public uint? FkAccount { get => Get<uint?>(); set => Set(value); }
        public uint? FkDomain { get => Get<uint?>(); set => Set(value); }
        public int? Status { get => Get<int?>(); set => Set(value); }
        public string Data { get => Get<string>(); set => Set(value); }
        public DateTime? DateCreated { get => Get<DateTime?>(); set => Set(value); }
        public DateTime? DateModified { get => Get<DateTime?>(); set => Set(value); }
    }

    public static class SessionFields
    {
        /// <summary>
        /// Static readonly fields initialise in textual order, so Table must stay above the lookups
        /// below that index it; moved lower, they would read it while it is still null.
        /// </summary>
        public static readonly EntityTable Table = EntityTable.Get<SessionEntity>();

        /// <summary>
        /// Id is not declared on SessionEntity, so nameof finds it through EntityBase; each handle
        /// is looked up by the property's own name, so renaming a property keeps its handle in
        /// step.
        /// </summary>
        public static readonly EntityField Id = Table[nameof(SessionEntity.Id)];
        public static readonly EntityField SessionKey = Table[nameof(SessionEntity.SessionKey)];
        public static readonly EntityField FkAccount = Table[nameof(SessionEntity.FkAccount)];
        public static readonly EntityField FkDomain = Table[nameof(SessionEntity.FkDomain)];
        public static readonly EntityField Status = Table[nameof(SessionEntity.Status)];
        public static readonly EntityField Data = Table[nameof(SessionEntity.Data)];
        public static readonly EntityField DateCreated = Table[nameof(SessionEntity.DateCreated)];
        public static readonly EntityField DateModified = Table[nameof(SessionEntity.DateModified)];
    }
}
