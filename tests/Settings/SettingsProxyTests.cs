using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using VelroTor.Tests.Service;
using VelroTorConfiguration.VelroTorService;
using VelroTorDataContracts;
using VelroTorDataContracts.DeviceInfo;
using VelroTorDataContracts.SyncInfo;
using VelroTorSettings.RestoreService;
using Xunit;

namespace VelroTor.Tests.Settings
{
    /// <summary>
    /// The settings window's jobs (preferences, remote-access account, devices, sync folders, new
    /// NAS folder, deleted files, versions and restore) end in the service's operations, called
    /// here through the settings window's own proxies (the setup's VelroTorClient, which its
    /// VelroTorCommunicationEndpoint is, and its duplex RestoreClient) with the paths its model
    /// builds: pairs on "/share/folder/", NAS folders made as "/share/name/", history asked for by
    /// the pair's remote path. The window and its model are WPF and do not run here.
    /// </summary>
    public class SettingsProxyTests : IClassFixture<ServiceFixture>
    {
        private readonly ServiceFixture fixture;

        public SettingsProxyTests(ServiceFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void PreferencesApplyAndTheAccountIsSubscribed()
        {
            using (VelroTorClient client = new VelroTorClient(ServiceEndpoint.CreateBinding(), fixture.Address("velrotorservice")))
            {
                VelroTorDevice device = Device(fixture, client);
                UserPreferences preferences = client.UserSettings;
                preferences.IncludeVelroTorInContextMenu = !preferences.IncludeVelroTorInContextMenu;
                client.UserSettings = preferences;
                Assert.Equal(preferences.IncludeVelroTorInContextMenu, client.UserSettings.IncludeVelroTorInContextMenu);

                // OnCreateWD2go subscribes only devices that come with their user.
                Assert.NotNull(device.User);
                client.WD2goSubscribe(device, "carol@example.com");
                Assert.Contains("carol@example.com", client.GetDeviceUsers(device).Select(x => x.Email));
            }
        }

        [Fact]
        public void NasFolderIsMadeBrowsedAndPaired()
        {
            using (VelroTorClient client = new VelroTorClient(ServiceEndpoint.CreateBinding(), fixture.Address("velrotorservice")))
            {
                VelroTorDevice device = Device(fixture, client);
                string local = Path.Combine(fixture.Root, "pair") + Path.DirectorySeparatorChar;
                client.CreateDirectory(device, "/Public/made/");
                Assert.Contains("made", client.GetDirectories(device, "/Public/"));
                Assert.False(client.IsBlacklisted(local));

                device.SyncPairs.Add(new SyncPair { LocalDisplayPath = local, LocalPath = local, RemotePath = "/Public/made/", CanDelete = true });
                client.UpdateDeviceSyncPairs(device);
                Assert.True(SpinWait.SpinUntil(() => client.GetSyncPairs(device).Any(x => x.RemotePath == "/Public/made/"), 10000));
            }
        }

        [Fact]
        public async Task DeletedFileAndVersionsAreListedAndRestored()
        {
            string share = Path.Combine(fixture.Root, "nas", "shares", "Public");
            Directory.CreateDirectory(Path.Combine(share, ".WDSyncHistory", "Deleted", "hist"));
            Directory.CreateDirectory(Path.Combine(share, ".WDSyncHistory", "Changed", "hist"));
            File.WriteAllText(Path.Combine(share, ".WDSyncHistory", "Deleted", "hist", "gone-2026-01-02_00-00-00-000.txt"), "gone");
            File.WriteAllText(Path.Combine(share, ".WDSyncHistory", "Changed", "hist", "kept-2026-01-01_00-00-00-000.txt"), "v1");
            File.WriteAllText(Path.Combine(share, ".WDSyncHistory", "Changed", "hist", "kept-2026-01-03_00-00-00-000.txt"), "v2");
            RestoreCallbacks callbacks = new RestoreCallbacks();
            RestoreClient restore = new RestoreClient(new InstanceContext(callbacks), ServiceEndpoint.CreateBinding(), fixture.Address("restoreservice"));
            using (VelroTorClient client = new VelroTorClient(ServiceEndpoint.CreateBinding(), fixture.Address("velrotorservice")))
            {
                VelroTorDevice device = Device(fixture, client);
                string local = Path.Combine(fixture.Root, "hist") + Path.DirectorySeparatorChar;
                device.SyncPairs.Add(new SyncPair { LocalDisplayPath = local, LocalPath = local, RemotePath = "/Public/hist/" });
                VelroTorFile deleted = client.GetDirListing(device, "/Public/hist/", DirType.Deleted).Files.Single();
                Assert.Equal(2, client.GetVersions(device, "/Public/hist/kept.txt", DirType.Changed).Length);
                restore.Subscribe("OnRestore");
                restore.Subscribe("OnRestoreComplete");
                restore.Subscribe("OnRestoreFailed");
                string target = Path.Combine(fixture.Root, "gone.txt");
                Guid guid = Guid.NewGuid();
                var tuple = new TupleOfstringstringNullableOfguidxJG7nVzP { m_Item1 = deleted.TransportPath, m_Item2 = target, m_Item3 = guid };

                Assert.True(await Task<bool>.Factory.FromAsync(restore.BeginRestoreFile, restore.EndRestoreFile, tuple, null));
                Assert.True(callbacks.Restores.TryTake(out string outcome, 10000));
                Assert.Equal("complete " + guid, outcome);
                Assert.Equal("gone", File.ReadAllText(target));
            }
            // As the settings window leaves it; Mono's duplex channels would wait out the close timeout.
            restore.Abort();
        }

        /// <summary>
        /// The stand-in as a sync device (added once through the service), as the settings'
        /// proxy reads it from UserSettings.
        /// </summary>
        internal static VelroTorDevice Device(ServiceFixture fixture, VelroTorClient client)
        {
            fixture.SyncDevice(fixture.Client<VelroTor.SyncService.IVelroTor>(new Callbacks(), "velrotorservice"));
            return client.UserSettings.SyncDevices.Single();
        }

        /// <summary>
        /// The settings model's side of the restore callbacks; it records the outcomes.
        /// </summary>
        private class RestoreCallbacks : IRestoreCallback
        {
            public readonly BlockingCollection<string> Restores = new BlockingCollection<string>();

            public void OnRestore(string fullpath, string name, short percent, Guid guid) { }
            public void OnRestoreComplete(Guid guid) { Restores.Add("complete " + guid); }
            public void OnRestoreFailed(string fullpath, string name, int hresult, Guid guid) { Restores.Add("failed " + guid); }
            public IAsyncResult BeginOnRestore(string fullpath, string name, short percent, Guid guid, AsyncCallback callback, object asyncState) { throw new NotSupportedException(); }
            public void EndOnRestore(IAsyncResult result) { }
            public IAsyncResult BeginOnRestoreComplete(Guid guid, AsyncCallback callback, object asyncState) { throw new NotSupportedException(); }
            public void EndOnRestoreComplete(IAsyncResult result) { }
            public IAsyncResult BeginOnRestoreFailed(string fullpath, string name, int hresult, Guid guid, AsyncCallback callback, object asyncState) { throw new NotSupportedException(); }
            public void EndOnRestoreFailed(IAsyncResult result) { }
        }
    }

    /// <summary>
    /// The settings window's removal of a device, on a service of its own since it removes the
    /// sync device.
    /// </summary>
    public class SettingsDeviceRemovalTests : IClassFixture<ServiceFixture>
    {
        private readonly ServiceFixture fixture;

        public SettingsDeviceRemovalTests(ServiceFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void DeviceIsRemoved()
        {
            using (VelroTorClient client = new VelroTorClient(ServiceEndpoint.CreateBinding(), fixture.Address("velrotorservice")))
            {
                client.RemoveSyncDevice(SettingsProxyTests.Device(fixture, client));
                // The service waits up to 30 s for the device's sync to stop before it forgets it.
                Assert.True(SpinWait.SpinUntil(() => !client.UserSettings.SyncDevices.Any(), 60000));
            }
        }
    }
}
