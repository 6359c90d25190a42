using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using VelroTor.Tests.Service;
using VelroTorConfiguration;
using VelroTorConfiguration.VelroTorService;
using VelroTorDataContracts;
using VelroTorDataContracts.DeviceInfo;
using VelroTorDataContracts.SyncInfo;
using Xunit;

namespace VelroTor.Tests.Setup
{
    /// <summary>
    /// The setup's device pages (choose NAS, log in, shares, auto-migrate, configure sync) end in
    /// the service's operations, called through the setup's own proxy (VelroTorClient,
    /// not duplex) in the order NASSyncDeviceViewModel calls them for a device on the local
    /// network; the wizard's pages themselves are WPF and do not run here.
    /// </summary>
    public class SetupProxyTests : IClassFixture<ServiceFixture>
    {
        private readonly ServiceFixture fixture;

        public SetupProxyTests(ServiceFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void DeviceIsLoggedInToAndAddedForSyncThroughTheSetupsProxy()
        {
            VelroTorDevice device = Device(fixture, "admin", "admin");
            // Choose NAS: the device as the wizard has it before its user signs in.
            VelroTorDevice chosen = new VelroTorDevice { Url = device.Url, Type = device.Type, SyncPairs = new List<SyncPair>() };
            string remote = "/WDSync/DALMEVIA Sync/";
            string local = Path.Combine(fixture.Root, "setup") + Path.DirectorySeparatorChar;
            using (VelroTorClient client = Client(fixture))
            {
                Version firmware = client.GetFirmwareVersion(chosen);
                Assert.True(firmware == VelroTorDevice.NoVersion || firmware >= client.GetMinimumFirmwareVersion(ServiceFixture.DeviceType));
                Assert.Contains(client.GetUsers(chosen), x => x.UserName == "admin" && x.IsAdmin);
                device.User = client.GetUserInfo(device);
                Assert.False(client.DirectoryExists(device, "/WDSync/"));
                Assert.Equal(ushort.MaxValue, client.GetAutoMigrate(device.Url.AbsoluteUri, remote, "admin", "admin"));

                device.SyncPairs.Add(new SyncPair { CanDelete = false, LocalDisplayPath = local, LocalPath = local, RemotePath = remote });
                client.AddSyncDevice(device, "admin", "admin");
                client.SetAutoMigrate(device.Url.AbsoluteUri, remote, 3, "admin", "admin");

                Assert.True(client.DirectoryExists(device, remote));
                Assert.Equal(3, client.GetAutoMigrate(device.Url.AbsoluteUri, remote, "admin", "admin"));
                Assert.Contains(client.UserSettings.SyncDevices, x => x.SerialNumber == device.SerialNumber);
                Assert.NotNull(client.GetDeviceUsers(device));
            }
        }

        internal static VelroTorDevice Device(ServiceFixture fixture, string user, string password)
        {
            return new VelroTorDevice
            {
                ID = fixture.Nas.Settings.SerialNumber,
                SerialNumber = fixture.Nas.Settings.SerialNumber,
                Name = fixture.Nas.Settings.Name,
                Url = new Uri(fixture.Nas.Settings.BaseUrl),
                Type = new DeviceType { LocalDiscoverType = ServiceFixture.DeviceType },
                DeviceUser = new DeviceUser { User = user, Password = password },
                SyncPairs = new List<SyncPair>(),
            };
        }

        /// <summary>
        /// The setup's proxy at the fixture's service.
        /// </summary>
        internal static VelroTorClient Client(ServiceFixture fixture)
        {
            return new VelroTorClient(ServiceEndpoint.CreateBinding(), fixture.Address("velrotorservice"));
        }
    }

    /// <summary>
    /// The setup's device pages for a user who is no admin and picks the public share
    /// (NonAdminUserShareSelection): no admin is known, so the setup sends AddSyncDevice with an
    /// empty admin.
    /// </summary>
    public class SetupPublicShareTests : IClassFixture<ServiceFixture>
    {
        private readonly ServiceFixture fixture;

        public SetupPublicShareTests(ServiceFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void UserWhoIsNoAdminIsAddedOnThePublicShareWithoutAnAdmin()
        {
            VelroTorDevice device = SetupProxyTests.Device(fixture, "alice", "secret");
            string remote = "/Public/DALMEVIA Sync-alice/";
            string local = Path.Combine(fixture.Root, "public") + Path.DirectorySeparatorChar;
            using (VelroTorClient client = SetupProxyTests.Client(fixture))
            {
                device.User = client.GetUserInfo(device);
                Assert.False(device.User.IsAdmin);
                device.SyncPairs.Add(new SyncPair { CanDelete = false, LocalDisplayPath = local, LocalPath = local, RemotePath = remote });
                DeviceUser admin = new DeviceUser();
                client.AddSyncDevice(device, admin.User, admin.Password);

                Assert.True(client.DirectoryExists(device, remote));
                Assert.Contains(client.UserSettings.SyncDevices, x => x.SerialNumber == device.SerialNumber);
            }
        }
    }
}
