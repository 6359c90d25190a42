using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using VelroTor.Exceptions;
using VelroTor.Notification;
using VelroTor.Restore;
using VelroTor.SyncService;
using VelroTorDataContracts.DeviceInfo;
using WDUtilities;
using Xunit;

namespace VelroTor.Tests.Service
{
    /// <summary>
    /// The service's operations over its real endpoints, WDSyncService.exe against the NAS
    /// stand-in, and the faults a client gets for a device that is unknown, offline or refuses
    /// the credentials. Each test has a service of its own.
    /// </summary>
    public class ServiceTests : IDisposable
    {
        private readonly ServiceFixture fixture;
        /// <summary>
        /// Callbacks is built before the client, which receives it in the constructor.
        /// </summary>
        private readonly Callbacks callbacks = new Callbacks();
        private readonly IVelroTor client;

        public ServiceTests()
        {
            // Each test builds a new fixture and service here, and Dispose tears them down.
            fixture = new ServiceFixture();
            client = fixture.Client<IVelroTor>(callbacks, "velrotorservice");
        }

        public void Dispose()
        {
            fixture.Dispose();
        }

        [Fact]
        public void SettingsAreKeptByTheService()
        {
            client.Locale = "fr-FR";
            var settings = client.UserSettings;
            settings.ShowDesktopNotifications = false;
            // The changed settings are assigned back through the property, and the asserts read
            // them through fresh gets.
            client.UserSettings = settings;

            Assert.Equal("fr-FR", client.Locale);
            Assert.False(client.UserSettings.ShowDesktopNotifications);
            // The remote URL comes from the base URL of the fixture's device.
            Assert.Equal(fixture.Nas.Settings.BaseUrl, client.UserSettings.WD2goUrl);
            Assert.NotNull(client.GlobalSettings);
            Assert.True(File.Exists(client.IconLocation));
        }

        [Fact]
        public void RemoteAccountSignsInSubscribesAndSignsOut()
        {
            Assert.True(client.WD2goSignIn("alice@example.com", "secret"));
            Assert.Equal("alice@example.com", client.UserSettings.WD2goEmail);
            client.WD2goSubscribe(fixture.Device(), "bob@example.com");
            client.WD2goSignOut();

            Assert.Contains("bob@example.com", client.GetDeviceUsers(fixture.Device()).Select(x => x.Email));
            // Signing out leaves an empty string, not null.
            Assert.Equal(string.Empty, client.UserSettings.WD2goEmail);
            // Wrong credentials come back as a fault whose message carries the device's 401.
            var fault = Assert.Throws<FaultException<VelroTorFault>>(() => client.WD2goSignIn("alice@example.com", "wrong"));
            Assert.Contains("401", fault.Detail.Message);
        }

        [Fact]
        public void DeviceUsersComeFromTheDevice()
        {
            Assert.Equal("alice", client.GetUserInfo(fixture.Device()).UserName);
            // The names are sorted because the service's order is not part of the check.
            Assert.Equal(new[] { "admin", "alice" }, client.GetUsers(fixture.Device()).Select(x => x.UserName).OrderBy(x => x));
        }

        [Fact]
        public void StorageIsTheDevicesCapacity()
        {
            Assert.Equal(fixture.Nas.Settings.CapacityBytes, client.GetStorage(fixture.Device()));
            // The percentage is unsigned and must lie within 0 to 100.
            Assert.InRange(client.GetStoragePercentage(fixture.Device()), 0u, 100u);
        }

        [Fact]
        public void BrowseListsFoldersFilesAndVersions()
        {
            var device = fixture.SyncDevice(client);
            // Versions live under .WDSyncHistory/Changed/<folder> of the share. Each version file
            // name starts with the base name of the file it belongs to.
            string history = Path.Combine(fixture.Root, "nas", "shares", "Public", ".WDSyncHistory", "Changed", "sync");
            Directory.CreateDirectory(history);
            File.WriteAllText(Path.Combine(history, "v-2026-01-01_00-00-00-000.txt"), "old");
            File.WriteAllText(Path.Combine(fixture.Root, "nas", "shares", "Public", "sync", "listed.txt"), "new");

            // GetDirectories takes a path with a leading slash, while GetDirListing and
            // GetVersions are given share-relative paths.
            Assert.Contains("sync", client.GetDirectories(device, "/Public"));
            // Given a file's path, the listing still includes that file's name.
            Assert.Contains("listed.txt", client.GetDirListing(device, "Public/sync/listed.txt", DirType.Main).Files.Select(x => x.Name));
            // Single holds only when exactly one version of v.txt is found.
            Assert.Equal("v-2026-01-01_00-00-00-000.txt", client.GetVersions(device, "Public/sync/v.txt", DirType.Changed).Single().Name);
        }

        [Fact]
        public void SharesAndFoldersAreMadeOnTheDevice()
        {
            client.CreateShare(fixture.Device(), "Photos");
            client.CreateDirectory(fixture.Device(), "/Public/made");

            Assert.Contains("Photos", client.GetShares(fixture.Device()).Select(x => x.ShareName));
            Assert.True(client.DirectoryExists(fixture.Device(), "/Public/made"));
            // An absent folder gives false, not a fault.
            Assert.False(client.DirectoryExists(fixture.Device(), "/Public/absent"));
        }

