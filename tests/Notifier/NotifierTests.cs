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

namespace VelroTor.Tests.Notifier
{
    /// <summary>
    /// The service with the NAS stand-in and its sync device, and the notifier plug-in at its port.
    /// </summary>
    public class NotifierFixture : IDisposable
    {
        public NotifierFixture()
        {
            Service = new ServiceFixture();
            // The fixture's client must be the service's first; see the note below.
            Client = Service.Client<IVelroTor>(new Callbacks(), "velrotorservice");
            // The fixture's client is the service's first: under Mono a first client from the
            // plug-in's domain waits until another one comes.
            Service.SyncDevice(Client);
            Local = Service.LocalFolder;
            Share = Path.Combine(Service.Root, "nas", "shares", "Public", "sync") + Path.DirectorySeparatorChar;
            Port = Service.ServicePort.ToString();
            Notifier = NotifierDriver.Create(Service.Root, new Dictionary<string, string> { { "VelroTorServicePort", Port }, { UpdateServerSetting.Key, "9.9.9" } });
            // Tests start only once the notifier has subscribed to the service.
            MenuFixture.Until(() => Notifier.Started(true), "the notifier's subscription");
        }

        public ServiceFixture Service { get; private set; }

        public IVelroTor Client { get; private set; }

        public string Local { get; private set; }

        public string Share { get; private set; }

        public string Port { get; private set; }

        public NotifierDriver Notifier { get; private set; }

        /// <summary>
        /// Makes the service raise a sync error: a local file whose name is too long to sync.
        /// </summary>
        public string RaiseError()
        {
            // 32 hex digits, 180 'n' and ".txt" make 216 characters, above the 200 the error text
            // names; the Guid keeps each name unique.
            string name = Guid.NewGuid().ToString("N") + new string('n', 180) + ".txt";
            Directory.CreateDirectory(Local);
            // Local is joined by plain concatenation, so it ends in a separator.
            File.WriteAllText(Local + name, "long");
            return name;
        }

        /// <summary>
        /// Waits for a notification that starts with the text, and gives it.
        /// </summary>
        public string Shown(string start)
        {
            MenuFixture.Until(() => Notifier.Shown().Any(x => x.StartsWith(start)), start);
            // The first notification with the given start is returned; unique names keep tests
            // from picking up each other's.
            return Notifier.Shown().First(x => x.StartsWith(start));
        }

        public void Dispose()
        {
            Notifier.Dispose();
            Service.Dispose();
        }
    }

    /// <summary>
    /// The notifier plug-in turns the service's notifications and the update check into
    /// the host's notifications, with their actions, and keeps its locale.
    /// </summary>
    public class NotifierTests : IClassFixture<NotifierFixture>
    {
        private readonly NotifierFixture fixture;

