/*
 * Carries tracked mutations from the database to in-process handlers. A handler writes rows tagged
 * with its source label through MutationLoggerHelper. After each ten-second pause, the tracker
 * reads the rows whose id is above this instance's marker, whichever instance wrote them, and
 * gives each row to the registered handlers with the same label. The marker moves after every row,
 * failed ones included, so a row is handled again only if a run stops before its marker moves.
 */
using Microsoft.Extensions.DependencyInjection;
using QuaraNo.Cms.Activities;
using QuaraNo.Cms.Entities;
using QuaraNo.Cms.Instance;
using QuaraNo.Cms.Logging;
using QuaraNo.Cms.MonitorExecution;
using QuaraNo.Cms.Requests;
using QuaraNo.Cms.Threading;
using QuaraNo.Orm;
using QuaraNo.Orm.Entities;

namespace QuaraNo.Cms.TrackMutations
{
    /// <summary>
    /// Handles the mutations of one source: a registered handler hears of each of them.
    /// </summary>
    public abstract class DefaultMutationHandlerBase
    {
        protected DefaultMutationHandlerBase(MutationLoggerHelper loggerHelper, IServiceScopeFactory serviceScopeFactory)
        {
            MutationLoggerHelper = loggerHelper;
            ServiceScopeFactory = serviceScopeFactory;
        }

        public MutationLoggerHelper MutationLoggerHelper { get; }

        public IServiceScopeFactory ServiceScopeFactory { get; }

        /// <summary>
        /// The source whose mutations this handler tracks; its type's name by default.
        /// </summary>
        public virtual string GetMutationEntity() => GetType().Name;

        /// <summary>
        /// Called for each tracked row whose source equals GetMutationEntity. A thrown exception is
        /// recorded against that row and does not keep the other handlers from running.
        /// </summary>
        public abstract bool HandleMutation(CmsRequestContext requestContext, TrackMutationModel mutation);

        /// <summary>
        /// Writes the row under this handler's label, which is how the tracker later routes it back
        /// to the handlers that return the same label.
        /// </summary>
        public virtual void AddMutation(CmsRequestContext requestContext, EntityHelper entityHelper, uint fkMutation, TypeOfMutation typeOfMutation)
        {
            MutationLoggerHelper.Log(requestContext, entityHelper, GetMutationEntity(), fkMutation, typeOfMutation);
        }

        /// <summary>
        /// Writes one row per id; an empty set writes nothing.
        /// </summary>
        public virtual void AddMutation(CmsRequestContext requestContext, EntityHelper entityHelper, HashSet<uint> fkMutations, TypeOfMutation typeOfMutation)
        {
            foreach (var fkMutation in fkMutations)
                AddMutation(requestContext, entityHelper, fkMutation, typeOfMutation);
        }
    }

    /// <summary>
    /// The registered mutation handlers.
    /// </summary>
    public class MutationHandlerContainer
    {
        private readonly List<DefaultMutationHandlerBase> _handlers = new List<DefaultMutationHandlerBase>();

        public IReadOnlyList<DefaultMutationHandlerBase> Handlers
        {
            // Hands out a copy taken under the lock, so a caller can loop over it while Register
            // adds handlers.
            get { lock (_handlers) return _handlers.ToList(); }
        }

        public void Register(DefaultMutationHandlerBase handler)
        {
            lock (_handlers) _handlers.Add(handler);
        }
    }

    /// <summary>
    /// A mutation a handler failed on.
    /// </summary>
    [ActivityLabel("MutationHandler")]
    public class MutationHandlerActivity : ActivityBase<MutationHandlerActivity>
    {
        public uint? FkTrackMutation { get; set; }
        public string ErrorMessage { get; set; }
    }

    /// <summary>
    /// Hands every mutation tracked since this instance's last one to the registered handlers of
    /// its source, on a background thread; one that fails is recorded and does not stop the next.
    /// </summary>
    public class MutationTracker<T> where T : MutationHandlerContainer
    {
        /// <summary>
        /// This is a pause after each run ends, not a fixed rate: a run of 4 seconds makes runs
        /// start about 14 seconds apart.
        /// </summary>
        public static readonly TimeSpan Interval = TimeSpan.FromSeconds(10);

