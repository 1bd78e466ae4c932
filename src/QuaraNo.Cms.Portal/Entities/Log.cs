/*
 * Maps log lines and log categories. Each line refers to a category through FkCategory and holds a
 * message, a numeric level and a creation time. The Fields classes resolve table and field handles
 * by property name. LogFields has no Relation class, so a join to categories pairs FkCategory with
 * LogCategoryFields.Id directly.
 */
using QuaraNo.Orm.Entities;

namespace QuaraNo.Cms.Entities
{
    /// <summary>An application log line.</summary>
    [EntityTable("log")]
    public class LogEntity : EntityBase
    {
        public uint? FkCategory { get => Get<uint?>(); set => Set(value); }
        public string Message { get => Get<string>(); set => Set(value); }
        /// <summary>
        /// Level is a plain int column; no enum is applied here.
        /// </summary>
        public int? Level { get => Get<int?>(); set => Set(value); }
        public DateTime? DateCreated { get => Get<DateTime?>(); set => Set(value); }
    }

    public static class LogFields
    {
        /// <summary>
        /// Table comes first because the field lookups below read it during static initialization,
        /// which runs in textual order.
        /// </summary>
        public static readonly EntityTable Table = EntityTable.Get<LogEntity>();

        public static readonly EntityField Id = Table[nameof(LogEntity.Id)];
        public static readonly EntityField FkCategory = Table[nameof(LogEntity.FkCategory)];
        public static readonly EntityField Message = Table[nameof(LogEntity.Message)];
        public static readonly EntityField Level = Table[nameof(LogEntity.Level)];
        public static readonly EntityField DateCreated = Table[nameof(LogEntity.DateCreated)];
    }

    /// <summary>A category of log lines.</summary>
    [EntityTable("log_category")]
    public class LogCategoryEntity : EntityBase
    {
        public string Label { get => Get<string>(); set => Set(value); }
    }

    public static class LogCategoryFields
    {
        public static readonly EntityTable Table = EntityTable.Get<LogCategoryEntity>();

        public static readonly EntityField Id = Table[nameof(LogCategoryEntity.Id)];
        public static readonly EntityField Label = Table[nameof(LogCategoryEntity.Label)];
    }
}
