using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Text.RegularExpressions;
using NasStandIn;
using VelroTorDataContracts;
using VelroTorDataContracts.DeviceInfo;
using VelroTorDataContracts.SyncInfo;
using VelroTor.SyncService;

namespace VelroTor.Tests.Service
{
    /// <summary>
    /// Starts the NAS stand-in and WDSyncService.exe (a copy of VelroTor's build output, as the
    /// README's command starts it) on free ports, with the user's data in a temporary folder, and
    /// makes clients of its three services.
    /// </summary>
    public class ServiceFixture : IDisposable
    {
        public const string DeviceType = "urn:schemas-wd-com:device:WdNAS-DEV_0064:1";

        private readonly Process service;

        public ServiceFixture()
        {
            Root = Path.Combine(Path.GetTempPath(), "svc-" + Guid.NewGuid().ToString("N"));
            Nas = new NasServer(NasSettings.Load(new[] { "Port=" + FreePorts(1), "HttpsPort=" + FreePorts(1), "DataFolder=" + Path.Combine(Root, "nas"), "Users=admin:admin:Administrator:admin;alice:secret:Alice:user", "Accounts=alice@example.com:secret" }));
            Nas.Start();

            string app = Path.Combine(Root, "App");
            CopyOutput("VelroTor", app);
            ServicePort = FreePorts(3);
            string config = Path.Combine(app, "WDSyncService.exe.config");
            string text = File.ReadAllText(config);
            text = Regex.Replace(text, "key=\"VelroTorServicePort\" value=\"\\d+\"", "key=\"VelroTorServicePort\" value=\"" + ServicePort + "\"");
            text = text.Replace("http://127.0.0.1:8080/", Nas.Settings.BaseUrl);
            File.WriteAllText(config, text);

            ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + Path.Combine(app, "WDSyncService.exe") + "\"");
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            psi.RedirectStandardInput = true;
            psi.RedirectStandardError = true;
            psi.EnvironmentVariables["XDG_DATA_HOME"] = DataFolder;
            service = Process.Start(psi);
            string line;
            while ((line = service.StandardOutput.ReadLine()) != null && !line.StartsWith("WDSyncService started"))
            {
            }
            if (line == null)
            {
                throw new InvalidOperationException("WDSyncService did not start.");
            }
            // The service goes on writing to its console; reading it keeps the pipe from filling.
            new System.Threading.Thread(() => Drain(service.StandardOutput)) { IsBackground = true }.Start();
            new System.Threading.Thread(() => Drain(service.StandardError)) { IsBackground = true }.Start();
        }

        public string Root { get; private set; }

        public NasServer Nas { get; private set; }

        /// <summary>
        /// The velrotorservice port written into the service's config; the next two are the others'.
        /// </summary>
        public int ServicePort { get; private set; }

        /// <summary>
        /// The service's local application data (SyncInfo.config is in DALMEVIA Sync under it).
        /// </summary>
        public string DataFolder
        {
            get { return Path.Combine(Root, "data"); }
        }

        /// <summary>
        /// The stand-in as a client names it, logged in as its user alice.
        /// </summary>
        public VelroTorDevice Device(string password = "secret", Uri url = null)
        {
            return new VelroTorDevice
            {
                ID = Nas.Settings.SerialNumber,
                SerialNumber = Nas.Settings.SerialNumber,
                Name = Nas.Settings.Name,
                Url = url ?? new Uri(Nas.Settings.BaseUrl),
                Type = new DeviceType { LocalDiscoverType = DeviceType },
                User = new User { UserName = "alice" },
                DeviceUser = new DeviceUser { User = "alice", Password = password },
            };
        }

        /// <summary>
        /// The local folder of the sync pair that AddSyncDevice gives the stand-in.
        /// </summary>
        public string LocalFolder
        {
            get { return Path.Combine(Root, "local") + Path.DirectorySeparatorChar; }
        }

        /// <summary>
        /// Adds the stand-in as a sync device once, its pair the local folder and Public/sync,
        /// and gives it as the service now knows it.
        /// </summary>
        public VelroTorDevice SyncDevice(IVelroTor client)
        {
            lock (this)
            {
                if (!client.GlobalSettings.SyncDevices.Any())
                {
                    VelroTorDevice device = Device();
                    device.SyncPairs = new List<SyncPair> { new SyncPair { LocalDisplayPath = LocalFolder, LocalPath = LocalFolder, RemotePath = "Public/sync" } };
                    client.AddSyncDevice(device, "admin", "admin");
                }
                return client.GlobalSettings.SyncDevices.Single();
            }
        }

        /// <summary>
        /// A duplex client of one of the services, at its address with the test's port.
        /// </summary>
        public T Client<T>(object callback, string serviceName)
        {
            return new DuplexChannelFactory<T>(new InstanceContext(callback), ServiceEndpoint.CreateBinding(), Address(serviceName)).CreateChannel();
        }

        /// <summary>
        /// A service's address with the test's port.
        /// </summary>
        public EndpointAddress Address(string serviceName)
        {
            Uri address = ServiceEndpoint.GetAddress(serviceName);
            return new EndpointAddress(new UriBuilder(address) { Port = address.Port - ServiceEndpoint.DefaultPort + ServicePort }.Uri);
        }

        public void Dispose()
        {
            try
            {
                service.Kill();
                service.WaitForExit(10000);
            }
            catch (InvalidOperationException)
            {
            }
            Nas.Dispose();
            try
            {
                Directory.Delete(Root, true);
            }
            catch (IOException)
            {
            }
        }

        private static void Drain(StreamReader reader)
        {
            try
            {
                reader.ReadToEnd();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Copies a part's build output (e.g. VelroTor's) into a folder.
        /// </summary>
        internal static void CopyOutput(string part, string folder)
        {
            string built = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", part, "bin", "Debug"));
            foreach (string file in Directory.GetFiles(built, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(folder, file.Substring(built.Length).TrimStart(Path.DirectorySeparatorChar));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
        }

        /// <summary>
        /// The first of count consecutive free local ports.
        /// </summary>
        internal static int FreePorts(int count)
        {
            Random random = new Random();
            while (true)
            {
                int first = random.Next(20000, 40000);
                List<TcpListener> listeners = new List<TcpListener>();
                try
                {
                    for (int i = 0; i < count; i++)
                    {
                        TcpListener listener = new TcpListener(IPAddress.Loopback, first + i);
                        listener.Start();
                        listeners.Add(listener);
                    }
                    return first;
                }
                catch (SocketException)
                {
                }
                finally
                {
                    listeners.ForEach(x => x.Stop());
                }
            }
        }
    }
}
