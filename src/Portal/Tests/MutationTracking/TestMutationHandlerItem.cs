/*
 * Mutation handler for the tracker tests that reacts to three fixed mutation ids. It flags each id
 * it receives, throws on the second and signals an event on the third. Its AddMutation overloads
 * write mutations through the logger helper against this handler's mutation entity, which is how
 * the tracker later hands them back to HandleMutation.
 */
using System.Collections.Generic;
using QuaraNo.Cms.Entities;
using QuaraNo.Cms.MonitorExecution;
using QuaraNo.Cms.Requests;
using System.Threading;
using QuaraNo.Cms.TrackMutations;
using QuaraNo.Orm.Entities;
using System;
using Microsoft.Extensions.DependencyInjection;

namespace QuaraNo.Cms.Portal.Tests.MutationTracking
{
    public class TestMutationHandlerItem : DefaultMutationHandlerBase
    {
        #region Properties
        #region Constants
        public const uint MutationFirst = 1;
        public const uint MutationException = 2;
        public const uint MutationThird = 3;

        /// <summary>
        /// Set when mutation 3 is handled, so a caller can wait for the tracker to reach the last
        /// mutation.
        /// </summary>
        public ManualResetEvent WaitTillThird { get; } = new ManualResetEvent(false);
        #endregion
        #endregion
        #region Constructors
        public TestMutationHandlerItem(MutationLoggerHelper loggerHelper, IServiceScopeFactory serviceScopeFactory) 
            : base(loggerHelper, serviceScopeFactory)
        { }
        #endregion
        public bool MutationFirstOccured { get; private set; }
        public bool MutationExceptionOccured { get; private set; }
        public bool MutationThirdOccured { get; private set; }
        public override bool HandleMutation(CmsRequestContext requestContext, TrackMutationModel mutation)
        {
            // Any id other than 1, 2 or 3 falls through and returns false.
            switch (mutation.FkMutation)
            {
                case MutationFirst:
                    MutationFirstOccured = true;
                    return true;
                case MutationException:
                    MutationExceptionOccured = true;
                    // The flag is set before the throw, so a test can see the mutation was
                    // delivered even though handling failed.
                    throw new System.Exception("Ow dear...");
                case MutationThird:
                    MutationThirdOccured = true;
                    WaitTillThird.Set();
                    return true;
            }

            return false;
        }

        public override void AddMutation(CmsRequestContext requestContext, EntityHelper entityHelper, uint fkMutation, TypeOfMutation typeOfMutation)
        {
            MutationLoggerHelper.Log(requestContext, entityHelper, GetMutationEntity(), fkMutation, typeOfMutation);
        }

        public override void AddMutation(CmsRequestContext requestContext, EntityHelper entityHelper, HashSet<uint> fkMutations, TypeOfMutation typeOfMutation)
        {
            // Logs one entry per id in the set's enumeration order, which a HashSet does not
            // guarantee to match insertion order.
            foreach (var item in fkMutations)
            {
                MutationLoggerHelper.Log(requestContext, entityHelper, GetMutationEntity(), item, typeOfMutation);
            }
        }

    }
}
