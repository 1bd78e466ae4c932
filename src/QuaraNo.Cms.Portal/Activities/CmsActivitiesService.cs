/*
 * Stores typed activities in two tables. Each activity type, keyed by its label, has one
 * ActivityEntity row, created the first time it is needed. Each instance is one
 * ActivityStreamEntity row: its JSON-serialized properties go in ObjData, and Id, FkRefProp,
 * FkAccount, Progress and DateCreated have their own columns. Every read and write first resolves
 * the type row through GetOrCreateActivity, so even a read can create that row. ToActivity
 * rebuilds an instance by deserializing ObjData and then setting those columns on it.
 */
using Newtonsoft.Json;
using QuaraNo.Cms.Entities;
using QuaraNo.Orm;
using QuaraNo.Orm.Entities;

namespace QuaraNo.Cms.Activities
{
    /// <summary>
    /// Stores and reads activities: one activity row per type, one stream row per activity.
    /// </summary>
    public interface ICmsActivitiesService
    {
        string GetActivityLabel<T>() where T : ActivityBase<T>;
        ActivityEntity GetOrCreateActivity<T>() where T : ActivityBase<T>;
        bool Save<T>(CmsRequestContext requestContext, T activity) where T : ActivityBase<T>;
        T Fetch<T>(AccountEntity account, uint? id) where T : ActivityBase<T>;
        T FetchById<T>(uint? id) where T : ActivityBase<T>;
        T FetchLatest<T>() where T : ActivityBase<T>;
    }

    public class CmsActivitiesService : ICmsActivitiesService
    {
        public string GetActivityLabel<T>() where T : ActivityBase<T> => ActivityLabels.GetLabel(typeof(T));

        public ActivityEntity GetOrCreateActivity<T>() where T : ActivityBase<T>
        {
            using var helper = EntityHelper.Create();
            var label = GetActivityLabel<T>();
            // The factory builds the row that is stored when no row has this label yet.
            return helper.FetchOrCreate(ActivityFields.Label == label, () => new ActivityEntity { Label = label, DateCreated = DateTime.Now });
        }

        public bool Save<T>(CmsRequestContext requestContext, T activity) where T : ActivityBase<T>
        {
            // The type row comes from its own helper, which is disposed before the helper for the
            // stream row is created.
            var type = GetOrCreateActivity<T>();
            using var helper = EntityHelper.Create();
            // Without an Id a new row is made, owned by the activity's account or else the
            // request's account. With an Id the row must also belong to this type, so an id from
            // another activity type gives null and the method returns false.
            var stream = activity.Id == null
                ? new ActivityStreamEntity { DateCreated = DateTime.Now, FkActivity = type.Id, FkAccount = activity.FkAccount ?? requestContext?.Account?.Id }
                : helper.FetchEntity<ActivityStreamEntity>(ActivityStreamFields.Id == activity.Id & ActivityStreamFields.FkActivity == type.Id);
            if (stream == null)
                return false;
            stream.FkRefProp = activity.FkRefProp;
            stream.Progress = activity.Progress;
            // Progress has no JsonIgnore, so it is stored both in the JSON and in its column; on
            // reading, ToActivity lets the column win.
            stream.ObjData = JsonConvert.SerializeObject(activity);
            stream.DateModified = DateTime.Now;
            if (!helper.Save(stream).OK)
                return false;
            // Copying the row's keys back means the next Save of the same object updates this row
            // instead of inserting a new one. FkAccount and DateCreated are taken from the row, so
            // an update keeps the original owner and creation date.
            activity.Id = stream.Id;
            activity.FkAccount = stream.FkAccount;
            activity.DateCreated = stream.DateCreated;
            return true;
        }

        /// <summary>
        /// The activity of type <typeparamref name="T"/> with this id (of this account, when one is
        /// given), or null.
        /// </summary>
        public T Fetch<T>(AccountEntity account, uint? id) where T : ActivityBase<T>
        {
            var type = GetOrCreateActivity<T>();
            var condition = ActivityStreamFields.Id == id & ActivityStreamFields.FkActivity == type.Id;
            // The account filter is added only for an account with an Id, so FetchById, which
            // passes null, finds the row whatever its owner.
            if (account?.Id != null)
                condition = condition & ActivityStreamFields.FkAccount == account.Id;
            using var helper = EntityHelper.Create();
            return ToActivity<T>(helper.FetchEntity<ActivityStreamEntity>(condition));
        }

        public T FetchById<T>(uint? id) where T : ActivityBase<T> => Fetch<T>(null, id);

        public T FetchLatest<T>() where T : ActivityBase<T>
        {
            var type = GetOrCreateActivity<T>();
            using var helper = EntityHelper.Create();
            // The query is sorted on Id and limited to one row, so at most one activity comes
            // back.
            var query = new Query()
                .SetTable(ActivityStreamFields.Table)
                .AddCondition(ActivityStreamFields.FkActivity == type.Id)
                .AddOrder(ActivityStreamFields.Id, true)
                .AddLimit(1);
            return ToActivity<T>(helper.FetchEntity<ActivityStreamEntity>(query));
        }

        private static T ToActivity<T>(ActivityStreamEntity stream) where T : ActivityBase<T>
        {
            if (stream == null)
                return null;
            // Null ObjData is read as "{}", which gives an instance with default values; the
            // column values are then set on top of it.
            var activity = JsonConvert.DeserializeObject<T>(stream.ObjData ?? "{}");
            activity.Id = stream.Id;
            activity.FkRefProp = stream.FkRefProp;
            activity.FkAccount = stream.FkAccount;
            activity.Progress = stream.Progress;
            activity.DateCreated = stream.DateCreated;
            return activity;
        }
    }
}
