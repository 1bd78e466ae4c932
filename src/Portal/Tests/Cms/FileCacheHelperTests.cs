/*
 * Stress-tests FileCacheHelperBase.GetUniqueID from 100 threads that share one cache database.
 * TestFileCacheHelper overrides LockedExecution so the test can choose the lock: a NativeLock
 * keyed by int when one is set, otherwise a monitor on the helper itself. The test sets a
 * NativeLock built from the scope's RandomHelper, starts all threads against the same image file,
 * and then waits on each thread's event.
 */
using Microsoft.Extensions.DependencyInjection;
using QuaraNo.Common.Encryption;
using QuaraNo.Common.IO;
using QuaraNo.Common.Locking;
using QuaraNo.Cms.Media.FileCache;
using QuaraNo.Cms.Requests;
using QuaraNo.Cms.Testing.Host;
using QuaraNo.Common.Threading;

namespace QuaraNo.Cms.Portal.Tests.Cms
{
    public class TestFileCacheHelper : FileCacheHelperBase
    {
        public TestFileCacheHelper(string databasePath) : base(databasePath)
        {
        }

        public TestFileCacheHelper(string databasePath, string cacheFilename) : base(databasePath, cacheFilename)
        {
        }

        /// <summary>
        /// Virtual and nullable, so it can be replaced or left unset, in which case LockedExecution
        /// falls back to the monitor lock.
        /// </summary>
        public virtual NativeLock<TestFileCacheHelper, int>? NativeLock { get; set; }
        protected override void LockedExecution(int key, Action<CancellationToken> action)
        {
            if (NativeLock != null)
            {
                NativeLock?.DefaultWaitForLock(key, action);
            }
            else
            {
                // Monitor fallback: all keys share one lock, so every locked action on this
                // instance runs one at a time. The token passed is default, so nothing can cancel
                // it.
                lock (this)
                {
                    action(default);
                }
            }
        }
    }

    public class FileCacheHelperTests : IClassFixture<PortalTestHostContext>
    {
        /// <summary>
        /// Passed as the thread's start object, so each worker can signal its own event when it
        /// finishes.
        /// </summary>
        public class ThreadContainer
        {
            public int index { get; set; }
            public Thread currentThread { get; set; }
            public ManualResetEvent waiter { get; set; }
        }


        UnitTestWebHost<PortalTestStartup> _webhost;

        public FileCacheHelperTests(PortalTestHostContext fixture)
        {
            _webhost = fixture;
        }

        [Fact]
        public void SetLockAndGetNodeTest()
        {
            using var serviceScope = _webhost.CreateNewScope();
            // The temp file is deleted right after it is made, and its path is then used as the
            // base for the cache database path.
            string tempDatabase = PathHelpers.GetTempFileName();
            File.Delete(tempDatabase);
            Assert.True(PathHelpers.DirectoryExists(tempDatabase));
            string testCacheDb = PathHelpers.Normalize(tempDatabase, "cache.db");
            TestFileCacheHelper fileCacheHelper = new(testCacheDb);
            fileCacheHelper.NativeLock = new(serviceScope.ServiceProvider.GetService<RandomHelper>());
            string tempFile = PathHelpers.Normalize("./Resources/MediaHelper/monkey photo.jpg");
            Assert.True(File.Exists(tempFile));
            Action<ThreadContainer> getInode = (t) =>
            {
                fileCacheHelper.GetUniqueID(tempFile);
                t.waiter.Set();
            };
            List<ThreadContainer> threadContainers = new List<ThreadContainer>();
            // 100 threads call GetUniqueID on the same file, so they all contend for the lock
            // around the cache database.
            for (int i = 0; i < 100; i++)
            {
                threadContainers.Add(new ThreadContainer()
                {
                    index = i,
                    waiter = new(false),
                    currentThread = new((t) =>
                    {
                        getInode(t as ThreadContainer);
                    })
                });
            }
            foreach (var container in threadContainers)
            {
                container.currentThread.Start(container);
            }
            // WaitOne's result is not asserted. Waiting is bounded at 50 ms per thread, about 100
            // × 50 ms = 5 s in all, and threads still running do not fail the test.
            foreach (var container in threadContainers)
            {
                container.waiter.WaitOne(50);
            }
        }
    }
}
