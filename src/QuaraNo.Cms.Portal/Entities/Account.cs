/*
 * Maps accounts, authorizations, authorization roles and the two link tables that tie accounts to
 * domains and to authorizations onto ORM tables. Each entity class takes its table name from the
 * EntityTable attribute. Its properties are nullable typed columns stored through the base class's
 * Get and Set. Each Fields class resolves the entity's EntityTable and one EntityField per
 * property name, for use in queries. Relation classes pair a key field with the field it is joined
 * to. Accounts reach authorizations through AccountAuthorizationEntity rows.
 */
using QuaraNo.Orm.Entities;

namespace QuaraNo.Cms.Entities
{
    /// <summary>An account that signs in with e-mail and password.</summary>
    [EntityTable("account")]
    public class AccountEntity : EntityBase
    {
        public string Name { get => Get<string>(); set => Set(value); }
        public string Email { get => Get<string>(); set => Set(value); }
        public bool? IsActive { get => Get<bool?>(); set => Set(value); }
        public int? Origin { get => Get<int?>(); set => Set(value); }
        public string PasswordHash { get => Get<string>(); set => Set(value); }
        public string PasswordSalt { get => Get<string>(); set => Set(value); }
        public uint? LoginFailed { get => Get<uint?>(); set => Set(value); }
        public bool? LockedOut { get => Get<bool?>(); set => Set(value); }
        public DateTime? DateCreated { get => Get<DateTime?>(); set => Set(value); }
        public DateTime? DateModified { get => Get<DateTime?>(); set => Set(value); }
    }

    public static class AccountFields
    {
        /// <summary>
        /// Table must stay the first field: static initializers run in textual order, and the
        /// lookups below would read a null Table if placed above it.
        /// </summary>
        public static readonly EntityTable Table = EntityTable.Get<AccountEntity>();

        /// <summary>
        /// Id is not declared on AccountEntity. nameof resolves it to the key inherited from the
        /// base class.
        /// </summary>
        public static readonly EntityField Id = Table[nameof(AccountEntity.Id)];
        /// <summary>
        /// nameof ties each lookup key to the property name, so renaming a property renames its
        /// lookup too. The AccountFieldIndex names in FieldAttributes must stay equal to these
        /// property names, because that attribute passes the enum name as the field name.
        /// </summary>
        public static readonly EntityField Name = Table[nameof(AccountEntity.Name)];
        public static readonly EntityField Email = Table[nameof(AccountEntity.Email)];
        public static readonly EntityField IsActive = Table[nameof(AccountEntity.IsActive)];
        public static readonly EntityField Origin = Table[nameof(AccountEntity.Origin)];
        public static readonly EntityField PasswordHash = Table[nameof(AccountEntity.PasswordHash)];
        public static readonly EntityField PasswordSalt = Table[nameof(AccountEntity.PasswordSalt)];
        public static readonly EntityField LoginFailed = Table[nameof(AccountEntity.LoginFailed)];
        public static readonly EntityField LockedOut = Table[nameof(AccountEntity.LockedOut)];
        public static readonly EntityField DateCreated = Table[nameof(AccountEntity.DateCreated)];
        public static readonly EntityField DateModified = Table[nameof(AccountEntity.DateModified)];

        public static class Relation
        {
            /// <summary>
            /// The first argument is this table's key and the second is the column that refers to
            /// it. Here account.Id is joined to account_domain.FkAccount.
            /// </summary>
            public static readonly EntityRelation AccountDomain = new(Id, AccountDomainFields.FkAccount);
            /// <summary>
            /// FkAcccount is referenced with the spelling declared on AccountAuthorizationEntity.
            /// </summary>
            public static readonly EntityRelation AccountAuthorization = new(Id, AccountAuthorizationFields.FkAcccount);
        }
    }

    /// <summary>Links an account to a domain.</summary>
    [EntityTable("account_domain")]
    public class AccountDomainEntity : EntityBase
    {
        /// <summary>
        /// FkAccount and FkDomain hold the Ids of the linked account and domain rows.
        /// </summary>
        public uint? FkAccount { get => Get<uint?>(); set => Set(value); }
        public uint? FkDomain { get => Get<uint?>(); set => Set(value); }
        public DateTime? DateCreated { get => Get<DateTime?>(); set => Set(value); }
    }

    public static class AccountDomainFields
    {
        /// <summary>
        /// Declared before the field lookups for the same initialization-order reason as
        /// AccountFields.Table.
        /// </summary>
        public static readonly EntityTable Table = EntityTable.Get<AccountDomainEntity>();

