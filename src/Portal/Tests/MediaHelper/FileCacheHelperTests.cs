/*
 * Checks the file cache's id bookkeeping in two ways: opening a stored cache database and looking
 * up an unknown path, then adding, looking up and deleting an entry in a fresh cache. Both tests
 * build a TestFileCacheHelper through one of two factory methods, which differ only in how the
 * database location is given. Each test disposes the helper when done.
 */
using Microsoft.Extensions.DependencyInjection;
using QuaraNo.Cms.Media;
using QuaraNo.Cms.Portal.Tests;
using QuaraNo.Cms.Portal.Tests.Cms;
using QuaraNo.Cms.Testing.Host;
using QuaraNo.Common.IO;
using QuaraNo.Common.Mimetypes;

namespace QuaraNo.Cms.Portal.Tests.MediaHelper;

public class FileCacheHelperTests : IClassFixture<PortalTestHostContext>
{
    private UnitTestWebHost<PortalTestStartup> _webhost;
    
    public FileCacheHelperTests(PortalTestHostContext fixture)
    {
        _webhost = fixture;
    }

    protected TestFileCacheHelper GetCacheHelper(IServiceScope serviceScope, string name)
    {
        var result = new TestFileCacheHelper(name);
        // Each helper gets its own NativeLock, built from the RandomHelper resolved from the given
        // scope.
        result.NativeLock = new QuaraNo.Common.Locking.NativeLock<TestFileCacheHelper, int>(serviceScope.ServiceProvider.GetService<QuaraNo.Common.Encryption.RandomHelper>());
        
        return result;
    }

    protected TestFileCacheHelper GetCacheHelper(IServiceScope serviceScope, string filePath, string filename)
    {
        var result = new TestFileCacheHelper(filePath, filename);
        result.NativeLock = new QuaraNo.Common.Locking.NativeLock<TestFileCacheHelper, int>(serviceScope.ServiceProvider.GetService<QuaraNo.Common.Encryption.RandomHelper>());
        
        return result;
    }
    
    [Fact]
    public void UpgradeDbTest()
    {
        string path = "./Resources/FileCache";
        string filename = "cache.v4.db";
        // The stored cache.v4.db under Resources must be present, or the test fails before opening
        // it.
        Assert.True(File.Exists(PathHelpers.Normalize(path, filename)));

        using (var serviceScope = this._webhost.CreateNewScope())
        {
            using (var cache = GetCacheHelper(serviceScope, path, filename))
            {
                // A path that was never cached must give null rather than a new id, so opening the
                // stored database does not create entries.
                var id = cache.GetExistingId("/not/existing/file");
                Assert.Null(id);
            }
        }
    }
    
    [Fact]
    public void AddDeleteTests()
    {
        string filePath = PathHelpers.GetTempFileName();
        Assert.True(File.Exists(filePath));
        // Only a free temporary path is needed. Deleting the file makes the cache start with no
        // file at that path.
        File.Delete(filePath);

        using (var serviceScope = this._webhost.CreateNewScope())
        {
            using (var cache = this.GetCacheHelper(serviceScope, filePath))
            {
                string path = PathHelpers.Normalize("./Resources/MediaHelper/monkey photo.jpg");
                Assert.True(File.Exists(path));
                // Requesting the node for the JPEG adds it to the empty cache and records its
                // detected mimetype, which the next lines confirm.
                FileCache.CachedNode? folder = cache.GetCachedNode(path);
                Assert.NotNull(folder);
                Assert.Equal(eMimeType.ImageJpeg, folder.Mimetype);

                int? id = cache.GetExistingId(path);
                Assert.NotNull(id);
                Assert.Equal(id, folder.Id);
                
                // A different path must get a different id, so ids are unique per path.
                int uniqueId = cache.GetUniqueID(path + "v2");
                Assert.NotEqual(uniqueId, folder.Id);
                
                cache.DeleteFromCache(path);
                
                var nid = cache.GetExistingId(path);
                // After DeleteFromCache, the same path has no id any more.
                Assert.Null(nid);
            }
        }
    }
    
}
