using System.Linq;
using WDManifest;
using Xunit;

namespace VelroTor.Tests.Manifest
{
    public class AnalyticsManifestTests
    {
        [Fact]
        public void FileBucketsAndBytesAddUpAcrossRestartsAndClear()
        {
            using (var db = new TempDatabase("analytics.db3"))
            {
                // The first manifest is disposed before the second opens the same file, so the
                // counts must survive a reopen.
                using (var manifest = new AnalyticsManifest(db.FileName))
                {
                    manifest.UpdateFileBucket(BucketTypes.LT1MB, HostTypes.Local, 1);
                    manifest.UpdateFileBucket(BucketTypes.GT1GB, HostTypes.RemoteRelay, 3);
                    manifest.UpdateBytesTransfer("07", HostTypes.LAN, 100);
                }
                using (var manifest = new AnalyticsManifest(db.FileName))
                {
                    manifest.UpdateFileBucket(BucketTypes.LT1MB, HostTypes.Local, 1);
                    manifest.UpdateBytesTransfer("07", HostTypes.LAN, 50);

                    // Counts add across the reopen: 1 + 1 = 2 files and 100 + 50 = 150 bytes.
                    var buckets = manifest.GetFileBuckets().ToDictionary(x => x.BucketType);
                    // All five buckets and all 24 hours come back, not just those written to.
                    Assert.Equal(5, buckets.Count);
                    Assert.Equal(2UL, buckets[BucketTypes.LT1MB].HostTypeCounts[HostTypes.Local]);
                    Assert.Equal(3UL, buckets[BucketTypes.GT1GB].HostTypeCounts[HostTypes.RemoteRelay]);
                    var hours = manifest.GetBytesTransfers().ToDictionary(x => x.Hour);
                    Assert.Equal(24, hours.Count);
                    Assert.Equal(150UL, hours["07"].HostTypeBytes[HostTypes.LAN]);

                    // A count of 0 resets the bucket. Adding would have left 3, but it must read
                    // 0.
                    manifest.UpdateFileBucket(BucketTypes.GT1GB, HostTypes.RemoteRelay, 0);
                    manifest.ClearBytesTransfers();
                    Assert.Equal(0UL, manifest.GetFileBuckets().Single(x => x.BucketType == BucketTypes.GT1GB).HostTypeCounts[HostTypes.RemoteRelay]);
                    // Clearing keeps every hour but sets its bytes to 0, so the next update starts
                    // from 0 (10, not 160).
                    Assert.All(manifest.GetBytesTransfers(), x => Assert.All(x.HostTypeBytes.Values, v => Assert.Equal(0UL, v)));
                    manifest.UpdateBytesTransfer("07", HostTypes.LAN, 10);
                    Assert.Equal(10UL, manifest.GetBytesTransfers().Single(x => x.Hour == "07").HostTypeBytes[HostTypes.LAN]);
                }
                // Once the manifests are disposed, nothing may hold the database file open.
                Assert.Equal(0, db.OpenCount(db.FileName));
            }
        }

        [Fact]
        public void PendingLogsAreStoredReadAndDeleted()
        {
            using (var db = new TempDatabase("analytics.db3"))
            using (var manifest = new AnalyticsManifest(db.FileName))
            {
                manifest.InsertAnalyticsInfo(new AnalyticsInfo(0, "first", true));
                manifest.InsertAnalyticsInfo(new AnalyticsInfo(0, "second"));

                // Gives the oldest pending entry; the next one shows only after it is deleted.
                IAnalyticsInfo info = manifest.GetAnalyticsInfo();
                Assert.Equal("first", info.Info);
                Assert.True(info.LogInfo);
                manifest.DeleteAnalyticsInfo(info.ID);
                Assert.Equal("second", manifest.GetAnalyticsInfo().Info);
            }
        }
    }
}
