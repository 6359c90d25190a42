using System.Collections.Generic;
using System.IO;
using System.Linq;
using VelroTor.SyncService;
using VelroTorDataContracts.DeviceInfo;
using VelroTorDataContracts.SyncInfo;
using Xunit;

namespace VelroTor.Tests.Service
{
    /// <summary>
    /// Managing devices and pairs (UpdateDeviceSyncPairs, GetSyncPairs, RemoveSyncDevice) on a
    /// service of its own, since it removes the sync device.
    /// </summary>
    public class DeviceManagementTests : IClassFixture<ServiceFixture>
    {
        /// <summary>
        /// One service is shared by every test in this class through IClassFixture, and this test
        /// removes its sync device.
        /// </summary>
        private readonly ServiceFixture fixture;

        public DeviceManagementTests(ServiceFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void PairsAreUpdatedAndTheDeviceRemoved()
        {
            Callbacks callbacks = new Callbacks();
            IVelroTor client = fixture.Client<IVelroTor>(callbacks, "velrotorservice");
            VelroTorDevice device = fixture.SyncDevice(client);
            // The path keeps its trailing separator. The same string is given as both the display
            // path and the local path.
            string second = Path.Combine(fixture.Root, "second") + Path.DirectorySeparatorChar;
            device.SyncPairs.Add(new SyncPair { LocalDisplayPath = second, LocalPath = second, RemotePath = "Public/second" });
            client.Subscribe("OnDevicesChanged");
            // The remote folder is made on the device before the pair that points at it is sent.
            client.CreateDirectory(device, "/Public/second");

            client.UpdateDeviceSyncPairs(device);
            // This asks by ID alone, so the count comes from the service and not from the local
            // list. Two means the fixture's pair plus "second".
            Assert.True(System.Threading.SpinWait.SpinUntil(() => client.GetSyncPairs(new VelroTorDevice { ID = device.ID }).Count == 2, 10000));
            // The test never creates this folder, so it exists only because the service made it.
            Assert.True(Directory.Exists(second));
            string share = Path.Combine(fixture.Root, "nas", "shares", "Public");
            File.WriteAllText(Path.Combine(second, "synced.txt"), "synced");
            Assert.True(System.Threading.SpinWait.SpinUntil(() => File.Exists(Path.Combine(share, "second", "synced.txt")), 60000));

            // A pair removed with UpdateDeviceSyncPairs stops syncing; the other goes on.
            device.SyncPairs.RemoveAt(1);
            client.UpdateDeviceSyncPairs(device);
            // There is no state to poll for a dropped pair, so the test gives the service a fixed
            // pause before writing.
            System.Threading.Thread.Sleep(3000);
            File.WriteAllText(Path.Combine(second, "dropped.txt"), "dropped");
            File.WriteAllText(Path.Combine(fixture.LocalFolder, "kept.txt"), "kept");
            // Once kept.txt arrives, the later check that dropped.txt is absent has a meaning.
            Assert.True(System.Threading.SpinWait.SpinUntil(() => File.Exists(Path.Combine(share, "sync", "kept.txt")), 60000));
            Assert.False(File.Exists(Path.Combine(share, "second", "dropped.txt")));

            client.RemoveSyncDevice(device);
            // This is raised only because of the Subscribe("OnDevicesChanged") above.
            Assert.True(callbacks.DevicesChanged.WaitOne(10000));
            Assert.True(System.Threading.SpinWait.SpinUntil(() => !client.GlobalSettings.SyncDevices.Any(), 30000));
            // A removed device gives null, not an empty list.
            Assert.Null(client.GetSyncPairs(new VelroTorDevice { ID = device.ID }));
        }
    }
}
