/*
 * Records saved accounts as mutations of the "account" entity through the base class's
 * AddMutation. Both HandleMutation overloads for saved accounts do only that, while the overload
 * for tracked mutations and RecreateFull do nothing and report success. Query reads accounts from
 * the database directly instead of from an index.
 */
using Microsoft.Extensions.DependencyInjection;
using QuaraNo.Cms.Entities;
using QuaraNo.Cms.TrackMutations;
using QuaraNo.Orm.Entities;

namespace QuaraNo.Cms.Account
{
    /// <summary>
    /// Tracks every saved account as a mutation of the "account" source.
    /// </summary>
    public class AccountMutationHandler : DefaultMutationHandlerBase, IAccountMutationHandler
    {
        public AccountMutationHandler(MutationLoggerHelper loggerHelper, IServiceScopeFactory serviceScopeFactory) : base(loggerHelper, serviceScopeFactory)
        {
        }

        /// <summary>
        /// The entity name that account mutations are recorded under.
        /// </summary>
        public override string GetMutationEntity() => "account";

        /// <summary>
        /// Null, because this handler keeps no index of its own.
        /// </summary>
        public string IndexerHash => null;

        /// <summary>
        /// Accounts are read from the database directly: nothing to bring in step.
        /// </summary>
        public override bool HandleMutation(CmsRequestContext requestContext, TrackMutationModel mutation) => true;

        /// <summary>
        /// Nothing is rebuilt, so a full rebuild always reports success.
        /// </summary>
        public bool RecreateFull(CmsRequestContext requestContext) => true;

        public void HandleMutation(CmsRequestContext requestContext, EntityHelper entityHelper, uint fkMutation, TypeOfMutation typeOfMutation)
        {
            AddMutation(requestContext, entityHelper, fkMutation, typeOfMutation);
        }

        public void HandleMutation(CmsRequestContext requestContext, EntityHelper entityHelper, iAccountModel account, TypeOfMutation typeOfMutation)
        {
            // A null account or one without an Id (not yet stored) is skipped, because there is no
            // key to record.
            if (account?.Id != null)
                AddMutation(requestContext, entityHelper, account.Id.Value, typeOfMutation);
        }

        /// <summary>
        /// Accounts of these domains whose name or e-mail address holds the text.
        /// </summary>
        public List<SimpleAccountModel> Query(string query, List<uint> fkDomain)
        {
            using var entityHelper = EntityHelper.Create();
            // Gathers the ids of accounts linked to any of the given domains; the hash set folds
            // an account linked to several of them into one entry.
            var accountIds = entityHelper.FetchCollection<AccountDomainEntity>(AccountDomainFields.FkDomain.In(fkDomain))
                .Select(d => d.FkAccount).ToHashSet();
            // Loads every account and filters in memory. A match is a case-insensitive substring
            // of the name or e-mail, with null fields read as empty, so "ann" matches the name
            // "Joanna". Origin and Domains stay null in the results.
            return entityHelper.FetchCollection<AccountEntity>()
                .Where(a => accountIds.Contains(a.Id) && ((a.Name ?? "").Contains(query, StringComparison.OrdinalIgnoreCase) || (a.Email ?? "").Contains(query, StringComparison.OrdinalIgnoreCase)))
                .Select(a => new SimpleAccountModel { Id = a.Id, Name = a.Name, Email = a.Email, IsActive = a.IsActive })
                .ToList();
        }
    }
}
