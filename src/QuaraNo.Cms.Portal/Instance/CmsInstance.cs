using QuaraNo.Cms.Common;
using QuaraNo.Cms.Entities;
using QuaraNo.Cms.TrackMutations;
using QuaraNo.Orm.Entities;

namespace QuaraNo.Cms.Instance
{
    /// <summary>
    /// This running application as a row of the instance table; it remembers up to which
    /// mutation it has handled the tracked mutations.
    /// </summary>
    public interface ICmsInstance
    {
        uint? Id { get; }

        /// <summary>
        /// The last mutation this instance handled; null before the first.
        /// </summary>
        uint? FkMutationStartup { get; }

        void SetMutationStartup(uint? fkMutation);

        /// <summary>
        /// Reads the instance row again.
        /// </summary>
        void ResetInstance();
    }

    public class CmsInstance : ICmsInstance
    {
        private readonly MutationLoggerHelper _loggerHelper;
        private readonly string _identifier;
        private CmsInstanceEntity _entity;

        public CmsInstance(MutationLoggerHelper loggerHelper, CmsApplicationInfo applicationInfo)
        {
            _loggerHelper = loggerHelper;
            _identifier = $"{System.Environment.MachineName}-{applicationInfo.RuntimeHash}";
        }

        private CmsInstanceEntity Entity
        {
            get
            {
                if (_entity == null)
                    ResetInstance();
                return _entity;
            }
        }

        public uint? Id => Entity.Id;

        public uint? FkMutationStartup => Entity.FkMutationStartup;

        public void SetMutationStartup(uint? fkMutation)
        {
            using var helper = EntityHelper.Create();
            helper.UpdateDirect(new CmsInstanceEntity { FkMutationStartup = fkMutation, DateModified = DateTime.Now }, CmsInstanceFields.Id == Id);
            Entity.FkMutationStartup = fkMutation;
        }

        public void ResetInstance()
        {
            using var helper = EntityHelper.Create();
            _entity = _loggerHelper.GetOrCreateInstance(helper, _identifier, System.Environment.MachineName);
        }
    }
}
