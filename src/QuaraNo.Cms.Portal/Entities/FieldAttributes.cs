using QuaraNo.Orm.Entities;

namespace QuaraNo.Cms.Entities
{
    /// <summary>The columns of <see cref="AuthorizationEntity"/>.</summary>
    public enum AuthorizationFieldIndex
    {
        Id,
        Label,
        FkDomain,
        DateCreated
    }

    /// <summary>The columns of <see cref="AccountEntity"/>.</summary>
    public enum AccountFieldIndex
    {
        Id,
        Name,
        Email,
        IsActive,
        Origin,
        PasswordHash,
        PasswordSalt,
        LoginFailed,
        LockedOut,
        DateCreated,
        DateModified
    }

    /// <summary>The columns of <see cref="NodeViewEntity"/>.</summary>
    public enum NodesViewsFieldIndex
    {
        Id,
        UID,
        Description
    }

    /// <summary>Maps a model property to a column of the authorization table.</summary>
    public class AuthenticationFieldAttribute : EntityFieldAttribute
    {
        public AuthenticationFieldAttribute(AuthorizationFieldIndex field) : base(typeof(AuthorizationEntity), field.ToString())
        {
        }
    }

    /// <summary>Maps a model property to a column of the account table.</summary>
    public class AccountFieldAttribute : EntityFieldAttribute
    {
        public AccountFieldAttribute(AccountFieldIndex field) : base(typeof(AccountEntity), field.ToString())
        {
        }
    }

    /// <summary>Maps a model property to a column of the node view table.</summary>
    public class NodesViewsFieldAttribute : EntityFieldAttribute
    {
        public NodesViewsFieldAttribute(NodesViewsFieldIndex field) : base(typeof(NodeViewEntity), field.ToString())
        {
        }
    }
}
