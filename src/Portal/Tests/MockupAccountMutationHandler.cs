using System.Linq;
using System.Collections.Generic;
using Microsoft.Extensions.DependencyInjection;
using QuaraNo.Cms.Entities;
using QuaraNo.Cms.Common;
using QuaraNo.Cms.TrackMutations;
using QuaraNo.Cms.Account;
using QuaraNo.Orm.Entities;
using QuaraNo.Orm.Sqlite;
using QuaraNo.Cms.Validation;
using QuaraNo.Cms.Testing.Host;

namespace QuaraNo.Cms.Portal.Tests
{
    /// <summary>
    /// Every method is a no-op or returns success, so account mutations in tests never index or
    /// sync anything.
    /// </summary>
    public class MockupAccountMutationHandler : IAccountMutationHandler
    {
	    /// <summary>
	    /// Sync simple account
	    /// </summary>
	    public virtual bool HandleMutation(CmsRequestContext requestContext, TrackMutationModel mutation)
	    {
		    return true;
	    }

	    /// <summary>
	    /// Create full index
	    /// </summary>
	    public virtual bool RecreateFull(CmsRequestContext requestContext)
	    {
		    return true;
	    }

	    /// <summary>
	    /// Getter-only with no initializer, so this is always null.
	    /// </summary>
	    public virtual string IndexerHash { get; }

        /// <summary>
        /// Will handle the a single mutation (this should be move to indexer)
        /// </summary>
        public virtual void HandleMutation(CmsRequestContext requestContext, EntityHelper entityHelper, uint fkMutation, TypeOfMutation typeOfMutation)
        {

        }

        /// <summary>
        /// Will add a single mutation, or request to handle, this mutation.
        /// It will initialize a job, timer, or parallel thread and if that hapens
        /// </summary>
        public void AddMutation(CmsRequestContext requestContext, EntityHelper entityHelper, uint fkMutation, TypeOfMutation typeOfMutation)
        {

        }

        /// <summary>
        /// Will add all the mutation, or request to handle all the mutations.
        /// It will initialize a job, timer, or parallel thread and if that hapens
        /// </summary>
        public virtual void AddMutation(CmsRequestContext requestContext, EntityHelper entityHelper, HashSet<uint> fkMutations, TypeOfMutation typeOfMutation)
        {

        }

        /// <summary>
        /// Search a key into index
        /// - Only results from the current language and domain will be returned
        ///
        /// Recommend to ouput renderer with the SummaryModel
        ///
        /// This can be used for alias generation
        /// </summary>
        public virtual List<SimpleAccountModel> Query(string query, List<uint> fkDomain)
        {
            // Returns null, not an empty list, so callers must handle null.
            return default;
        }

        public void HandleMutation(CmsRequestContext requestContext, EntityHelper entityHelper, iAccountModel account, TypeOfMutation typeOfMutation)
        {

        }
    }

}
