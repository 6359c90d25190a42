using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using VelroTor.SyncService;
using VelroTor.Tests.Service;
using VelroTorDataContracts.SyncInfo;
using Xunit;

namespace VelroTor.Tests.Menu
{
    /// <summary>
    /// The service with the NAS stand-in, and the menu plug-in at its port, in a copy of the test
    /// output whose App\WDSyncUI.exe, browser and xdg-open (first on PATH) record their arguments.
    /// </summary>
    public class MenuFixture : IDisposable, IVelroTorEvents
    {
        public MenuFixture() : this(false)
        {
        }

        protected MenuFixture(bool withDevice)
        {
            Service = new ServiceFixture();
            Folder = Path.Combine(Service.Root, "menu");
            // The whole test output is copied so the menu runs with its files beside it; the
            // recorders written next replace copied files of the same name.
            foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*", SearchOption.AllDirectories))
            {
                // The leading '/' is trimmed because Path.Combine would give only a rooted second
                // part and drop Folder.
                string target = Path.Combine(Folder, file.Substring(AppDomain.CurrentDomain.BaseDirectory.Length).TrimStart('/'));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            Recorder("App/WDSyncUI.exe");
            Recorder("browser");
            Recorder("bin/xdg-open");
            // bin goes first on the ':'-separated PATH so the menu's xdg-open resolves to the
            // recorder; only processes started after this see it.
            Environment.SetEnvironmentVariable("PATH", Path.Combine(Folder, "bin") + ":" + Environment.GetEnvironmentVariable("PATH"));
            // Pairs end in "/", as the menu lists them and as the recorded xdg-open arguments are
            // matched.
            Pairs = new[] { Path.Combine(Service.Root, "One") + "/", Path.Combine(Service.Root, "Two") + "/" };
            if (withDevice)
            {
                // Made only to be used at once: Mono's service takes no other connection while
                // a client's channel is made and not yet used.
                Client = Service.Client<IVelroTor>(this, "velrotorservice");
                var device = Service.Device();
                device.SyncPairs = Pairs.Select(x => new SyncPair { LocalDisplayPath = x, LocalPath = x, RemotePath = "Public/" + Path.GetFileName(x.TrimEnd('/')), CanDelete = true }).ToList();
                Client.AddSyncDevice(device, "alice", "secret");
            }
            // The update setting makes 9.9.9 the version on offer, which the update tests expect
            // in the output.
            Menu = MenuDriver.Create(Folder, new Dictionary<string, string> { { "VelroTorServicePort", Service.ServicePort.ToString() }, { UpdateServerSetting.Key, "9.9.9" } });
        }

        public ServiceFixture Service { get; private set; }

        public IVelroTor Client { get; private set; }

        public string Folder { get; private set; }

        public string[] Pairs { get; private set; }

        public MenuDriver Menu { get; private set; }

        /// <summary>
        /// The arguments each recorder was started with, a line a start.
        /// </summary>
        public string Recorded
        {
            // Empty until a recorder has run.
            get { return File.Exists(Path.Combine(Folder, "recorded")) ? File.ReadAllText(Path.Combine(Folder, "recorded")) : string.Empty; }
        }

        /// <summary>
        /// Waits up to a minute for the condition.
        /// </summary>
        public static void Until(Func<bool> condition, string what)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromMinutes(1), "timed out: " + what);
                Thread.Sleep(250);
            }
        }

        public void Dispose()
        {
            // The menu is stopped before the service whose port it was given.
            Menu.Dispose();
            Service.Dispose();
        }

        private void Recorder(string name)
        {
            string path = Path.Combine(Folder, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // Each start appends its script's name and arguments, e.g. "xdg-open /…/One/", as one
            // line to the shared "recorded" file.
            File.WriteAllText(path, "#!/bin/sh\necho \"$(basename \"$0\") $*\" >> \"" + Path.Combine(Folder, "recorded") + "\"\n");
            // The script must be executable before anything starts it, hence the wait.
            Process.Start(new ProcessStartInfo("chmod", "+x \"" + path + "\"") { UseShellExecute = false }).WaitForExit();
        }

        /// <summary>
        /// The fixture is only the client's callback target; the events are ignored.
        /// </summary>
        public void OnDevicesChanged()
        {
        }

        public void OnSyncPairsChanged()
        {
        }

        public void OnConflicts(uint count)
        {
        }

        public void OnPing()
        {
        }
    }

    public class DeviceMenuFixture : MenuFixture
    {
        public DeviceMenuFixture() : base(true)
        {
        }
    }

    public class MenuWithDeviceTests : IClassFixture<DeviceMenuFixture>
    {
        private readonly DeviceMenuFixture fixture;

        public MenuWithDeviceTests(DeviceMenuFixture fixture)
        {
            this.fixture = fixture;
            // xUnit builds this class for each test, so every test first waits for the single
            // device entry and the notification channel.
            MenuFixture.Until(() => fixture.Menu.Devices().Length == 1 && fixture.Menu.Listening(), "the device's entry and the notification channel");
        }

        [Fact]
        public void OpenSyncFolderListsAndOpensBothPairs()
        {
            Assert.Equal(fixture.Pairs, fixture.Menu.Children("Open Sync Folder"));
            fixture.Menu.RunChildren("Open Sync Folder");
            // The trailing newline makes the whole argument match, not just a path that another
            // path starts with.
            MenuFixture.Until(() => fixture.Pairs.All(x => fixture.Recorded.Contains("xdg-open " + x + "\n")), "xdg-open of both pairs");
        }

        [Fact]
        public void DefaultActionOpensTheFirstPair()
        {
            fixture.Menu.DefaultAction();
            MenuFixture.Until(() => fixture.Recorded.Contains("xdg-open " + fixture.Pairs[0] + "\n"), "xdg-open of the first pair");
        }

        [Fact]
        public void PauseThenResume()
        {
            fixture.Menu.Run("Pause Syncing");
            Assert.True(fixture.Client.IsPaused);
            Assert.Contains("Resume Syncing", fixture.Menu.Visible());
            Assert.DoesNotContain("Pause Syncing", fixture.Menu.Visible());
            fixture.Menu.Run("Resume Syncing");
            Assert.False(fixture.Client.IsPaused);
            Assert.Contains("Pause Syncing", fixture.Menu.Visible());
        }

        [Fact]
        public void SyncedFileShowsWithStatusSharesAndOpens()
        {
            string file = Path.Combine(fixture.Pairs[0], "report.txt");
            File.WriteAllText(file, "synced");
            MenuFixture.Until(() => fixture.Menu.Devices()[0].Contains(file), "the synced file among the recent files");
            // The first line of the device's entry turns from its name into its status.
            MenuFixture.Until(() => fixture.Menu.Devices()[0][0] != fixture.Service.Nas.Settings.Name, "the device's status line in place of its name");
            fixture.Menu.ShareAndOpen(file);
            MenuFixture.Until(() => fixture.Recorded.Contains("WDSyncUI.exe -share " + file), "WDSyncUI.exe -share");
            MenuFixture.Until(() => fixture.Recorded.Contains("xdg-open " + file + "\n"), "xdg-open of the file");
        }

        [Fact]
        public void CommandsStartWDSyncUI()
        {
            fixture.Menu.Run("Preferences...");
            fixture.Menu.Run("Configure DALMEVIA Sync...");
            // The label holds the conflict count, zero here.
            fixture.Menu.Run("Resolve Conflicts (0)");
            MenuFixture.Until(() => new[] { "-preferences", "-configure", "-conflicts" }.All(x => fixture.Recorded.Contains("WDSyncUI.exe " + x)), "WDSyncUI.exe's three starts");
        }

        [Fact]
        public void HelpOpensTheHelpPageInTheBrowser()
        {
            // Mono's registry is pointed into the fixture's folder before the browser is set.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(fixture.Folder, "registry"));
            fixture.Menu.SetBrowser(Path.Combine(fixture.Folder, "browser"));
            fixture.Menu.Run("Help");
            MenuFixture.Until(() => fixture.Recorded.Contains("browser file:///"), "the browser");
            Assert.Contains("Locale/WD Sync/en-US/WDSyncLearningCenter.html", fixture.Recorded);
        }

        [Fact]
        public void UpdateShowsOnceAvailableAndPresentsIt()
        {
            MenuFixture.Until(() => fixture.Menu.Visible().Contains("Update DALMEVIA Sync..."), "the update item");
            fixture.Menu.Run("Update DALMEVIA Sync...");
            Assert.Contains("version 9.9.9 is available", fixture.Menu.Output());
            MenuFixture.Until(() => !fixture.Menu.Visible().Contains("Update DALMEVIA Sync..."), "the update item hidden");
        }

        [Fact]
        public void DeviceListedBeforeTheShownOneTakesOneEntry()
        {
            string config = Path.Combine(fixture.Service.DataFolder, "DALMEVIA Sync", "SyncInfo.config");
            string text = File.ReadAllText(config);
            string device = Regex.Match(text, "<device .*?</device>", RegexOptions.Singleline).Value;
            // A copy of the device element, with another serial number, goes before the shown
            // device's element.
            File.WriteAllText(config, text.Replace(device, device.Replace(fixture.Service.Nas.Settings.SerialNumber, "OTHER0001") + device));
            try
            {
                MenuFixture.Until(() => fixture.Menu.Devices().Length > 1, "the new device's entry");
                Assert.Equal(2, fixture.Menu.Devices().Length);
            }
            finally
            {
                // The fixture is shared by the class's tests, so the config is put back and the
                // single entry waited for.
                File.WriteAllText(config, text);
                MenuFixture.Until(() => fixture.Menu.Devices().Length == 1, "the new device's entry gone");
            }
        }

        [Fact]
        public void PausedServiceShowsResume()
        {
            // Paused from the service's side, not the menu; resumed in finally because the fixture
            // is shared.
            fixture.Client.Pause();
            try
            {
                MenuFixture.Until(() => fixture.Menu.Visible().Contains("Resume Syncing"), "Resume after the service paused");
                Assert.DoesNotContain("Pause Syncing", fixture.Menu.Visible());
            }
            finally
            {
                fixture.Client.Resume();
            }
        }
    }

    public class MenuWithoutDeviceTests : IClassFixture<MenuFixture>
    {
        private readonly MenuFixture fixture;

        public MenuWithoutDeviceTests(MenuFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void NoDevicesShowsConfigureOnly()
        {
            MenuFixture.Until(() => fixture.Menu.Visible().Contains("Configure DALMEVIA Sync..."), "Configure");
            // Without a device, only these three items show, in this order.
            Assert.Equal(new[] { "Configure DALMEVIA Sync...", "Preferences...", "Help" }, fixture.Menu.Visible());
            Assert.Empty(fixture.Menu.Devices());
        }
    }
}