        public NotifierTests(NotifierFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void SyncErrorInfoAndConflictReachTheHost()
        {
            string name = fixture.RaiseError();
            string text = name + " is not synced: names are limited to 200 characters.";
            // The fields are '|'-separated; the fourth is "True" while desktop notifications are
            // on, and the last holds the title and text joined by a blank line.
            Assert.Equal("ERROR|" + name + "|" + text + "|True|Info|" + name + "\r\n\r\n" + text, fixture.Shown("ERROR|" + name + "|"));

            // Written 60 s in the past so the synced copy's time differs from both later writes.
            Write(fixture.Local + "both.txt", "both", -60);
            MenuFixture.Until(() => File.Exists(fixture.Share + "both.txt"), "both.txt synced");
            fixture.Client.Pause();
            MenuFixture.Until(() => fixture.Client.IsPaused, "paused");
            Thread.Sleep(2000);
            // While paused both sides change, with times 10 s and 20 s ahead, so on resume each
            // differs from the synced state.
            Write(fixture.Local + "both.txt", "local side", 10);
            Write(fixture.Share + "both.txt", "share side", 20);
            fixture.Client.Resume();
            Assert.Matches(@"^CONFLICT\|MyCloudStandIn\|both.txt was changed on both sides; the other version is kept as both \(Conflict-.*\).txt.\|True\|View\|", fixture.Shown("CONFLICT|"));

            // Deleting the local sync folder makes the service set both sync folders up again and
            // say so.
            Directory.Delete(fixture.Local, true);
            Assert.StartsWith("INFO|local|The sync folders " + fixture.Local + " and MyCloudStandIn/Public/sync were missing and are set up again.|True|Info|", fixture.Shown("INFO|"));
        }

        [Fact]
        public void UpdateAvailableGivesSoftwareUpdate()
        {
            fixture.Notifier.CheckForUpdate();
            Assert.Equal("SOFTWAREUPDATE|Software Update|A new version of DALMEVIA Sync (9.9.9) is available.|True|Update|Software Update\r\n\r\nA new version of DALMEVIA Sync (9.9.9) is available.",
                fixture.Shown("SOFTWAREUPDATE|"));
            fixture.Notifier.DoAction("SOFTWAREUPDATE|");
            // The installed version named here is 1.0.0, against the 9.9.9 on offer.
            Assert.Contains("DALMEVIA Sync: version 9.9.9 is available (installed: 1.0.0).", fixture.Notifier.Output());
        }

        [Fact]
        public void LocaleSetThenGet()
        {
            Assert.Contains("en-US", fixture.Notifier.SupportedLocales());
            fixture.Notifier.Locale = "fr-FR";
            try
            {
                Assert.Equal("fr-FR", fixture.Notifier.Locale);
            }
            finally
            {
                // The fixture is shared, so the locale goes back to en-US whatever the assert
                // does.
                fixture.Notifier.Locale = "en-US";
            }
        }

        [Fact]
        public void ShowDesktopNotificationsOffHidesThem()
        {
            SetShowDesktopNotifications(false);
            try
            {
                string name = fixture.RaiseError();
                // With the setting off, the notification is still reported, with "False" in its
                // show field.
                Assert.Contains("|False|", fixture.Shown("ERROR|" + name + "|"));
            }
            finally
            {
                SetShowDesktopNotifications(true);
            }
        }

        [Fact]
        public void FailedSettingsReadDoesNotEndNotifications()
        {
            // Out of the service's reach the update check cannot read the user's settings: its
            // notification is still shown, and the plug-in goes on pinging for the service.
            NotifierDriver offline = NotifierDriver.Create(fixture.Service.Root, new Dictionary<string, string> { { "VelroTorServicePort", "1" }, { UpdateServerSetting.Key, "9.9.9" } });
            try
            {
                MenuFixture.Until(() => offline.Started(false), "the notifier's start");
                offline.CheckForUpdate();
                Assert.Contains("|True|", offline.Shown().First(x => x.StartsWith("SOFTWAREUPDATE|")));
                int pings = Pings(offline);
                // Only a ping counted after the failed read shows the plug-in went on.
                MenuFixture.Until(() => Pings(offline) > pings, "a ping after the failed read");
            }
            finally
            {
                offline.Dispose();
            }
        }

        private static int Pings(NotifierDriver notifier)
        {
            return Regex.Matches(notifier.Output(), "WDNotifyVelroTor Pinging").Count;
        }

        private void SetShowDesktopNotifications(bool show)
        {
            // The settings are read, changed and written back as a whole through the client.
            UserPreferences settings = fixture.Client.UserSettings;
            settings.ShowDesktopNotifications = show;
            fixture.Client.UserSettings = settings;
        }

        private static void Write(string path, string text, int seconds)
        {
            File.WriteAllText(path, text);
            // The write time is set relative to now, in seconds; negative values put it in the
            // past.
            File.SetLastWriteTimeUtc(path, DateTime.UtcNow.AddSeconds(seconds));
        }
    }
}