        public static readonly EntityField Id = Table[nameof(AccountDomainEntity.Id)];
        public static readonly EntityField FkAccount = Table[nameof(AccountDomainEntity.FkAccount)];
        public static readonly EntityField FkDomain = Table[nameof(AccountDomainEntity.FkDomain)];
        public static readonly EntityField DateCreated = Table[nameof(AccountDomainEntity.DateCreated)];
    }

    /// <summary>A named authorization of a domain.</summary>
    [EntityTable("authorization")]
    public class AuthorizationEntity : EntityBase
    {
        public string Label { get => Get<string>(); set => Set(value); }
        public uint? FkDomain { get => Get<uint?>(); set => Set(value); }
        public DateTime? DateCreated { get => Get<DateTime?>(); set => Set(value); }
    }

    public static class AuthorizationFields
    {
        public static readonly EntityTable Table = EntityTable.Get<AuthorizationEntity>();

        public static readonly EntityField Id = Table[nameof(AuthorizationEntity.Id)];
        public static readonly EntityField Label = Table[nameof(AuthorizationEntity.Label)];
        public static readonly EntityField FkDomain = Table[nameof(AuthorizationEntity.FkDomain)];
        public static readonly EntityField DateCreated = Table[nameof(AuthorizationEntity.DateCreated)];

        public static class Relation
        {
            /// <summary>
            /// Joins authorization.Id to the FkAuthentication column of the account grants.
            /// </summary>
            public static readonly EntityRelation AccountAuthorization = new(Id, AccountAuthorizationFields.FkAuthentication);
            /// <summary>
            /// Joins an authorization to its rows in domain_authorization_roles, so one
            /// authorization can reach several role rows.
            /// </summary>
            public static readonly EntityRelation Roles = new(Id, DomainAuthorizationRolesFields.FkAuthorization);
        }
    }

    /// <summary>Grants an authorization to an account.</summary>
    [EntityTable("account_authorization")]
    public class AccountAuthorizationEntity : EntityBase
    {
        /// <summary>
        /// FkAcccount refers to an account Id and FkAuthentication to an authorization Id, as the
        /// relations below show.
        /// </summary>
        public uint? FkAcccount { get => Get<uint?>(); set => Set(value); }
        public uint? FkAuthentication { get => Get<uint?>(); set => Set(value); }
        public DateTime? DateCreated { get => Get<DateTime?>(); set => Set(value); }
        public DateTime? DateModified { get => Get<DateTime?>(); set => Set(value); }
    }

    public static class AccountAuthorizationFields
    {
        public static readonly EntityTable Table = EntityTable.Get<AccountAuthorizationEntity>();

        public static readonly EntityField Id = Table[nameof(AccountAuthorizationEntity.Id)];
        public static readonly EntityField FkAcccount = Table[nameof(AccountAuthorizationEntity.FkAcccount)];
        public static readonly EntityField FkAuthentication = Table[nameof(AccountAuthorizationEntity.FkAuthentication)];
        public static readonly EntityField DateCreated = Table[nameof(AccountAuthorizationEntity.DateCreated)];
        public static readonly EntityField DateModified = Table[nameof(AccountAuthorizationEntity.DateModified)];

        public static class Relation
        {
            /// <summary>
            /// These relations run from the link row's foreign keys to the referenced keys, the
            /// reverse direction of those in AccountFields and AuthorizationFields. They suit joins
            /// that start at a grant.
            /// </summary>
            public static readonly EntityRelation Accounts = new(FkAcccount, AccountFields.Id);
            public static readonly EntityRelation Authorization = new(FkAuthentication, AuthorizationFields.Id);
        }
    }

    /// <summary>A role that an authorization holds.</summary>
    [EntityTable("domain_authorization_roles")]
    public class DomainAuthorizationRolesEntity : EntityBase
    {
        public uint? FkAuthorization { get => Get<uint?>(); set => Set(value); }
        /// <summary>
        /// Role is a plain int column here, whereas DomainEntity types its Role column as the
        /// DomainRole enum.
        /// </summary>
        public int? Role { get => Get<int?>(); set => Set(value); }
    }

    public static class DomainAuthorizationRolesFields
    {
        public static readonly EntityTable Table = EntityTable.Get<DomainAuthorizationRolesEntity>();

        public static readonly EntityField Id = Table[nameof(DomainAuthorizationRolesEntity.Id)];
        public static readonly EntityField FkAuthorization = Table[nameof(DomainAuthorizationRolesEntity.FkAuthorization)];
        public static readonly EntityField Role = Table[nameof(DomainAuthorizationRolesEntity.Role)];
    }
}
