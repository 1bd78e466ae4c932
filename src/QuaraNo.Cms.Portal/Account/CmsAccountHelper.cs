/*
 * Keeps accounts and their domain links in the database. SaveAccount writes the account row,
 * brings the links in line with the model, then reads the account back through GetDetails and
 * hands that to the mutation handler. SetPassword lets AccountPasswordHelper check the rules and
 * set a salt and hash before saving. The single-argument SaveAccount overload creates its own
 * EntityHelper and disposes it.
 */
using QuaraNo.Cms.Entities;
using QuaraNo.Cms.TrackMutations;
using QuaraNo.Orm.Entities;

namespace QuaraNo.Cms.Account
{
    /// <summary>
    /// Saves accounts with their domain links, sets passwords and reads account details.
    /// </summary>
    public class CmsAccountHelper
    {
        private readonly AccountPasswordHelper _passwordHelper;
        private readonly IAccountMutationHandler _mutationHandler;

        public CmsAccountHelper(AccountPasswordHelper passwordHelper, IAccountMutationHandler mutationHandler)
        {
            _passwordHelper = passwordHelper;
            _mutationHandler = mutationHandler;
        }

        public CmsAccountModel SaveAccount(CmsRequestContext requestContext, SimpleAccountModel account)
        {
            using var entityHelper = EntityHelper.Create();
            return SaveAccount(entityHelper, requestContext, account);
        }

        /// <summary>
        /// Inserts or updates the account and makes its domain links those of the model (when the
        /// model lists them); the mutation handler hears of it. Gives the saved details.
        /// </summary>
        public CmsAccountModel SaveAccount(EntityHelper entityHelper, CmsRequestContext requestContext, SimpleAccountModel account)
        {
            // A model without an Id makes a new entity stamped with its creation date. An Id that
            // matches no row gives null, and the method returns null.
            var entity = account.Id == null ? new AccountEntity { DateCreated = DateTime.Now } : entityHelper.FetchEntity<AccountEntity>(AccountFields.Id == account.Id);
            if (entity == null)
                return null;
            // The kind of mutation is decided before saving, because after Save the entity has an
            // Id (it is read below) and would always look updated.
            var typeOfMutation = entity.Id == null ? TypeOfMutation.Created : TypeOfMutation.Updated;
            // Every field is overwritten from the model, nulls included, so a null Name clears the
            // stored name.
            entity.Name = account.Name;
            entity.Email = account.Email;
            entity.IsActive = account.IsActive;
            entity.Origin = (int?)account.Origin;
            entity.DateModified = DateTime.Now;
            // On a failed save the method returns null before touching any domain links.
            if (!entityHelper.Save(entity).OK)
                return null;

            // Null Domains leaves the links as they are, while an empty list removes every link.
            if (account.Domains != null)
            {
                // Entries without a domain are dropped and duplicates folded: [3, null, 3, 5]
                // becomes [3, 5].
                var wanted = account.Domains.Where(d => d.FkDomain != null).Select(d => d.FkDomain.Value).Distinct().ToList();
                var links = entityHelper.FetchCollection<AccountDomainEntity>(AccountDomainFields.FkAccount == entity.Id);
                // Links to domains no longer wanted are deleted; a link whose FkDomain is null
                // counts as 0.
                foreach (var link in links.Where(l => !wanted.Contains(l.FkDomain ?? 0)))
                    entityHelper.Delete(link);
                // Only missing links are added. With existing links to [3, 7] and wanted [3, 5],
                // the link to 7 is deleted, the link to 5 is added and the link to 3 is kept.
                foreach (var fkDomain in wanted.Where(d => links.All(l => l.FkDomain != d)))
                    entityHelper.Save(new AccountDomainEntity { FkAccount = entity.Id, FkDomain = fkDomain, DateCreated = DateTime.Now });
            }

            // The account is read back so that the caller and the handler see the stored values
            // and the resulting links, not the model as it was passed in.
            var details = GetDetails(entityHelper, requestContext, entity.Id.Value);
            // The handler is optional, so a helper built without one still saves.
            _mutationHandler?.HandleMutation(requestContext, entityHelper, details, typeOfMutation);
            return details;
        }

        /// <summary>
        /// Sets a new salted password hash on the account.
        /// </summary>
        public bool SetPassword(EntityHelper entityHelper, iAccountModel account, string password)
        {
            // A null account or one without an Id gives no entity and so false.
            var entity = account?.Id == null ? null : entityHelper.FetchEntity<AccountEntity>(AccountFields.Id == account.Id);
            // The rules are checked before anything changes, so a rejected password leaves the
            // stored hash as it was.
            if (entity == null || _passwordHelper.ValidatePasswordRequirements(password) != PasswordValidation.Success)
                return false;
            _passwordHelper.SetPassword(entity, password);
            entity.DateModified = DateTime.Now;
            return entityHelper.Save(entity).OK;
        }

        /// <summary>
        /// The account with its domain links (null when it has none), or null.
        /// </summary>
        public CmsAccountModel GetDetails(EntityHelper entityHelper, CmsRequestContext requestContext, uint fkAccount)
        {
            var entity = entityHelper.FetchEntity<AccountEntity>(AccountFields.Id == fkAccount);
            if (entity == null)
                return null;
            // A link is carried over only by its domain key; link dates are not copied.
            var domains = entityHelper.FetchCollection<AccountDomainEntity>(AccountDomainFields.FkAccount == fkAccount)
                .Select(d => new CmsAccountDomain { FkDomain = d.FkDomain }).ToList();
            return new CmsAccountModel
            {
                Id = entity.Id,
                Name = entity.Name,
                Email = entity.Email,
                IsActive = entity.IsActive,
                Origin = (eAccountOrigin?)entity.Origin,
                Domains = domains.Count == 0 ? null : domains,
                DateCreated = entity.DateCreated,
                DateModified = entity.DateModified,
                LockedOut = entity.LockedOut
            };
        }
    }
}
