using System.Linq;
using WDManifest;
using Xunit;

namespace VelroTor.Tests.Manifest
{
    public class MetricsManifestTests
    {
        [Fact]
        public void EventsAreCountedByTheirTripleSetReadAndDeleted()
        {
            using (var db = new TempDatabase("metrics.db3"))
            using (var manifest = new MetricsManifest(db.FileName))
            {
                // download is saved once and then inserted; the counts below show that the insert
                // leaves an existing triple at 1.
                manifest.SaveMetricsEvent("sync", "copy", "upload");
                manifest.SaveMetricsEvent("sync", "copy", "upload");
                manifest.SaveMetricsEvent("sync", "copy", "download");
                manifest.InsertMetricsInfo("sync", "copy", "download");

                Assert.Equal(2, manifest.GetMetricsInfoCount("sync", "copy", "upload"));
                // Rows come in the order their triples were first saved: upload (2), then download
                // (1).
                Assert.Equal(new[] { 2, 1 }, manifest.GetAllMetrics().Select(x => x.Count));
                manifest.SetMetricsInfoCount("sync", "copy", "download", 5);
                Assert.Equal(5, manifest.GetMetricsInfoCount("sync", "copy", "download"));
                // A triple never saved counts 0.
                Assert.Equal(0, manifest.GetMetricsInfoCount("sync", "delete", "upload"));

                // GetMetricsInfo gives the first-saved row, and null once none are left.
                IMetricsInfo first = manifest.GetMetricsInfo();
                Assert.Equal("upload", first.El);
                manifest.DeleteMetricsInfo(first.ID);
                Assert.Equal("download", manifest.GetMetricsInfo().El);
                manifest.ClearAllMetrics();
                Assert.Null(manifest.GetMetricsInfo());
            }
        }
    }
}
