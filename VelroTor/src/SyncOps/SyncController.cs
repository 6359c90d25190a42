namespace VelroTor.SyncOps
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Security;
    using System.Text.RegularExpressions;
    using System.Threading;

    using VelroTor.DeviceInfo;
    using VelroTor.SyncInfo.Configuration;
    using VelroTor.SyncOps.Sync;

    using VelroTorDataContracts.DeviceInfo;
    using VelroTorDataContracts.SyncInfo;

    using WDManifest;

    using WDOrionAPI;

    using WDTransport.Factories;

    /// <summary>
    /// Runs one Sync per configured device: starts them when the service starts and on Resume,
    /// stops them on Pause, and follows the devices and pairs that clients add, change and remove.
    /// Also holds what the service and the engine share: settings, device logins and versions.
    /// </summary>
    public class SyncController
    {
        #region constants
        /// <summary>
        /// Timeout of the device calls, in milliseconds.
        /// </summary>
        public const int OrionTimeout = 300 * 1000;

        /// <summary>
        /// The name filter of a file's saved versions, between its name and its extension: the
        /// versions of "report.docx" in .WDSyncHistory are named "report-2024-01-31_12-00-00-000.docx".
        /// </summary>
        public const string VersionPattern = "-????-??-??_??-??-??-???";
        #endregion

        #region private vars
        private static readonly SyncController _instance = new SyncController();
        private static uint _bufferSize = 0;
        private readonly object SyncRoot = new object();
        private readonly Dictionary<string, ISync> Syncs = new Dictionary<string, ISync>();
        #endregion

        #region static properties
        public static SyncController Instance
        {
            get { return _instance; }
        }

        public static string AppName
        {
            get { return SyncLog.AppName; }
        }

        public static string ProductVersion
        {
            get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
        }

        public static string ComponentVersion
        {
            get { return ProductVersion; }
        }

        /// <summary>
        /// Transfer buffer size in MB, from the appSettings key BufferSize (16 by default); the
        /// engine lowers it when the device cannot take a buffer that large.
        /// </summary>
        public static uint BufferSize
        {
            get
            {
                if (_bufferSize == 0 && !uint.TryParse(ConfigurationManager.AppSettings["BufferSize"], out _bufferSize))
                {
                    _bufferSize = 16;
                }
                return _bufferSize;
            }
            set { _bufferSize = value; }
        }

        /// <summary>
        /// Whether debug entries and full exceptions are logged (the DebugLogging preference).
        /// </summary>
        public static bool LogDebug { get; set; }

        public static UserPreferences UserSettings
        {
            get { return VelroTorUserConfiguration.GetPreferences(); }
            set
            {
                VelroTorUserConfiguration.SetPreferences(value);
                LogDebug = value.DebugLogging;
                TransportProperties.UseLanSecure = value.UseLanSecure;
                Instance.ForEachSync(x => x.CheckLanSecure());
            }
        }

        public static GlobalPreferences GlobalSettings
        {
            get { return new GlobalPreferences() { SyncDevices = UserSettings.SyncDevices }; }
        }
        #endregion

        #region static methods
        /// <summary>
        /// Connects to a device and logs in: as the admin user given, else as the device's sync
        /// device user (VelroTorDeviceUser), else as its device user (DeviceUser).
        /// </summary>
        public static Orion OrionLogin(VelroTorDevice device, string adminUsername = null, string adminPassword = null, bool adminLogin = false)
        {
            string user = null;
            string password = null;
            // An admin login without an admin name (the setup knows no admin when a user who is
            // no admin picks the public share) is the device user's login.
            if (adminLogin && !string.IsNullOrEmpty(adminUsername))
            {
                user = adminUsername;
                password = adminPassword;
            }
            else if (null != device.VelroTorDeviceUser && !string.IsNullOrEmpty(device.VelroTorDeviceUser.User))
            {
                user = device.VelroTorDeviceUser.User;
                password = device.VelroTorDeviceUser.Password;
            }
            else if (null != device.DeviceUser)
            {
                user = device.DeviceUser.User;
                password = device.DeviceUser.Password;
            }

            Orion orion = Orion.CreateInstanceById(device.Type.LocalDiscoverType, device.Url, user, password, OrionTimeout);
            try
            {
                orion.Login((TextWriter)null);
            }
            catch
            {
                orion.Dispose();
                throw;
            }
            return orion;
        }

        /// <summary>
        /// The device's firmware version, or 0.0.0.0 when it has none or refuses the login (the
        /// setup asks before the device user signs in).
        /// </summary>
        public static Version GetFirmwareVersion(VelroTorDevice device)
        {
            Version version = Device.NoVersion;
            try
            {
                using (Orion orion = OrionLogin(device))
                {
                    version = ParseVersion(orion.GetSystemInformation().FirmwareVersion);
                }
            }
            catch (Exception ex)
            {
                string source = typeof(SyncController).Name + ": " + MethodBase.GetCurrentMethod();
                Common.HandleException(source, ex, new System.Net.HttpStatusCode[] { System.Net.HttpStatusCode.Unauthorized });
            }
            return version;
        }

        /// <summary>
        /// The minimum firmware of a device type, from the appSettings key of the type
        /// (WDSyncService.exe.config); 0.0.0.0 for a type not listed.
        /// </summary>
        public static Version GetMinimumFirmwareVersion(string deviceKey)
        {
            return ParseVersion(string.IsNullOrEmpty(deviceKey) ? null : ConfigurationManager.AppSettings[deviceKey]);
        }

        public static SyncPairElement GetSyncPairElement(ISyncPair pair)
        {
            return new SyncPairElement()
            {
                SourceDisplayFolder = pair.LocalDisplayPath,
                SourceFolder = string.IsNullOrEmpty(pair.LocalPath) ? pair.LocalDisplayPath : pair.LocalPath,
                DestinationFolder = pair.RemotePath,
                CanDelete = pair.CanDelete
            };
        }

        /// <summary>
        /// Writes the device's session configuration (address, the portal's address WD2goUrl and
        /// sync device user) in ConfigPath, so that the NAS transport reaches it as MyCloud:&lt;serial number&gt;\.
        /// </summary>
        public static VelroTorDevice SetUpMyCloud(VelroTorDevice device)
        {
            using (ISession session = SessionFactory.GetSession(GetDevicePath(device), VelroTorUserConfiguration.ConfigPath))
            {
                ISessionMyCloud myCloud = (ISessionMyCloud)session;
                myCloud.Url = device.Url;
                ((WDTransportMyCloud.Factories.MyCloudSession)session).CentralServerUrl = UserSettings.WD2goUrl;
                ((ISessionAuthentication)session).Authorize((s, setUser, setAuthCode) =>
                {
                    SecureString authCode = new SecureString();
                    foreach (char c in device.VelroTorDeviceUser.Password ?? string.Empty)
                    {
                        authCode.AppendChar(c);
                    }
                    setUser(device.VelroTorDeviceUser.User);
                    setAuthCode(authCode);
                    return true;
                });
            }
            return device;
        }

        /// <summary>
        /// The transport path of a device, "MyCloud:&lt;serial number&gt;\".
        /// </summary>
        public static string GetDevicePath(VelroTorDevice device)
        {
            return string.Format(@"MyCloud:{0}\", device.SerialNumber);
        }

        /// <summary>
        /// Reads a version text as the device's transport does (SystemInformation.TryParseVersion),
        /// so "04.01.02-417" is 4.1.2.417; 0.0.0.0 for a text that gives none.
        /// </summary>
        private static Version ParseVersion(string text)
        {
            Version version;
            if (WDOrionAPI.Serializable.SystemInformation.TryParseVersion(text, out version))
            {
                return version;
            }
            if (!string.IsNullOrEmpty(text))
            {
                SyncLog.LogError(text, null, MethodBase.GetCurrentMethod(), SyncLog.LogType.Engine);
            }
            return Device.NoVersion;
        }
        #endregion

        #region public methods
        /// <summary>
        /// Starts the syncs when the service starts.
        /// </summary>
        public void Start()
        {
            try
            {
                VelroTorUserConfiguration configuration = VelroTorUserConfiguration.GetVelroTorConfiguration();
                LogDebug = configuration.DebugLogging;
                TransportProperties.UseLanSecure = configuration.UseLanSecure;
            }
            catch (Exception ex)
            {
                SyncLog.LogError(string.Empty, ex, MethodBase.GetCurrentMethod(), SyncLog.LogType.Engine);
            }
            StartSync();
        }

        /// <summary>
        /// Starts a sync for each configured device that has none running, unless paused.
        /// </summary>
        public void StartSync()
        {
            try
            {
                VelroTorUserConfiguration configuration = VelroTorUserConfiguration.GetVelroTorConfiguration();
                if (configuration.Paused)
                {
                    return;
                }
                foreach (DeviceElement element in configuration.Devices.ToArray())
                {
                    StartDevice(VelroTorDeviceFactory.Create(VelroTorUserConfiguration.ConfigPath, element));
                }
            }
            catch (Exception ex)
            {
                SyncLog.LogError(string.Empty, ex, MethodBase.GetCurrentMethod(), SyncLog.LogType.Engine);
            }
        }

        /// <summary>
        /// Stops every sync and waits for them to end.
        /// </summary>
        public void StopSync()
        {
            ISync[] syncs;
            lock (SyncRoot)
            {
                syncs = Syncs.Values.ToArray();
                Syncs.Clear();
            }
            foreach (ISync sync in syncs)
            {
                Stop(sync);
            }
        }

        /// <summary>
        /// Records a new sync device and starts its sync.
        /// </summary>
        public void AddDevice(VelroTorDevice device, DeviceElement element, bool start)
        {
            try
            {
                VelroTorUserConfiguration.AddDevice(element);
                SyncLog.LogMessage(string.Format("Added device {0} ({1}).", device.Name, device.ID), null, SyncLog.LogType.Engine);
                if (start && !VelroTorUserConfiguration.GetVelroTorConfiguration().Paused)
                {
                    StopDevice(device.ID);
                    StartDevice(VelroTorDeviceFactory.Create(VelroTorUserConfiguration.ConfigPath, element));
                }
            }
            catch (Exception ex)
            {
                SyncLog.LogError(string.Empty, ex, MethodBase.GetCurrentMethod(), SyncLog.LogType.Engine);
            }
        }

        /// <summary>
        /// Stops a device's sync and forgets the device.
        /// </summary>
        public void RemoveDevice(VelroTorDevice device)
        {
            StopDevice(device.ID);
            VelroTorUserConfiguration.RemoveDevice(device.ID);
            SyncLog.LogMessage(string.Format("Removed device {0}.", device.ID), null, SyncLog.LogType.Engine);
        }

        /// <summary>
        /// Replaces a device's sync pairs with the device's; the running sync drops the removed
        /// pairs and takes up the new ones.
        /// </summary>
        public void UpdateSyncPairs(VelroTorDevice device)
        {
            try
            {
                VelroTorUserConfiguration configuration = VelroTorUserConfiguration.GetVelroTorConfiguration();
                DeviceElement element = configuration.Devices[device.ID];
                if (null == element)
                {
                    SyncLog.LogMessage(string.Format("Device {0} is not a sync device.", device.ID), null, SyncLog.LogType.Engine);
                    return;
                }
                VelroTorDevice old = VelroTorDeviceFactory.Create(VelroTorUserConfiguration.ConfigPath, element);
                element.SyncPairs.Clear();
                foreach (SyncPair pair in device.SyncPairs ?? new List<SyncPair>())
                {
                    SyncPairElement spe = GetSyncPairElement(pair);
                    element.SyncPairs.Add(spe);
                    InitFolder(old, spe.SourceDisplayFolder);
                }
                configuration.Save();

                VelroTorDevice updated = VelroTorDeviceFactory.Create(VelroTorUserConfiguration.ConfigPath, element);
                ISync sync = GetSync(device.ID);
                if (null == sync)
                {
                    if (!configuration.Paused)
                    {
                        StartDevice(updated);
                    }
                    return;
                }
                List<Tuple<string, string>> oldPairs = GetSyncPairs(old);
                List<Tuple<string, string>> newPairs = GetSyncPairs(updated);
                foreach (Tuple<string, string> pair in oldPairs.Except(newPairs))
                {
                    sync.RemoveSyncPair(pair);
                }
                foreach (Tuple<string, string> pair in newPairs.Except(oldPairs))
                {
                    sync.AddSyncPair(pair);
                }
            }
            catch (Exception ex)
            {
                SyncLog.LogError(string.Empty, ex, MethodBase.GetCurrentMethod(), SyncLog.LogType.Engine);
            }
        }

        /// <summary>
        /// Makes sure a local sync folder exists; folders on a device are left to the transport.
        /// The device's pairs of that folder are set up again in its running sync.
        /// </summary>
        public void InitFolder(VelroTorDevice device, string path)
        {
            try
            {
                if (!string.IsNullOrEmpty(path) && !path.StartsWith("MyCloud:", StringComparison.OrdinalIgnoreCase) && !Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                ISync sync = string.IsNullOrEmpty(path) ? null : GetSync(device.ID);
                if (null != sync)
                {
                    foreach (Tuple<string, string> pair in GetSyncPairs(device).Where(x => x.Item1.TrimEnd('/', '\\') == path.TrimEnd('/', '\\')))
                    {
                        sync.AddSyncPair(pair);
                    }
                }
            }
            catch (Exception ex)
            {
                SyncLog.LogError(path, ex, MethodBase.GetCurrentMethod(), SyncLog.LogType.Engine);
            }
        }

        public SyncUser GetSyncUser()
        {
            return new SyncUser();
        }
        #endregion

        #region private methods
        /// <summary>
        /// The (local folder, device folder) paths of a device's pairs, as the engine takes them and its
        /// manifest names them: the device folder ends in the separator the transport gives a folder.
        /// </summary>
        private static List<Tuple<string, string>> GetSyncPairs(VelroTorDevice device)
        {
            return (device.SyncPairs ?? new List<SyncPair>()).Select(x => new Tuple<string, string>(
                x.LocalPath,
                GetDevicePath(device) + x.RemotePath.Replace('/', '\\').Trim('\\') + Path.DirectorySeparatorChar)).ToList();
        }

        private ISync GetSync(string deviceID)
        {
            lock (SyncRoot)
            {
                ISync sync;
                return Syncs.TryGetValue(deviceID, out sync) && !sync.TokenSource.IsCancellationRequested ? sync : null;
            }
        }

        /// <summary>
        /// Creates a device's sync with the engine's parts.
        /// </summary>
        private ISync CreateSync(VelroTorDevice device)
        {
            Sync.Sync sync = new Sync.Sync();
            sync.ID = device.ID;
            sync.FriendlyName = device.Name;
            sync.SyncDevice = device;
            sync.ConfigPath = VelroTorUserConfiguration.ConfigPath;
            sync.TokenSource = new CancellationTokenSource();
            NotifyEvents notifyEvents = new NotifyEvents();
            sync.NotifyEvents = notifyEvents;
            FileManifest manifest = new FileManifest(Path.Combine(VelroTorUserConfiguration.ConfigPath, Regex.Replace(device.ID, @"\W|_", "") + ".db"));
            sync.JournalCache = manifest;
            Propagate propagate = new Propagate() { Manifest = manifest, FriendlyName = device.Name, NotifyEvents = notifyEvents, SyncLog = sync };
            sync.Propagate = propagate;
            sync.TransferAgent = new TransferAgent()
            {
                ID = device.ID,
                FriendlyName = device.Name,
                NotifyEvents = notifyEvents,
                Propagate = propagate,
                SyncLog = sync,
                ConflictResolver = new ConflictResolver() { ID = device.ID, Manifest = manifest, Propagate = propagate, NotifyEvents = notifyEvents, SyncLog = sync }
            };
            return sync;
        }

        private void StartDevice(VelroTorDevice device)
        {
            List<Tuple<string, string>> pairs = GetSyncPairs(device);
            if (0 == pairs.Count)
            {
                return;
            }
            lock (SyncRoot)
            {
                ISync old;
                if (Syncs.TryGetValue(device.ID, out old))
                {
                    if (!old.TokenSource.IsCancellationRequested)
                    {
                        return;
                    }
                    Stop(old);
                }
                ISync sync = CreateSync(device);
                foreach (Tuple<string, string> pair in pairs)
                {
                    sync.AddSyncPair(pair);
                }
                Syncs[device.ID] = sync;
                sync.BeginSync(pairs);
                SyncLog.LogMessage(string.Format("Started sync of {0} ({1}).", device.Name, device.ID), null, SyncLog.LogType.Engine);
            }
        }

        private void StopDevice(string deviceID)
        {
            ISync sync;
            lock (SyncRoot)
            {
                if (!Syncs.TryGetValue(deviceID, out sync))
                {
                    return;
                }
                Syncs.Remove(deviceID);
            }
            Stop(sync);
        }

        /// <summary>
        /// Cancels a sync and waits up to 30 seconds for its thread to end.
        /// </summary>
        private static void Stop(ISync sync)
        {
            try
            {
                sync.TokenSource.Cancel();
                SpinWait.SpinUntil(() => !sync.IsRunning, 30000);
            }
            catch (Exception ex)
            {
                SyncLog.LogError(string.Empty, ex, MethodBase.GetCurrentMethod(), SyncLog.LogType.Engine);
            }
        }

        private void ForEachSync(Action<ISync> action)
        {
            ISync[] syncs;
            lock (SyncRoot)
            {
                syncs = Syncs.Values.ToArray();
            }
            foreach (ISync sync in syncs)
            {
                action(sync);
            }
        }
        #endregion
    }
}
