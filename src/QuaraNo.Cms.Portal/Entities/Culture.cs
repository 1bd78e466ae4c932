/*
 * Maps the culture table: a culture name, a language name and a numeric language code per row.
 * CultureFields resolves the table and field handles by property name.
 */
using QuaraNo.Orm.Entities;

namespace QuaraNo.Cms.Entities
{
    /// <summary>A culture that sites can use.</summary>
    [EntityTable("culture")]
    public class CultureEntity : EntityBase
    {
        public string Culture { get => Get<string>(); set => Set(value); }
        public string Language { get => Get<string>(); set => Set(value); }
        /// <summary>
        /// Same int? type as DomainEntity.LanguageCode, so the two columns compare directly.
        /// </summary>
        public int? LanguageCode { get => Get<int?>(); set => Set(value); }
    }

    public static class CultureFields
    {
        public static readonly EntityTable Table = EntityTable.Get<CultureEntity>();

        public static readonly EntityField Id = Table[nameof(CultureEntity.Id)];
        public static readonly EntityField Culture = Table[nameof(CultureEntity.Culture)];
        public static readonly EntityField Language = Table[nameof(CultureEntity.Language)];
        public static readonly EntityField LanguageCode = Table[nameof(CultureEntity.LanguageCode)];
    }
}
