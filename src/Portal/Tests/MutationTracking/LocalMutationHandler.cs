/*
 * Test subclass of the mutation tracker that runs without its background thread. The thread hook
 * is emptied, the protected mutation pass is exposed for a direct call, and each exception result
 * is recorded in a list. A test builds it, registers handlers, calls HandleMutationsManually and
 * then reads Errors to count the mutations that failed.
 */
using QuaraNo.Cms.Logging;
using QuaraNo.Cms.MonitorExecution;
using QuaraNo.Cms.TrackMutations;
using QuaraNo.Orm.Entities;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.Generic;
using Microsoft.AspNetCore.Http;
using QuaraNo.Cms.Instance;
using QuaraNo.Cms.Threading;
using QuaraNo.Cms.Validation;


namespace QuaraNo.Cms.Portal.Tests.MutationTracking
{
#pragma warning disable CS8618
    public class LocalMutationHandler<T> : MutationTracker<T>
        where T : MutationHandlerContainer
    {
        #region Constructors
        public LocalMutationHandler(ApplicationLogging applicationLogging,
                                    UpdateHandlerThread updateHandlerThread,
                                    ICmsInstance cmsInstance,
                                    ICmsMonitorExecutionService cmsMonitorExecutionService,
                                    IServiceScopeFactory serviceScopeFactory,
                                    MutationLoggerHelper mutationLoggerHelper,
                                    T handler)
            : base(applicationLogging, updateHandlerThread, cmsInstance, cmsMonitorExecutionService, serviceScopeFactory, mutationLoggerHelper, handler) 
        { 
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Left empty so that constructing the tracker starts no update thread. Mutations are then
        /// processed only when HandleMutationsManually is called.
        /// </summary>
        protected override void InitThread(UpdateHandlerThread updateHandlerThread)
        {
            // Preventing the tread stopping the tracker
        }
        /// <summary>
        /// Gains one entry per HandleException call and is never cleared, so it counts failures
        /// across every manual pass on this instance.
        /// </summary>
        public readonly List<MutationHandlerActivity> Errors = new List<MutationHandlerActivity>();

        public void HandleMutationsManually(CmsRequestContext requestContext)
        {
            base.HandleMutations(requestContext);
        }

        protected override MutationHandlerActivity HandleException(CmsRequestContext requestContext, uint nextID, string errorMessage)
        {
            // The base result is stored and then returned unchanged, so the tracker behaves as it
            // would without the subclass.
            var result = base.HandleException(requestContext, nextID, errorMessage);
            Errors.Add(result);

            return result;
        }
        #endregion
    }
}
