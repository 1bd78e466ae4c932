using QuaraNo.Cms.TrackMutations;
using QuaraNo.Orm.Entities;

namespace QuaraNo.Cms.Account
{
    /// <summary>
    /// Where an account comes from.
    /// </summary>
    public enum eAccountOrigin
    {
        cms = 0,
        Admin = 1,
        Import = 2
    }

    /// <summary>
    /// An account as the CMS passes it around.
    /// </summary>
    public interface iAccountModel
    {
        uint? Id { get; set; }
        string Name { get; set; }
        string Email { get; set; }
        bool? IsActive { get; set; }
        eAccountOrigin? Origin { get; set; }
        List<CmsAccountDomain> Domains { get; set; }
    }

    /// <summary>
    /// A domain an account may sign in to.
    /// </summary>
    public class CmsAccountDomain
    {
        public uint? FkDomain { get; set; }
    }

    public class SimpleAccountModel : iAccountModel
    {
        public uint? Id { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public bool? IsActive { get; set; }
        public eAccountOrigin? Origin { get; set; }

        /// <summary>
        /// The linked domains; null when there are none.
        /// </summary>
        public List<CmsAccountDomain> Domains { get; set; }
    }

    public class CmsAccountModel : SimpleAccountModel
    {
        public DateTime? DateCreated { get; set; }
        public DateTime? DateModified { get; set; }
        public bool? LockedOut { get; set; }
    }

    /// <summary>
    /// Hears of every saved account, e.g. to keep an index in step.
    /// </summary>
    public interface IAccountMutationHandler
    {
        bool HandleMutation(CmsRequestContext requestContext, TrackMutationModel mutation);
        bool RecreateFull(CmsRequestContext requestContext);
        string IndexerHash { get; }
        void HandleMutation(CmsRequestContext requestContext, EntityHelper entityHelper, uint fkMutation, TypeOfMutation typeOfMutation);
        void AddMutation(CmsRequestContext requestContext, EntityHelper entityHelper, uint fkMutation, TypeOfMutation typeOfMutation);
        void AddMutation(CmsRequestContext requestContext, EntityHelper entityHelper, HashSet<uint> fkMutations, TypeOfMutation typeOfMutation);
        List<SimpleAccountModel> Query(string query, List<uint> fkDomain);
        void HandleMutation(CmsRequestContext requestContext, EntityHelper entityHelper, iAccountModel account, TypeOfMutation typeOfMutation);
    }
}
