using QuaraNo.Cms.Entities;
using QuaraNo.Cms.Instance;
using QuaraNo.Orm.Entities;

namespace QuaraNo.Cms.TrackMutations
{
    /// <summary>
    /// Writes tracked mutations and keeps the rows of the application instances that handle them.
    /// </summary>
    public class MutationLoggerHelper
    {
        private readonly Lazy<ICmsInstance> _instance;

        public MutationLoggerHelper(Lazy<ICmsInstance> instance)
        {
            _instance = instance;
        }

        /// <summary>
        /// The instance row with this identifier, created when it does not exist; a given host name
        /// is stored with it.
        /// </summary>
        public CmsInstanceEntity GetOrCreateInstance(EntityHelper entityHelper, string identifier, string hostname = null)
        {
            if (string.IsNullOrEmpty(identifier))
            {
                throw new NullReferenceException("An instance needs an identifier");
            }
            var instance = entityHelper.FetchEntity<CmsInstanceEntity>(CmsInstanceFields.Instance == identifier);
            if (instance == null || (hostname != null && instance.Hostname != hostname))
            {
                instance ??= new CmsInstanceEntity { Instance = identifier, DateCreated = DateTime.Now };
                instance.Hostname = hostname;
                instance.DateModified = DateTime.Now;
                entityHelper.Save(instance);
            }
            return instance;
        }

        /// <summary>
        /// The source row of this label, created when it does not exist.
        /// </summary>
        public TrackMutationSourceEntity GetOrCreateSource(EntityHelper entityHelper, string source)
            => entityHelper.FetchOrCreate(TrackMutationSourceFields.Label == source, () => new TrackMutationSourceEntity { Label = source });

        /// <summary>
        /// Tracks that row <paramref name="fkMutation"/> of the source changed.
        /// </summary>
        public TrackMutationsEntity Log(CmsRequestContext requestContext, EntityHelper entityHelper, string source, uint fkMutation, TypeOfMutation typeOfMutation)
        {
            var mutation = new TrackMutationsEntity
            {
                FkSource = GetOrCreateSource(entityHelper, source).Id,
                FkMutation = fkMutation,
                TypeOfMutation = (int)typeOfMutation,
                FkInstance = _instance.Value.Id,
                DateCreated = DateTime.Now
            };
            entityHelper.Save(mutation);
            return mutation;
        }
    }
}
