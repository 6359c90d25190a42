namespace VelroTor.SyncInfo.Configuration
{
    using System;
    using System.Configuration;
    using System.IO;
    using System.Linq;

    using VelroTor.DeviceInfo;

    using VelroTorDataContracts.SyncInfo;

    /// <summary>
    /// The user's sync configuration, the section "velroTor" of SyncInfo.config in ConfigPath: the
    /// sync devices with their pairs, the paused state, the remote-access account and the
    /// preferences. Each static member loads the file, and the setters save it at once.
    /// </summary>
    public class VelroTorUserConfiguration : ConfigurationSection
    {
        #region constants
        public const String SectionName = "velroTor";
        public const String FileName = "SyncInfo.config";
        public const String AppFolder = "DALMEVIA Sync";
        #endregion

        #region private vars
        /// <summary>
        /// Static, so every load and save in the process takes the same lock.
        /// </summary>
        private static readonly object SyncRoot = new object();
        /// <summary>
        /// Set only by GetVelroTorConfiguration, so Save needs an instance returned by it.
        /// </summary>
        private System.Configuration.Configuration _configuration;
        #endregion

        #region static properties
        /// <summary>
        /// The folder of the user's sync data: SyncInfo.config, the session configurations and the
        /// manifests.
        /// </summary>
        public static String ConfigPath
        {
            get
            {
                String path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), AppFolder);
                // Creating a folder that already exists does nothing, so each read makes sure the
                // folder is there.
                Directory.CreateDirectory(path);
                return path;
            }
        }
        #endregion

        #region properties
        [ConfigurationProperty("devices", IsDefaultCollection = false)]
        public DeviceElementCollection Devices
        {
            get { return (DeviceElementCollection)this["devices"]; }
        }

        [ConfigurationProperty("paused", DefaultValue = false)]
        public Boolean Paused
        {
            get { return (Boolean)this["paused"]; }
            set { this["paused"] = value; }
        }

        [ConfigurationProperty("wd2goEmail", DefaultValue = "")]
        public String WD2goEmail
        {
            get { return (String)this["wd2goEmail"]; }
            set { this["wd2goEmail"] = value; }
        }

        [ConfigurationProperty("wd2goPassword", DefaultValue = "")]
        public String WD2goPassword
        {
            get { return (String)this["wd2goPassword"]; }
            set { this["wd2goPassword"] = value; }
        }

        [ConfigurationProperty("wd2goAccessed", DefaultValue = false)]
        public Boolean WD2goAccessed
        {
            get { return (Boolean)this["wd2goAccessed"]; }
            set { this["wd2goAccessed"] = value; }
        }

        [ConfigurationProperty("showDesktopNotifications", DefaultValue = true)]
        public Boolean ShowDesktopNotifications
        {
            get { return (Boolean)this["showDesktopNotifications"]; }
            set { this["showDesktopNotifications"] = value; }
        }

        [ConfigurationProperty("startOnSessionLogin", DefaultValue = true)]
        public Boolean StartOnSessionLogin
        {
            get { return (Boolean)this["startOnSessionLogin"]; }
            set { this["startOnSessionLogin"] = value; }
        }

        [ConfigurationProperty("includeInContextMenu", DefaultValue = true)]
        public Boolean IncludeVelroTorInContextMenu
        {
            get { return (Boolean)this["includeInContextMenu"]; }
            set { this["includeInContextMenu"] = value; }
        }

        [ConfigurationProperty("useLanSecure", DefaultValue = false)]
        public Boolean UseLanSecure
        {
            get { return (Boolean)this["useLanSecure"]; }
            set { this["useLanSecure"] = value; }
        }

        [ConfigurationProperty("useAutomaticConflictResolution", DefaultValue = true)]
        public Boolean UseAutomaticConflictResolution
        {
            get { return (Boolean)this["useAutomaticConflictResolution"]; }
            set { this["useAutomaticConflictResolution"] = value; }
        }

        [ConfigurationProperty("keepLocalHistory", DefaultValue = true)]
        public Boolean KeepLocalHistory
        {
            get { return (Boolean)this["keepLocalHistory"]; }
            set { this["keepLocalHistory"] = value; }
        }

        /// <summary>
        /// The default must have the property's type, so the literal is cast to UInt16.
        /// </summary>
        [ConfigurationProperty("localHistory", DefaultValue = (UInt16)10)]
        public UInt16 LocalHistory
        {
            get { return (UInt16)this["localHistory"]; }
            set { this["localHistory"] = value; }
        }

        [ConfigurationProperty("orionLogging", DefaultValue = false)]
        public Boolean OrionLogging
        {
            get { return (Boolean)this["orionLogging"]; }
            set { this["orionLogging"] = value; }
        }

        [ConfigurationProperty("debugLogging", DefaultValue = false)]
        public Boolean DebugLogging
        {
            get { return (Boolean)this["debugLogging"]; }
            set { this["debugLogging"] = value; }
        }

        [ConfigurationProperty("sandboxGoogleAnalytics", DefaultValue = false)]
        public Boolean SandboxGoogleAnalytics
        {
            get { return (Boolean)this["sandboxGoogleAnalytics"]; }
            set { this["sandboxGoogleAnalytics"] = value; }
        }

        /// <summary>
        /// Cast to UInt32 so the default has the property's type.
        /// </summary>
        [ConfigurationProperty("pollPeriodInSeconds", DefaultValue = (UInt32)60)]
        public UInt32 PollPeriodInSeconds
        {
            get { return (UInt32)this["pollPeriodInSeconds"]; }
            set { this["pollPeriodInSeconds"] = value; }
        }

        [ConfigurationProperty("lastGoogleAnalyticsTimeUTC", DefaultValue = "")]
        public String LastGoogleAnalyticsTimeUTC
        {
            get { return (String)this["lastGoogleAnalyticsTimeUTC"]; }
            set { this["lastGoogleAnalyticsTimeUTC"] = value; }
        }
        #endregion

        #region public methods
        /// <summary>
        /// Loads the configuration, with defaults when there is no file yet.
        /// </summary>
        public static VelroTorUserConfiguration GetVelroTorConfiguration()
        {
            // Monitor locks are re-entrant, so Update can call this while it already holds
            // SyncRoot.
            lock (SyncRoot)
            {
                ExeConfigurationFileMap map = new ExeConfigurationFileMap();
                map.ExeConfigFilename = Path.Combine(ConfigPath, FileName);
                // A missing file opens as an empty configuration, not an error.
                System.Configuration.Configuration configuration = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
                VelroTorUserConfiguration section = configuration.GetSection(SectionName) as VelroTorUserConfiguration;
                // There is no section when the file is new or lacks it; adding one lets Save write
                // it.
                if (section == null)
                {
                    section = new VelroTorUserConfiguration();
                    configuration.Sections.Add(SectionName, section);
                }
                // Keeps the configuration this section belongs to, so Save writes the same file.
                section._configuration = configuration;
                return section;
            }
        }

        /// <summary>
        /// Writes the configuration back to SyncInfo.config.
        /// </summary>
        public void Save()
        {
            lock (SyncRoot)
            {
                // Full mode also writes values that equal their defaults.
                _configuration.Save(ConfigurationSaveMode.Full);
            }
        }

        /// <summary>
        /// Records the paused state.
        /// </summary>
        public static void Pause(Boolean paused)
        {
            // Update loads the file again, so changes other callers saved since any earlier load
            // are kept.
            Update(x => x.Paused = paused);
        }

        /// <summary>
        /// Records the remote-access account; null for both signs it out.
        /// </summary>
        public static void WD2GoInfo(String email, String password)
        {
            Update(x =>
            {
                // Null is stored as the empty string, the default of both attributes.
                x.WD2goEmail = email ?? String.Empty;
                x.WD2goPassword = password ?? String.Empty;
                // Only the email decides the flag: ("a@b", null) stores "a@b", an empty password
                // and true; (null, null) stores both empty and false.
                x.WD2goAccessed = !String.IsNullOrEmpty(email);
            });
        }

        /// <summary>
        /// Adds or replaces a sync device.
        /// </summary>
        public static void AddDevice(DeviceElement device)
        {
            Update(x =>
            {
                // Removing first turns the add into a replace for a device with the same DeviceID.
                x.Devices.Remove(device.DeviceID);
                x.Devices.Add(device);
            });
        }

        public static void RemoveDevice(String deviceID)
        {
            Update(x => x.Devices.Remove(deviceID));
        }

        /// <summary>
        /// The preferences, with the sync devices of the configuration. The remote-access URL and
        /// brand come from the program's appSettings (WD2goUrl, WebFilesUrl, WD2goBrand).
        /// </summary>
        public static UserPreferences GetPreferences()
        {
            // Loaded once, so all values come from the same read of the file.
            VelroTorUserConfiguration c = GetVelroTorConfiguration();
            return new UserPreferences
            {
                ShowDesktopNotifications = c.ShowDesktopNotifications,
                StartOnSessionLogin = c.StartOnSessionLogin,
                IncludeVelroTorInContextMenu = c.IncludeVelroTorInContextMenu,
                UseLanSecure = c.UseLanSecure,
                UseAutomaticConflictResolution = c.UseAutomaticConflictResolution,
                KeepLocalHistory = c.KeepLocalHistory,
                LocalHistory = c.LocalHistory,
                SyncDevices = c.Devices.Select(x => VelroTorDeviceFactory.Create(ConfigPath, x)).ToList(),
                WD2goUrl = ConfigurationManager.AppSettings["WD2goUrl"],
                WebFilesUrl = ConfigurationManager.AppSettings["WebFilesUrl"],
                WD2goBrand = ConfigurationManager.AppSettings["WD2goBrand"],
                WD2goAccessed = c.WD2goAccessed,
                WD2goEmail = c.WD2goEmail,
                WD2goPassword = c.WD2goPassword,
                OrionLogging = c.OrionLogging,
                DebugLogging = c.DebugLogging,
                SandboxGoogleAnalytics = c.SandboxGoogleAnalytics,
                PollPeriodInSeconds = c.PollPeriodInSeconds,
                LastGoogleAnalyticsTimeUTC = c.LastGoogleAnalyticsTimeUTC,
            };
        }

        /// <summary>
        /// Saves the preferences a client may change; the devices, the URLs and the account are
        /// changed through their own calls.
        /// </summary>
        public static void SetPreferences(UserPreferences prefs)
        {
            // Paused, the devices and the account are left as they are.
            Update(c =>
            {
                c.ShowDesktopNotifications = prefs.ShowDesktopNotifications;
                c.StartOnSessionLogin = prefs.StartOnSessionLogin;
                c.IncludeVelroTorInContextMenu = prefs.IncludeVelroTorInContextMenu;
                c.UseLanSecure = prefs.UseLanSecure;
                c.UseAutomaticConflictResolution = prefs.UseAutomaticConflictResolution;
                c.KeepLocalHistory = prefs.KeepLocalHistory;
                c.LocalHistory = prefs.LocalHistory;
                c.OrionLogging = prefs.OrionLogging;
                c.DebugLogging = prefs.DebugLogging;
                c.SandboxGoogleAnalytics = prefs.SandboxGoogleAnalytics;
                c.PollPeriodInSeconds = prefs.PollPeriodInSeconds;
                // Null is stored as the empty string, the default of this attribute.
                c.LastGoogleAnalyticsTimeUTC = prefs.LastGoogleAnalyticsTimeUTC ?? String.Empty;
            });
        }
        #endregion

        #region private methods
        /// <summary>
        /// Loads, changes and saves the configuration under one lock.
        /// </summary>
        private static void Update(Action<VelroTorUserConfiguration> change)
        {
            // Holding the lock across load, change and save keeps two updates from interleaving
            // and losing one another's change.
            lock (SyncRoot)
            {
                VelroTorUserConfiguration configuration = GetVelroTorConfiguration();
                change(configuration);
                // Saved even when the change left every value as it was.
                configuration.Save();
            }
        }
        #endregion
    }
}