        protected readonly ApplicationLogging ApplicationLogging;
        protected readonly ICmsInstance CmsInstance;
        protected readonly ICmsMonitorExecutionService MonitorExecutionService;
        protected readonly IServiceScopeFactory ServiceScopeFactory;
        protected readonly MutationLoggerHelper MutationLoggerHelper;

        public MutationTracker(ApplicationLogging applicationLogging, UpdateHandlerThread updateHandlerThread, ICmsInstance cmsInstance, ICmsMonitorExecutionService cmsMonitorExecutionService, IServiceScopeFactory serviceScopeFactory, MutationLoggerHelper mutationLoggerHelper, T handler)
        {
            ApplicationLogging = applicationLogging;
            CmsInstance = cmsInstance;
            MonitorExecutionService = cmsMonitorExecutionService;
            ServiceScopeFactory = serviceScopeFactory;
            MutationLoggerHelper = mutationLoggerHelper;
            Handler = handler;
            // The thread starts as soon as the tracker is built. Where threads are not allowed,
            // nothing starts and this tracker handles no rows.
            InitThread(updateHandlerThread);
        }

        public T Handler { get; }

        protected virtual void InitThread(UpdateHandlerThread updateHandlerThread)
        {
            updateHandlerThread.Start(GetType().Name, Interval, () =>
            {
                MonitorExecutionService.Execute(new CmsMonitorExecutionSettings
                {
                    Identifier = GetType().FullName,
                    UniqueExecution = true,
                    Action = () =>
                    {
                        // Each run gets its own scope and the local context made by
                        // CreateLocalRequestSystemAccountContext. Both are disposed when the run
                        // ends, so nothing scoped lives on between runs.
                        using var scope = ServiceScopeFactory.CreateScope();
                        using var requestContext = scope.CreateLocalRequestSystemAccountContext();
                        HandleMutations(requestContext);
                    },
                    Error = exception => ApplicationLogging.Log(nameof(MutationTracker<T>), exception.Message)
                });
            });
        }

        protected virtual void HandleMutations(CmsRequestContext requestContext)
        {
            using var entityHelper = EntityHelper.Create();
            // Labels are keyed by source id, with a null id taken as 0. A row whose source is not
            // found gets a null label.
            var sources = entityHelper.FetchCollection<TrackMutationSourceEntity>().ToDictionary(s => s.Id ?? 0, s => s.Label);
            // Reads only rows above the marker, oldest first, so the marker can follow each row in
            // turn. Without a marker, every row with an id above 0 is read.
            var mutations = entityHelper.FetchCollection<TrackMutationsEntity>(new Query()
                .SetTable(TrackMutationsFields.Table)
                .AddCondition(TrackMutationsFields.Id > (CmsInstance.FkMutationStartup ?? 0))
                .AddOrder(TrackMutationsFields.Id));
            foreach (var mutation in mutations)
            {
                var model = new TrackMutationModel
                {
                    Id = mutation.Id,
                    Source = sources.GetValueOrDefault(mutation.FkSource ?? 0),
                    FkMutation = mutation.FkMutation,
                    TypeOfMutation = (TypeOfMutation)(mutation.TypeOfMutation ?? 0),
                    DateCreated = mutation.DateCreated
                };
                // The handler list is copied again for each row, so a handler registered during a
                // run is used from the next row on.
                foreach (var handler in Handler.Handlers.Where(h => h.GetMutationEntity() == model.Source))
                {
                    try
                    {
                        handler.HandleMutation(requestContext, model);
                    }
                    catch (Exception exception)
                    {
                        // Records the failure and goes on with the next handler of the same row.
                        HandleException(requestContext, mutation.Id.Value, exception.Message);
                    }
                }
                // Set after all handlers have run. With marker 40 and rows 41, 42 and 45, the
                // marker ends at 45 and the next run reads from 46 up.
                CmsInstance.SetMutationStartup(mutation.Id);
            }
        }

        /// <summary>
        /// Records the failed mutation as an activity and in the application log.
        /// </summary>
        protected virtual MutationHandlerActivity HandleException(CmsRequestContext requestContext, uint nextID, string errorMessage)
        {
            ApplicationLogging.Log(nameof(MutationTracker<T>), $"Mutation {nextID} failed: {errorMessage}");
            var activity = new MutationHandlerActivity { FkTrackMutation = nextID, ErrorMessage = errorMessage, Progress = 100 };
            activity.Save(requestContext);
            return activity;
        }
    }
}
