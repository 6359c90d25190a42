using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using VelroTor.Notification;
using VelroTor.SyncService;
using VelroTor.Tests.Service;
using VelroTorDataContracts.Notification;
using Xunit;

namespace VelroTor.Tests.Engine
{
    /// <summary>
    /// The sync itself: WDSyncService.exe keeps a local folder and a folder of the NAS stand-in's
    /// share in step after AddSyncDevice (the device's firmware in its own form), both ways,
    /// pausing and resuming as a client asks, and again once the local folder was deleted.
    /// </summary>
    public class SyncJobTests : IClassFixture<ServiceFixture>
    {
        /// <summary>
        /// Milliseconds each Until waits before the test fails.
        /// </summary>
        private const int Wait = 60000;

        private readonly ServiceFixture fixture;
        private readonly string local;
        private readonly string share;
        private readonly string history;

        public SyncJobTests(ServiceFixture fixture)
        {
            this.fixture = fixture;
            local = fixture.LocalFolder;
            // Ends with a separator so file names are appended by plain concatenation, as they are
            // to local.
            share = Path.Combine(fixture.Root, "nas", "shares", "Public", "sync") + Path.DirectorySeparatorChar;
            history = Path.Combine(fixture.Root, "nas", "shares", "Public", ".WDSyncHistory");
        }

        [Fact]
        public void LocalFolderAndShareKeptInStep()
        {
            Callbacks callbacks = new Callbacks();
            IVelroTor client = fixture.Client<IVelroTor>(callbacks, "velrotorservice");
            INotification notifications = fixture.Client<INotification>(callbacks, "notificationservice");
            notifications.Subscribe("OnNotification");
            // Set before SyncDevice, so the device is added in this firmware's form.
            fixture.Nas.Settings.FirmwareVersion = "04.02.07-321";
            Directory.CreateDirectory(local);
            Directory.CreateDirectory(share);
            // Files made before the sync are dated a minute back; later writes use offsets from
            // now, so they count as newer.
            Write(local + "local.txt", "local", -60);
            Write(local + "both.txt", "both", -60);
            Write(share + "remote.txt", "v1", -60);
            Directory.CreateDirectory(share + "one/two");
            Write(share + "one/two/in.txt", "in", -60);

            string id = fixture.SyncDevice(client).ID;
            Until(() => File.Exists(share + "local.txt") && File.Exists(share + "both.txt") && File.Exists(local + "remote.txt") && File.Exists(local + "one/two/in.txt"));

            File.Move(local + "local.txt", local + "renamed.txt");
            Write(local + "new.txt", "new", 0);
            Until(() => File.Exists(share + "renamed.txt") && !File.Exists(share + "local.txt") && callbacks.Notifications.Any(x => x is FileCopyNotificationEvent && x.EventDescription == "new.txt"));
            File.Delete(local + "new.txt");
            Until(() => !File.Exists(share + "new.txt"));
            // A file deleted on one side is kept under the history's Deleted folder, named "new-*"
            // after the original.
            Assert.Equal("new", File.ReadAllText(Directory.GetFiles(Path.Combine(history, "Deleted", "sync"), "new-*.txt").Single()));

            client.Pause();
            Until(() => client.IsPaused);
            Thread.Sleep(2000);
            Write(local + "paused.txt", "paused", 0);
            // Both sides change "both.txt" while paused. The share's copy is 10 seconds newer, so
            // it must win on both sides, and the local text survives only as a "both (Conflict-*)"
            // file.
            Write(local + "both.txt", "local side", 10);
            Write(share + "both.txt", "share side", 20);
            Write(share + "remote.txt", "v2", 30);
            File.Move(share + "renamed.txt", share + "renamed2.txt");
            Thread.Sleep(3000);
            // Nothing may reach the share while the service is paused.
            Assert.False(File.Exists(share + "paused.txt"));

            client.Resume();
            Until(() => File.Exists(share + "paused.txt") && File.ReadAllText(local + "remote.txt") == "v2" && File.Exists(local + "renamed2.txt") && !File.Exists(local + "renamed.txt"));
            // The overwritten "v1" is kept under the history's Changed folder.
            Assert.Equal("v1", File.ReadAllText(Directory.GetFiles(Path.Combine(history, "Changed", "sync"), "remote-*.txt").Single()));
            Until(() => Directory.GetFiles(share, "both (Conflict-*).txt").Length == 1 && File.ReadAllText(local + "both.txt") == "share side");
            Assert.Equal("local side", File.ReadAllText(Directory.GetFiles(local, "both (Conflict-*).txt").Single()));
            Assert.Equal("share side", File.ReadAllText(share + "both.txt"));

            NotificationEvent[] heard = callbacks.Notifications.ToArray();
            Assert.Contains(heard, x => x is SyncStatusNotificationEvent && x.EventID == id && x.EventTitle == fixture.Nas.Settings.Name && x.EventDescription == "Logged in to " + x.EventTitle);
            Assert.Contains(heard, x => x is FileCopyNotificationEvent && x.EventID == id && x.EventDescription == "remote.txt");

            // With the whole local folder gone, the service has to create it again and fill it
            // from the share.
            Directory.Delete(local, true);
            Until(() => File.Exists(local + "remote.txt"));
            Write(local + "again.txt", "again", 0);
            Until(() => File.Exists(share + "again.txt"));
        }

        private static void Write(string path, string text, int seconds)
        {
            File.WriteAllText(path, text);
            // A negative number of seconds dates the file in the past.
            File.SetLastWriteTimeUtc(path, DateTime.UtcNow.AddSeconds(seconds));
        }

        private static void Until(Func<bool> condition)
        {
            // An IOException counts as "not yet", since the service may hold the file open
            // mid-copy. SpinUntil gives false on timeout, which fails the assert.
            Assert.True(SpinWait.SpinUntil(() =>
            {
                try
                {
                    return condition();
                }
                catch (IOException)
                {
                    return false;
                }
            }, Wait));
        }
    }
}
