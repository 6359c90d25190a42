using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using NasStandIn;
using WDOrionAPI;
using WDTransport.Extensions;
using WDTransport.Factories;
using WDTransport.Functions;
using WDTransport.Helpers;
using Xunit;

namespace VelroTor.Tests.Nas
{
    /// <summary>
    /// The NAS transport (WDTransportMyCloud over the Orion transport and WDOrionAPI) against the NAS
    /// stand-in, started in-process on a free loopback port with its own data folder.
    /// </summary>
    public class NasTransportTests : IDisposable
    {
        private const string Serial = "STANDIN0001";
        /// <summary>
        /// xUnit makes an instance for each test, so each test has its own data folder, deleted in
        /// Dispose.
        /// </summary>
        private readonly string _data = Path.Combine(Path.GetTempPath(), "vt-nas-" + Guid.NewGuid().ToString("N"));
        private readonly NasServer _server;

        public NasTransportTests()
        {
            var port = VelroTor.Tests.Service.ServiceFixture.FreePorts(1);
            _server = new NasServer(NasSettings.Load(new[] { "Port=" + port, "DataFolder=" + _data, "SerialNumber=" + Serial, "Users=alice:secret:Alice:user" }));
            _server.Start();
        }

        public void Dispose()
        {
            _server.Dispose();
            Directory.Delete(_data, true);
        }

        /// <summary> A MyCloud session whose configuration points at the stand-in (device and portal), holding the given credentials. </summary>
        private ISessionMyCloud Open(string user, string authCode)
        {
            // The transport's configuration lives under the data folder, so Dispose removes it
            // too.
            var session = (ISessionMyCloud)SessionFactory.GetSession(string.Format(@"MyCloud:{0}\Public\", Serial), Path.Combine(_data, "config"));
            session.Url = new Uri(_server.Settings.BaseUrl);
            ((WDTransportMyCloud.Factories.MyCloudSession)session).CentralServerUrl = _server.Settings.BaseUrl;
            // The callback supplies the credentials Open was given and returns true to go on.
            session.Authorize((s, setUser, setAuthCode) =>
            {
                setUser(user);
                var secure = new SecureString();
                authCode.ToList().ForEach(secure.AppendChar);
                setAuthCode(secure);
                return true;
            });
            return session;
        }

        /// <summary> A device user activated as the setup does it: device activation code, then the portal. </summary>
        private string[] ActivateDeviceUser()
        {
            using (var orion = Orion.CreateInstanceById(string.Empty, new Uri(_server.Settings.BaseUrl), "alice", "secret", 10000))
            using (var portal = new OrionCentralServer(_server.Settings.BaseUrl, "standin"))
            {
                // The device's activation code goes to the portal; the device user it returns logs
                // in the MyCloud session.
                var activation = portal.ActivateDevice(orion.GetDAC().Dac);
                return new[] { activation.DeviceUserId, activation.DeviceUserAuth };
            }
        }

        [Fact]
        public void NasSessionLogsInAndWorksOnFiles()
        {
            var deviceUser = ActivateDeviceUser();
            using (var session = Open(deviceUser[0], deviceUser[1]))
            {
                session.Login();
                Assert.Equal("MyCloudStandIn", session.FriendlyName);

                var folder = session.Folder.Folder(string.Format(@"MyCloud:{0}\Public/Docs", Serial));
                folder.Create();
                Assert.True(folder.Exists);

                var file = folder.File("a.txt");
                var data = Encoding.UTF8.GetBytes("hello nas");
                using (var stream = file.OpenWrite(true))
                {
                    stream.Write(data, data.Length);
                }
                var buffer = new byte[64];
                using (var stream = file.OpenRead())
                {
                    // 64 bytes holds the 9 bytes of "hello nas", so one read gets it all.
                    Assert.Equal("hello nas", Encoding.UTF8.GetString(buffer, 0, stream.Read(buffer, buffer.Length)));
                }
                folder.Folder("inner").Create();
                using (var items = folder.Items(FilterBy.FilesAndFolders))
                {
                    Assert.Equal(new[] { "a.txt", "inner" }, items.Select(i => i.Name).OrderBy(n => n).ToArray());
                }

                file.Move(string.Format(@"MyCloud:{0}\Public\Docs\b.txt", Serial), false);
                var moved = folder.File("b.txt");
                Assert.False(file.Exists);
                // The moved file keeps the 9 bytes written.
                Assert.Equal((ulong)data.Length, moved.Size);
                moved.Delete();
                Assert.False(moved.Exists);

                folder.Delete();
                Assert.False(folder.Exists);

                Assert.Equal(_server.Settings.CapacityBytes, session.StorageInfo.TotalCapacity);
                Assert.Equal(new Version(_server.Settings.FirmwareVersion), session.VersionInfo);
            }
        }

        [Fact]
        public void StaleAddressIsRedirectedThroughThePortal()
        {
            var deviceUser = ActivateDeviceUser();
            using (var session = Open(deviceUser[0], deviceUser[1]))
            {
                session.Url = new Uri(string.Format("http://127.0.0.1:{0}/", VelroTor.Tests.Service.ServiceFixture.FreePorts(1)));
                session.Login();
                Assert.Equal(new Uri(_server.Settings.BaseUrl), session.Url);
                Assert.True(session.Folder.Folder(string.Format(@"MyCloud:{0}\Public\", Serial)).Exists);
            }
        }

        [Fact]
        public void WrongPasswordGivesInvalidUser()
        {
            // alice is a plain device user, not an activated one; with the wrong password the
            // login is refused.
            using (var session = Open("alice", "wrong"))
            {
                Assert.Throws<InvalidUserException>(() => session.Login());
            }
        }

        [Fact]
        public void StoppedStandInGivesConnectionError()
        {
            _server.Dispose();
            using (var session = Open("alice", "secret"))
            {
                var watch = Stopwatch.StartNew();
                Assert.Throws<ConnectionException>(() => session.Login());
                // The login must fail within a minute rather than hang.
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(60), "no hang");
            }
        }
    }
}
