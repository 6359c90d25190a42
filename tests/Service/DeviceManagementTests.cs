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
    /// S8 on a service of its own, since it removes the sync device.
    /// </summary>
    public class DeviceManagementTests : IClassFixture<ServiceFixture>
    {
        private readonly ServiceFixture fixture;

        public DeviceManagementTests(ServiceFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void S8_PairsAreUpdatedAndTheDeviceRemoved()
        {
            Callbacks callbacks = new Callbacks();
            IVelroTor client = fixture.Client<IVelroTor>(callbacks, "velrotorservice");
            VelroTorDevice device = fixture.SyncDevice(client);
            string second = Path.Combine(fixture.Root, "second") + Path.DirectorySeparatorChar;
            device.SyncPairs.Add(new SyncPair { LocalDisplayPath = second, LocalPath = second, RemotePath = "Public/second" });
            client.Subscribe("OnDevicesChanged");

            client.UpdateDeviceSyncPairs(device);
            Assert.True(System.Threading.SpinWait.SpinUntil(() => client.GetSyncPairs(new VelroTorDevice { ID = device.ID }).Count == 2, 10000));
            Assert.True(Directory.Exists(second));

            client.RemoveSyncDevice(device);
            Assert.True(callbacks.DevicesChanged.WaitOne(10000));
            Assert.True(System.Threading.SpinWait.SpinUntil(() => !client.GlobalSettings.SyncDevices.Any(), 30000));
            Assert.Null(client.GetSyncPairs(new VelroTorDevice { ID = device.ID }));
        }
    }
}
