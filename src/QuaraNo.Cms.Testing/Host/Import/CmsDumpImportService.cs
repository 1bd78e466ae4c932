/*
 * Creates the database schema from entity types and fills an empty database from a CmsDump, all
 * through EntityHelper. Import works inside one transaction: first cultures, then for each domain
 * its row, its host names, its authorizations with their roles, and its accounts with their domain
 * link and authorizations. Save turns a failed save into an exception, and an exception means
 * Commit is never reached. The order within a domain matters because each child row stores the Id
 * that its parent received when it was saved.
 */
using Microsoft.Extensions.DependencyInjection;
using QuaraNo.Cms.Account;
using QuaraNo.Cms.Entities;
using QuaraNo.Orm.Entities;

namespace QuaraNo.Cms.Testing.Host.Import
{
    /// <summary>
    /// Creates the schema and imports a <see cref="CmsDump"/> into the global database.
    /// </summary>
    public class CmsDumpImportService
    {
        /// <summary>
        /// Creates or completes the table of each entity type.
        /// </summary>
        public void ValidateSchema(IEnumerable<Type> types)
        {
            using var helper = EntityHelper.Create();
            foreach (var type in types)
            {
                // Each type is created through its parameterless constructor and must implement
                // iEntity; the first type whose schema fails stops the loop with an exception.
                if (!helper.ValidateSchema((iEntity)Activator.CreateInstance(type)))
                    throw new InvalidOperationException($"Schema of {type.Name} not valid");
            }
        }

        public void Import(IServiceProvider serviceProvider, CmsDump dump)
        {
            var passwordHelper = serviceProvider.GetRequiredService<AccountPasswordHelper>();
            using var helper = EntityHelper.Create();
            helper.Transaction();
            // A missing list in the dump is treated as empty, here and for every list below.
            foreach (var culture in dump.Culture ?? new List<CmsDumpCulture>())
            {
                Save(helper, new CultureEntity { Culture = culture.Culture, Language = culture.Language, LanguageCode = (int)culture.LanguageCode });
            }

            foreach (var dumpDomain in dump.Domains ?? new List<CmsDumpDomain>())
            {
                var domain = new DomainEntity
                {
                    Label = dumpDomain.label,
                    Role = dumpDomain.Role,
                    ForcePrimaryDns = dumpDomain.ForcePrimaryDns,
                    SiteOwnerDescription = dumpDomain.SiteOwner?.Description,
                    LanguageCode = (int?)dumpDomain.LanguageCode,
                    DateCreated = DateTime.Now
                };
                // The domain is saved first so that it has an Id for its host names, then saved
                // again once FkDefaultDns is known. When several hosts are marked Default the last
                // one wins; when none is, FkDefaultDns stays unset.
                Save(helper, domain);
                foreach (var dumpDns in dumpDomain.Dns ?? new List<CmsDumpDomainDns>())
                {
                    var dns = Save(helper, new DomainDnsEntity { FkDomain = domain.Id, Dns = dumpDns.Dns });
                    if (dumpDns.Default)
                        domain.FkDefaultDns = dns.Id;
                }
                Save(helper, domain);

                // Labels are mapped per domain; a repeated label overwrites the earlier entry, so
                // accounts are linked to the last authorization saved under that label.
                var authorizations = new Dictionary<string, AuthorizationEntity>();
                foreach (var authorization in dumpDomain.Authorization ?? new List<CmsDumpDomainAuthorization>())
                {
                    var entity = Save(helper, new AuthorizationEntity { Label = authorization.Label, FkDomain = domain.Id, DateCreated = DateTime.Now });
                    authorizations[authorization.Label] = entity;
                    foreach (var role in authorization.Roles ?? new())
                        Save(helper, new DomainAuthorizationRolesEntity { FkAuthorization = entity.Id, Role = (int)role });
                }

                foreach (var dumpAccount in dumpDomain.Accounts ?? new List<CmsDumpAccount>())
                {
                    var account = new AccountEntity
                    {
                        Name = dumpAccount.Name,
                        Email = dumpAccount.Email,
                        IsActive = dumpAccount.Active,
                        Origin = (int)eAccountOrigin.Import,
                        DateCreated = DateTime.Now,
                        DateModified = DateTime.Now
                    };
                    // The password is set before the save so that the stored row contains it.
                    passwordHelper.SetPassword(account, dumpAccount.Password);
                    Save(helper, account);
                    Save(helper, new AccountDomainEntity { FkAccount = account.Id, FkDomain = domain.Id, DateCreated = DateTime.Now });
                    foreach (var label in dumpAccount.Authorizations ?? new List<string>())
                    {
                        // The map is complete before any account is handled, so an account can
                        // name any authorization of its own domain, but none of another domain.
                        if (!authorizations.TryGetValue(label, out var authorization))
                            throw new InvalidOperationException($"Authorization {label} is not in the dump");
                        Save(helper, new AccountAuthorizationEntity { FkAcccount = account.Id, FkAuthentication = authorization.Id, DateCreated = DateTime.Now, DateModified = DateTime.Now });
                    }
                }
            }
            helper.Commit();
        }

        /// <summary>
        /// Returns the same instance that was passed in, so callers can read fields the save filled
        /// in, such as Id.
        /// </summary>
        private static T Save<T>(EntityHelper helper, T entity) where T : iEntity
        {
            var result = helper.Save(entity);
            if (!result.OK)
                throw new InvalidOperationException($"Import of {typeof(T).Name} failed", result.Exception);
            return entity;
        }
    }
}