        [Fact]
        public void AddSyncDeviceRecordsItAndStartsSyncing()
        {
            client.Subscribe("OnDevicesChanged");
            var device = fixture.SyncDevice(client);
            File.WriteAllText(Path.Combine(fixture.LocalFolder, "added.txt"), "synced");

            // The device's ID is its serial number.
            Assert.Equal(fixture.Nas.Settings.SerialNumber, device.ID);
            Assert.False(string.IsNullOrEmpty(device.VelroTorDeviceUser.User));
            Assert.Equal(fixture.LocalFolder, device.SyncPairs.Single().LocalPath);
            string remote = Path.Combine(fixture.Root, "nas", "shares", "Public", "sync", "added.txt");
            // Sync runs in the background, so this polls for up to 60 seconds.
            Assert.True(SpinWait.SpinUntil(() => File.Exists(remote), 60000));
        }

        [Fact]
        public void PauseAndResume()
        {
            client.Pause();
            Assert.True(client.IsPaused);
            client.Resume();
            Assert.False(client.IsPaused);
        }

        [Fact]
        public void DeviceFactsAndAutoMigrate()
        {
            var device = fixture.SyncDevice(client);
            string file = Path.Combine(fixture.LocalFolder, "link.txt");
            File.WriteAllText(file, "link");
            client.SetAutoMigrate(fixture.Nas.Settings.BaseUrl, "/Public/sync/", 5, "alice", "secret");

            // It reads back the value set with the same URL, path and credentials.
            Assert.Equal(5, client.GetAutoMigrate(fixture.Nas.Settings.BaseUrl, "/Public/sync/", "alice", "secret"));
            Assert.Equal(new Version(fixture.Nas.Settings.FirmwareVersion), client.GetFirmwareVersion(device));
            Assert.Equal(new Version(4, 0, 0, 0), client.GetMinimumFirmwareVersion(ServiceFixture.DeviceType));
            Assert.Equal(fixture.Nas.Settings.Name, client.GetDeviceName(device));
            Assert.Contains("link.txt", client.GetDownloadURL(device, file, false));
            Assert.False(client.IsBlacklisted(file));
        }

        [Fact]
        public void SubscriptionsAndPingCallBack()
        {
            // Subscribe(null) is accepted, and so is unsubscribing from an event never subscribed.
            client.Subscribe(null);
            client.Subscribe("OnSyncPairsChanged");
            client.Unsubscribe("OnDevicesChanged");
            client.UpdateDeviceSyncPairs(fixture.SyncDevice(client));
            client.Ping();

            // The ping's callback comes after the events raised before it.
            Assert.True(callbacks.Pinged.WaitOne(10000));
            // Exactly one pairs-changed callback arrives, from the UpdateDeviceSyncPairs above.
            Assert.Equal(1, callbacks.SyncPairsChanged);
            // WaitOne(0) checks without waiting. That is enough only because the ping ordering
            // guarantees any earlier event has already arrived.
            Assert.False(callbacks.DevicesChanged.WaitOne(0));
        }

        [Fact]
        public void SubscribersHearTheSync()
        {
            // The notification client shares the same Callbacks instance.
            var notifications = fixture.Client<INotification>(callbacks, "notificationservice");
            notifications.Subscribe("OnNotification");
            fixture.SyncDevice(client);
            File.WriteAllText(Path.Combine(fixture.LocalFolder, "notified.txt"), "note");

            Assert.True(callbacks.Notifications.TryTake(out _, 60000));
        }

        [Fact]
        public void RestoreFileCopiesAVersionBack()
        {
            var device = fixture.SyncDevice(client);
            string history = Path.Combine(fixture.Root, "nas", "shares", "Public", ".WDSyncHistory", "Changed", "sync");
            Directory.CreateDirectory(history);
            File.WriteAllText(Path.Combine(history, "r-2026-01-01_00-00-00-000.txt"), "version");
            var version = client.GetVersions(device, "Public/sync/r.txt", DirType.Changed).Single();
            var restore = fixture.Client<IRestore>(callbacks, "restoreservice");
            restore.Subscribe(null);
            string target = Path.Combine(fixture.Root, "restored.txt");
            Guid guid = Guid.NewGuid();

            // The tuple holds the version's transport path, the target file and a guid. The guid
            // is echoed back in the restore callback.
            Assert.True(restore.EndRestoreFile(restore.BeginRestoreFile(Tuple.Create(version.TransportPath, target, (Guid?)guid), null, null)));
            Assert.True(callbacks.Restores.TryTake(out string outcome, 10000));
            Assert.Equal("complete " + guid, outcome);
            Assert.Equal("version", File.ReadAllText(target));
        }

        [Fact]
        public void FaultsTellUnknownOfflineAndRefusedDevices()
        {
            // Only the ID and serial mark this device. It has an empty pair list.
            var unknown = new VelroTorDevice { ID = "UNKNOWN1", SerialNumber = "UNKNOWN1", SyncPairs = new System.Collections.Generic.List<VelroTorDataContracts.SyncInfo.SyncPair>() };
            // This is the fixture's device with its URL moved to a loopback port. It must yield
            // the NAS sync error code.
            var offline = fixture.Device(url: new Uri("http://127.0.0.1:1/"));

            Assert.Throws<FaultException<VelroTorFault>>(() => client.GetDirListing(unknown, "Public/x", DirType.Main));
            Assert.Equal(ErrorString.ErrorCode.ERROR_LANROREN_NAS_SYNC_ERROR, Assert.Throws<FaultException<VelroTorFault>>(() => client.GetShares(offline)).Detail.Error);
            // Refused credentials surface as 401 in the fault message.
            Assert.Contains("401", Assert.Throws<FaultException<VelroTorFault>>(() => client.GetUserInfo(fixture.Device("wrong"))).Detail.Message);
        }
    }
}
