using QuaraNo.Orm.Entities;

namespace QuaraNo.Cms.Common
{
    /// <summary>
    /// Scoped: all rows of one entity type, read once per scope.
    /// </summary>
    public class EntityCollectionCache<T> where T : class, iEntity, new()
    {
        private readonly Lazy<List<T>> _collection = new Lazy<List<T>>(() =>
        {
            using var helper = EntityHelper.Create();
            return helper.FetchCollection<T>();
        });

        public List<T> Collection => _collection.Value;
    }
}
