using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using VelroTor.SyncService;
using VelroTor.Tests.Service;
using Xunit;

namespace VelroTor.Tests.Ui
{
    /// <summary>
    /// Sharing files by e-mail link: WDSyncUI's SendEmailRequest, run as the share window runs it
    /// (in an application domain whose config names the test service's port), against
    /// WDSyncService.exe with the NAS stand-in synced and the stand-in's portal.
    /// </summary>
    public class SendEmailRequestTests : IClassFixture<ServiceFixture>
    {
        private readonly ServiceFixture fixture;
        private readonly IVelroTor client;

        public SendEmailRequestTests(ServiceFixture fixture)
        {
            this.fixture = fixture;
            client = fixture.Client<IVelroTor>(new Callbacks(), "velrotorservice");
        }

        [Fact]
        public void FilesAreSharedAsLinksByEmailToEachRecipient()
        {
            string[] files = Synced("a.txt", "b.txt");
            client.WD2goSubscribe(fixture.Device(), "alice@example.com");
            int before = Portal().Length;

            Driver().Send("bob@example.com; carol@example.com", "hello", files);

            // Only this test's posts: the class's other test may have shared through the same portal first.
            string[] log = Portal().Skip(before).ToArray();
            string shareEvent = log.Single(x => x.Contains("\tapi/1.0/rest/share_event\t"));
            Match share = Regex.Match(shareEvent, "\"path\":\"\\\\/(\\w+)\\\\/\\?hmac=(\\w+)\"");
            Assert.Equal("a.txt", Download(string.Format("{0}api/download?path=/{1}/a.txt&token={2}", fixture.Nas.Settings.BaseUrl, share.Groups[1].Value, share.Groups[2].Value)));
            string[] emails = log.Where(x => x.Contains("\tapi/1.0/rest/email?")).ToArray();
            Assert.Equal(new[] { "bob@example.com", "carol@example.com" }, emails.Select(x => Regex.Match(x, "\"to\":\"([^\"]+)\"").Groups[1].Value));
            Assert.All(emails, x => Assert.Contains("name%3D" + share.Groups[1].Value, x));
            Assert.Equal(new[] { "a.txt", "b.txt" }, new[] { 1, 2 }.Select(i => Download(Uri.UnescapeDataString(Regex.Match(emails[1], "REQUESTOR_URL_CONTENT_" + i + "=([^&\t]+)").Groups[1].Value))));
        }

        [Fact]
        public void EmptyRecipientListSendsNoEmail()
        {
            string[] files = Synced("c.txt");
            int before = Portal().Length;

            Driver().Send(" ;, ", "hello", files);

            // The share is made before the recipients are read.
            Assert.Contains("\tapi/1.0/rest/share_event\t", Portal().Skip(before).Single());
        }

        /// <summary>
        /// Files in the sync pair's local folder, each holding its name, once the service has
        /// copied them to the stand-in.
        /// </summary>
        private string[] Synced(params string[] names)
        {
            // Under Mono's WCF the service has been seen to leave a session that opens just after
            // another one closed (the class's other test's send) waiting for good: a pause keeps
            // them apart.
            Thread.Sleep(3000);
            fixture.SyncDevice(client);
            Directory.CreateDirectory(fixture.LocalFolder);
            string share = Path.Combine(fixture.Nas.Settings.DataFolder, "shares", "Public", "sync");
            foreach (string name in names)
            {
                File.WriteAllText(fixture.LocalFolder + name, name);
            }
            Assert.True(SpinWait.SpinUntil(() => names.All(x => File.Exists(Path.Combine(share, x))), 60000));
            return names.Select(x => fixture.LocalFolder + x).ToArray();
        }

        private string[] Portal()
        {
            string log = Path.Combine(fixture.Nas.Settings.DataFolder, "portal.log");
            return File.Exists(log) ? File.ReadAllLines(log) : new string[0];
        }

        private static string Download(string url)
        {
            using (WebClient web = new WebClient())
            {
                return web.DownloadString(url);
            }
        }

        private ShareDriver Driver()
        {
            int port = fixture.ServicePort;
            string file = Path.Combine(fixture.Root, "ui.config");
            File.WriteAllText(file, "<configuration><appSettings><add key=\"VelroTorServicePort\" value=\"" + port + "\" /></appSettings></configuration>");
            AppDomain domain = AppDomain.CreateDomain("WDSyncUI", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = file });
            return (ShareDriver)domain.CreateInstanceAndUnwrap(typeof(ShareDriver).Assembly.FullName, typeof(ShareDriver).FullName);
        }
    }

    /// <summary>
    /// Calls WDSyncUI.exe's SendEmailRequest (internal to it) in its own domain; the stand-in's
    /// self-signed certificate of its https address is trusted there.
    /// </summary>
    public class ShareDriver : MarshalByRefObject
    {
        public ShareDriver()
        {
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => true;
        }

        public void Send(string recipients, string message, string[] items)
        {
            Type type = Type.GetType("WDSyncUI.SendEmailRequest, WDSyncUI", true);
            object request = Activator.CreateInstance(type, recipients, Path.GetFileName(items[0]), message, items);
            try
            {
                type.GetMethod("Send").Invoke(request, null);
            }
            catch (System.Reflection.TargetInvocationException ex)
            {
                throw new InvalidOperationException(ex.InnerException.ToString());
            }
        }
    }
}
