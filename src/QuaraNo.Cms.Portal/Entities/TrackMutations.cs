/*
 * Maps three tables behind mutation tracking: one row per mutation of a source's record, the
 * sources themselves, and the running instances with the mutation they started at. Each entity
 * keeps its values through the base class's Get and Set. Each entity also has a companion static
 * class of field handles, looked up by property name, which code such as CmsInstance compares with
 * == to build update and fetch conditions.
 */
using QuaraNo.Orm.Entities;

namespace QuaraNo.Cms.Entities
{
    /// <summary>A mutation of a source's record, waiting to be handled.</summary>
    [EntityTable("track_mutations")]
    public class TrackMutationsEntity : EntityBase
    {
        public uint? FkSource { get => Get<uint?>(); set => Set(value); }
        public uint? FkMutation { get => Get<uint?>(); set => Set(value); }
        public int? TypeOfMutation { get => Get<int?>(); set => Set(value); }
        public uint? FkInstance { get => Get<uint?>(); set => Set(value); }
        public DateTime? DateCreated { get => Get<DateTime?>(); set => Set(value); }
    }

    public static class TrackMutationsFields
    {
        /// <summary>
        /// Table has to come before the handles that index it, because static initialisers run top
        /// to bottom.
        /// </summary>
        public static readonly EntityTable Table = EntityTable.Get<TrackMutationsEntity>();

        /// <summary>
        /// Id comes from EntityBase, as in the other field classes here.
        /// </summary>
        public static readonly EntityField Id = Table[nameof(TrackMutationsEntity.Id)];
        public static readonly EntityField FkSource = Table[nameof(TrackMutationsEntity.FkSource)];
        public static readonly EntityField FkMutation = Table[nameof(TrackMutationsEntity.FkMutation)];
        public static readonly EntityField TypeOfMutation = Table[nameof(TrackMutationsEntity.TypeOfMutation)];
        public static readonly EntityField FkInstance = Table[nameof(TrackMutationsEntity.FkInstance)];
        public static readonly EntityField DateCreated = Table[nameof(TrackMutationsEntity.DateCreated)];
    }

    /// <summary>A kind of record whose mutations are tracked.</summary>
    [EntityTable("track_mutation_source")]
    public class TrackMutationSourceEntity : EntityBase
    {
        public string Label { get => Get<string>(); set => Set(value); }
    }

    public static class TrackMutationSourceFields
    {
        /// <summary>
        /// Same ordering rule: Table is initialised first so the Id and Label lookups have a table
        /// to index.
        /// </summary>
        public static readonly EntityTable Table = EntityTable.Get<TrackMutationSourceEntity>();

        public static readonly EntityField Id = Table[nameof(TrackMutationSourceEntity.Id)];
        public static readonly EntityField Label = Table[nameof(TrackMutationSourceEntity.Label)];
    }

    /// <summary>A running CMS instance and the mutation it started at.</summary>
    [EntityTable("cms_instance")]
    public class CmsInstanceEntity : EntityBase
    {
        public string Instance { get => Get<string>(); set => Set(value); }
        public string Hostname { get => Get<string>(); set => Set(value); }
        /// <summary>
        /// CmsInstance.SetMutationStartup writes this column by a direct update keyed on Id and
        /// then copies the value into its cached entity; ICmsInstance describes it as the last
        /// mutation handled, null before the first.
        /// </summary>
        public uint? FkMutationStartup { get => Get<uint?>(); set => Set(value); }
        public DateTime? DateCreated { get => Get<DateTime?>(); set => Set(value); }
        /// <summary>
        /// SetMutationStartup sets this to DateTime.Now in the same update as FkMutationStartup.
        /// </summary>
        public DateTime? DateModified { get => Get<DateTime?>(); set => Set(value); }
    }

    public static class CmsInstanceFields
    {
        /// <summary>
        /// Initialised before the handles below, which index it by property name.
        /// </summary>
        public static readonly EntityTable Table = EntityTable.Get<CmsInstanceEntity>();

        public static readonly EntityField Id = Table[nameof(CmsInstanceEntity.Id)];
        public static readonly EntityField Instance = Table[nameof(CmsInstanceEntity.Instance)];
        public static readonly EntityField Hostname = Table[nameof(CmsInstanceEntity.Hostname)];
        public static readonly EntityField FkMutationStartup = Table[nameof(CmsInstanceEntity.FkMutationStartup)];
        public static readonly EntityField DateCreated = Table[nameof(CmsInstanceEntity.DateCreated)];
        public static readonly EntityField DateModified = Table[nameof(CmsInstanceEntity.DateModified)];
    }
}
