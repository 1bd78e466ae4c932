/*
 * Holds an empty CmsTaskHelper test on the shared portal host fixture; as written it contains no
 * steps or assertions.
 */
using QuaraNo.Cms.MonitorExecution;
using QuaraNo.Cms.Requests;
using QuaraNo.Cms.Testing.Host;
using QuaraNo.Common.Threading;

namespace QuaraNo.Cms.Portal.Tests.Cms
{
    public class CmsTaskHelperTest : IClassFixture<PortalTestHostContext>
    {
        UnitTestWebHost<PortalTestStartup> _webhost;

        public CmsTaskHelperTest(PortalTestHostContext fixture)
        {
            _webhost = fixture;
        }

        [Fact]
        public void CmsTaskHelperExecuteTest()
        {
        }
    }


}
