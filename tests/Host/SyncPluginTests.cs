using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Text.RegularExpressions;
using System.Threading;
using ExampleHost;
using VelroTor.SyncService;
using VelroTorDataContracts;
using WDAppPlugin;
using Xunit;

namespace VelroTor.Tests.Host
{
    /// <summary>
    /// The app-manager plug-in (WDSyncPlugin), loaded as the example host loads it from a copy of its
    /// folder whose App/WDSyncService.exe.config names a free port.
    /// </summary>
    public class SyncPluginTests : IDisposable
    {
        private class Events : IVelroTorEvents
        {
            public void OnDevicesChanged() { }
            public void OnSyncPairsChanged() { }
            public void OnConflicts(uint count) { }
            public void OnPing() { }
        }

        private readonly string root = Path.Combine(Path.GetTempPath(), "host-" + Guid.NewGuid().ToString("N"));
        private readonly string serviceExe;
        private readonly int port;

        public SyncPluginTests()
        {
            VelroTor.Tests.Service.ServiceFixture.CopyOutput("WDSyncPlugin", root);
            serviceExe = Path.Combine(root, "App", "WDSyncService.exe");
            port = VelroTor.Tests.Service.ServiceFixture.FreePorts(3);
            string config = serviceExe + ".config";
            // Only the service port in the copied config changes, so this test's service listens
            // on a free port.
            File.WriteAllText(config, Regex.Replace(File.ReadAllText(config), "key=\"VelroTorServicePort\" value=\"\\d+\"", "key=\"VelroTorServicePort\" value=\"" + port + "\""));
        }

        [Fact]
        public void StartRunsTheServiceAgainWhenItEndsUntilStop()
        {
            var messages = new BlockingCollection<string[]>();
            var pipe = new AppManagerPipe();
            // Subscribed and started before the plug-in loads, so no message from the plug-in is
            // missed.
            pipe.MessageReceived += messages.Add;
            pipe.Start();
            IAppPlugin plugin = PluginLoader.LoadAppPlugins(new[] { root }).Single();

            plugin.Start();
            int first = WaitForService();
            var menu = VelroTor.Tests.Menu.MenuDriver.Create(AppDomain.CurrentDomain.BaseDirectory, new System.Collections.Generic.Dictionary<string, string> { { "VelroTorServicePort", port.ToString() } });
            VelroTor.Tests.Menu.MenuFixture.Until(menu.Pinged, "the menu's ping");
            // Killing the service must make the plug-in send ResetBusy and start another process.
            System.Diagnostics.Process.GetProcessById(first).Kill();

            Assert.True(WaitForResetBusy(messages));
            int second = WaitForService();
            Assert.NotEqual(first, second);
            // A second Start while the restarted service runs starts no other loop.
            plugin.Start();
            Thread.Sleep(2000);
            // Exactly the restarted process runs; a second loop would show a second one.
            Assert.Equal(new[] { second }, ServiceProcesses());
            // The menu's channel to the killed service fails in seconds, and its next one reaches the new service.
            var watch = System.Diagnostics.Stopwatch.StartNew();
            VelroTor.Tests.Menu.MenuFixture.Until(menu.Pinged, "the menu's ping of the new service");
            Assert.InRange(watch.Elapsed.TotalSeconds, 0, 15);
            menu.Dispose();

            plugin.Stop();
            ((IDisposable)plugin).Dispose();
            // Stop ends the service and sends ResetBusy again.
            Assert.True(WaitForResetBusy(messages));
            Thread.Sleep(1000);
            // After Stop no copy of the service may be left running.
            Assert.Empty(ServiceProcesses());
        }

        public void Dispose()
        {
            // Kills whatever service processes are left, so a failed test does not leave them
            // running. A delete that fails while files are still held is ignored.
            foreach (int id in ServiceProcesses())
            {
                System.Diagnostics.Process.GetProcessById(id).Kill();
            }
            try
            {
                Directory.Delete(root, true);
            }
            catch (IOException)
            {
            }
        }

        /// <summary>
        /// Waits for the plug-in's ResetBusy; a syncing service also sends other messages.
        /// </summary>
        private static bool WaitForResetBusy(BlockingCollection<string[]> messages)
        {
            string[] message;
            // The 30-second limit applies to each wait, so other messages keep the loop going. It
            // gives false only after 30 seconds with no message at all.
            while (messages.TryTake(out message, 30000))
            {
                if (message.SequenceEqual(new[] { "DALMEVIA App Manager", "ResetBusy", "DALMEVIA Sync" }))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Waits until one service process runs and answers Ping over WCF; gives its id.
        /// </summary>
        private int WaitForService()
        {
            // The endpoint's usual address, with only the port changed to this test's.
            Uri address = new UriBuilder(ServiceEndpoint.GetAddress("velrotorservice")) { Port = port }.Uri;
            // 60 tries 500 ms apart: about 30 seconds, plus the time spent in Ping.
            for (int i = 0; i < 60; i++)
            {
                int[] ids = ServiceProcesses();
                // Pings only while exactly one process runs; with none or with two it keeps
                // waiting.
                if (ids.Length == 1)
                {
                    var factory = new DuplexChannelFactory<IVelroTor>(new InstanceContext(new Events()), ServiceEndpoint.CreateBinding(), new EndpointAddress(address));
                    try
                    {
                        IVelroTor channel = factory.CreateChannel();
                        channel.Ping();
                        return ids[0];
                    }
                    catch (Exception)
                    {
                        // Not listening yet (Mono's CreateChannel throws SocketException).
                    }
                    finally
                    {
                        // Abort, unlike Close, does not throw on a faulted channel, and runs
                        // whether or not Ping worked.
                        factory.Abort();
                    }
                }
                Thread.Sleep(500);
            }
            throw new TimeoutException("WDSyncService.exe did not answer.");
        }

        /// <summary>
        /// The processes running the copy's service (Mono runs it as "mono ...WDSyncService.exe").
        /// </summary>
        private int[] ServiceProcesses()
        {
            // Reads Linux /proc: numeric folders are process ids, and cmdline holds the arguments,
            // so the exe's full path matches under Mono too. A process that ends mid-read is
            // skipped.
            return Directory.GetDirectories("/proc").Select(Path.GetFileName).Where(d => d.All(char.IsDigit)).Where(d =>
            {
                try
                {
                    return File.ReadAllText(Path.Combine("/proc", d, "cmdline")).Contains(serviceExe);
                }
                catch (Exception)
                {
                    return false;
                }
            }).Select(Int32.Parse).ToArray();
        }
    }
}
