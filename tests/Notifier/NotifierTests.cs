using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using VelroTor.SyncService;
using VelroTor.Tests.Menu;
using VelroTor.Tests.Service;
using VelroTorDataContracts.SyncInfo;
using Xunit;
using Xunit.Abstractions;

namespace VelroTor.Tests.Notifier
{
    public class NotifierFixture : IDisposable, IVelroTorEvents
    {
        public NotifierFixture()
        {
            Console.WriteLine("XX fixture " + DateTime.Now);
            Service = new ServiceFixture();
            Console.WriteLine("XX service " + DateTime.Now);
            Client = Service.Client<IVelroTor>(this, "velrotorservice");
            Port = Regex.Match(File.ReadAllText(Path.Combine(Service.Root, "App", "WDSyncService.exe.config")), "VelroTorServicePort\" value=\"(\\d+)").Groups[1].Value;
            Notifier = NotifierDriver.Create(Service.Root, new Dictionary<string, string> { { "VelroTorServicePort", Port }, { "UpdateServer.LatestVersion", "9.9.9" } });
            Console.WriteLine("XX driver " + DateTime.Now);
            MenuFixture.Until(() => Notifier.Connected(), "the notifier's subscription");
            Console.WriteLine("XX connected " + DateTime.Now);
        }

        public ServiceFixture Service { get; private set; }
        public IVelroTor Client { get; private set; }
        public string Port { get; private set; }
        public NotifierDriver Notifier { get; private set; }

        public void Dispose()
        {
            Console.WriteLine("XX dispose " + DateTime.Now);
            Notifier.Dispose();
            Console.WriteLine("XX disposed notifier " + DateTime.Now);
            Service.Dispose();
            Console.WriteLine("XX disposed " + DateTime.Now);
        }

        public void OnDevicesChanged() { }
        public void OnSyncPairsChanged() { }
        public void OnConflicts(uint count) { }
        public void OnPing() { }
    }

    public class NotifierTests : IClassFixture<NotifierFixture>
    {
        private readonly NotifierFixture fixture;
        private readonly ITestOutputHelper output;

        public NotifierTests(NotifierFixture fixture, ITestOutputHelper output)
        {
            this.fixture = fixture;
            this.output = output;
        }

        [Fact]
        public void Explore2()
        {
            var w = System.Diagnostics.Stopwatch.StartNew();
            fixture.Notifier.CheckForUpdate();
            Console.WriteLine("XX update " + w.Elapsed);
            fixture.Notifier.Deliver("ERROR", "t", "d", false);
            Console.WriteLine("XX error " + w.Elapsed);
            fixture.Notifier.Deliver("INFO", "t", "d", true);
            fixture.Notifier.Deliver("CONFLICT", "t", "d", true);
            Console.WriteLine("XX delivered " + w.Elapsed);
            output.WriteLine(fixture.Notifier.Locale + " " + string.Join(",", fixture.Notifier.SupportedLocales()));
            foreach (var s in fixture.Notifier.Shown()) output.WriteLine(s);
        }

        [Fact]
        public void Explore()
        {
            string root = fixture.Service.Root;
            var pairs = new[] { Path.Combine(root, "One") + "/", Path.Combine(root, "Two") + "/" };
            foreach (var p in pairs) Directory.CreateDirectory(p);
            File.WriteAllText(Path.Combine(pairs[0], "a.txt"), "local");
            var device = fixture.Service.Device();
            device.SyncPairs = pairs.Select(x => new SyncPair { LocalDisplayPath = x, LocalPath = x, RemotePath = "Public/" + Path.GetFileName(x.TrimEnd('/')), CanDelete = true }).ToList();
            fixture.Client.AddSyncDevice(device, "alice", "secret");
            Thread.Sleep(8000);
            fixture.Client.Pause();
            Thread.Sleep(2000);
            File.WriteAllText(Path.Combine(pairs[0], "a.txt"), "local2");
            var nasfile = Directory.GetFiles(Path.Combine(root, "nas"), "a.txt", SearchOption.AllDirectories);
            output.WriteLine("nas: " + string.Join(",", nasfile));
            foreach (var f in nasfile) File.WriteAllText(f, "remote2");
            Directory.Delete(pairs[1], true);
            fixture.Client.Resume();
            Thread.Sleep(15000);
            foreach (var s in fixture.Notifier.Shown()) output.WriteLine(s);
        }
    }
}
