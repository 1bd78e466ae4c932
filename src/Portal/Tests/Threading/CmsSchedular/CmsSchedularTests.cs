/*
 * Tests the time-window rules of schedule limits. IsValid handles a 23:00–04:00 limit that wraps
 * past midnight, as well as a limit with only a start. MatchScheduleOnLimits keeps the dictionary
 * entries whose limits include a given moment. FindTypesWithInterface, run inside a host scope,
 * must find the nested SomeSchedularService.
 */
using System;
using System.Collections.Generic;
using QuaraNo.Cms.Threading;
using Xunit;

namespace QuaraNo.Cms.Portal.Tests.Threading.CmsSchedular
{
    public class CmsSchedularTests : IClassFixture<PortalTestHostContext>
    {
        private Testing.Host.UnitTestWebHost<PortalTestStartup> _webhost;

        public CmsSchedularTests(PortalTestHostContext fixture)
        {
            _webhost = fixture;
        }

        [Fact]
        public void CmsScheduledItemLimitIsValidTest()
        {
            var cmsSchedularLimitModel = new CmsSchedularLimitModel()
            {
                TimeStart = TimeSpan.FromHours(23),
                TimeEnd = TimeSpan.FromHours(4),
            };

            // The date alone is 00:00, which falls inside the window wrapping from 23:00 to 04:00.
            Assert.True(CmsSchedularEntityExtension.IsValid(cmsSchedularLimitModel, new DateTime(2018, 1, 14)));

            var cmsSchedularLimitModel2 = new CmsSchedularLimitModel()
            {
                TimeStart = TimeSpan.FromHours(23),
                TimeEnd = TimeSpan.FromHours(4),
            };

            // 22:59 is one minute before TimeStart, so it is outside.
            Assert.False(CmsSchedularEntityExtension.IsValid(cmsSchedularLimitModel2, new DateTime(2018, 1, 14, 22, 59, 0)));

            var cmsSchedularLimitModel3 = new CmsSchedularLimitModel()
            {
                TimeStart = TimeSpan.FromHours(23)
            };

            // With no TimeEnd, 23:05 is still valid after a 23:00 start.
            Assert.True(CmsSchedularEntityExtension.IsValid(cmsSchedularLimitModel3, new DateTime(2018, 1, 14, 23, 5, 0)));
        }

        [Fact]
        public void MatchScheduleOnDayToRunTest()
        {
            var testSchedules = new Dictionary<CmsSchedularModel, List<DateTime>>();

            Dictionary<CmsSchedularModel, List<DateTime>> matchSchedules;

            // Values are null; only the keys and their Limits take part in matching.
            testSchedules.Add(new CmsSchedularModel() { Limits = new List<QuaraNo.Common.Schedular.IScheduleItemPeriod>() {
                new CmsSchedularLimitModel()
                {
                    TimeStart = TimeSpan.FromHours(23),
                    TimeEnd = TimeSpan.FromHours(4),
                }
            } }, null);

            // 23:00 matches and 04:00 does not, so the start is inclusive and the end exclusive.
            Assert.NotEmpty(matchSchedules = testSchedules.MatchScheduleOnLimits(new DateTime(2018, 1, 14, 23, 0, 0)));
            Assert.NotEmpty(matchSchedules = testSchedules.MatchScheduleOnLimits(new DateTime(2018, 1, 14, 0, 1, 0)));
            Assert.Empty(matchSchedules = testSchedules.MatchScheduleOnLimits(new DateTime(2018, 1, 14, 4, 0, 0)));
            Assert.Empty(matchSchedules = testSchedules.MatchScheduleOnLimits(new DateTime(2018, 1, 14, 22, 59, 0)));
            Assert.Empty(matchSchedules = testSchedules.MatchScheduleOnLimits(new DateTime(2018, 1, 14, 12, 0, 0)));

            // This adds a start-only limit from 22:00 beside the 23:00–04:00 one.
            testSchedules.Add(new CmsSchedularModel()
            {
                Limits = new List<QuaraNo.Common.Schedular.IScheduleItemPeriod>()
                {
                    new CmsSchedularLimitModel()
                    {
                        TimeStart = TimeSpan.FromHours(22),
                    }
                }
            }, null);

            Assert.NotEmpty(matchSchedules = testSchedules.MatchScheduleOnLimits(new DateTime(2018, 1, 14, 23, 0, 0)));
            Assert.NotEmpty(matchSchedules = testSchedules.MatchScheduleOnLimits(new DateTime(2018, 1, 14, 0, 1, 0)));
            // The start-only 22:00 limit matches neither 04:00 nor 12:00, so it does not wrap past
            // midnight the way the 23:00–04:00 limit does.
            Assert.Empty(matchSchedules = testSchedules.MatchScheduleOnLimits(new DateTime(2018, 1, 14, 4, 0, 0)));
            // Only the second schedule can match 22:59, so a start-only limit covers the rest of
            // that evening.
            Assert.NotEmpty(matchSchedules = testSchedules.MatchScheduleOnLimits(new DateTime(2018, 1, 14, 22, 59, 0)));
            Assert.Empty(matchSchedules = testSchedules.MatchScheduleOnLimits(new DateTime(2018, 1, 14, 12, 0, 0)));
        }

        [Fact]
        public void FindTypesWithInterfaceTest()
        {
            using (_webhost.CreateNewScope())
            {
                var types = QuaraNo.Common.Types.FindTypesWithInterface(typeof(CmsSchedularInstance));

                Assert.Contains(typeof(SomeSchedularService), types);
            }
        }

        /// <summary>
        /// This nested type gives the scan a known implementer; its Execute body is empty.
        /// </summary>
        public class SomeSchedularService: CmsSchedularInstance
        {
            public void Execute(CmsRequestContext context, DateTime moment)
            {
            }
        }
    }
}
