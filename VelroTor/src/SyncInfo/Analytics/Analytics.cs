/*
 * Collects usage and quality data for the sync service and sends it as Google Analytics events,
 * holding every piece of state in static members behind one lazily built singleton. Sync
 * operations feed it through SaveAnalyticsInfo (file-size and hourly byte tallies) and
 * AddMetricsEvent (error counters); both are written to SQLite manifests so they outlive restarts.
 * A timer started by the static constructor fires first after GetTimerTime and then every 24
 * hours. Each run merges the stored tallies into in-memory dictionaries, queues one event per
 * non-zero cell, sends the queue and records the report time. The queue itself is kept in the
 * analytics database through the QueueInfo, DequeueInfo and ClearInfo overrides.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Management;
using VelroTorDataContracts;
using VelroTorDataContracts.DeviceInfo;
using VelroTorDataContracts.SyncInfo;
using VelroTorDataContracts.Firmware;
using VelroTor.SyncOps;
using VelroTor.SyncInfo.Configuration;
using VelroTor.DeviceInfo;
using WDLocale;
using WDGoogleAnalytics;
using WDManifest;
using WDUtilities.Converters;
using WDUtilities;

namespace VelroTor.SyncInfo.Analytics
{
    /// <summary>
    /// Singleton subclass of GoogleAnalytics; callers reach it through Instance or the static
    /// helpers, because the constructor is private.
    /// </summary>
    public class Analytics : GoogleAnalytics
    {
        #region Constructors
        /// <summary>
        /// The order of steps matters. The instance constructor loads the locale file, so every
        /// LookupString call must come after it. The bucket and host label maps must be filled
        /// before any event is queued. The timer starts last so that its callback finds the
        /// databases and dictionaries ready.
        /// </summary>
        static Analytics()
        {
            //Instance
            Analytics.Instance = new Analytics(Environment.UserName, SyncController.ComponentVersion);

            // Refresh metric strings with locale values loaded in the instance creation above
            Analytics.TEST_TID = LookupString("DNT_ANALYTICS_SYNC_TEST_WINDOWS_TID");
            // WDSyncTID and WDSyncAN are not refreshed here; they keep the values from their field
            // initializers until SetIDs assigns them.
            Analytics.TEST_AN = LookupString("DNT_ANALYTICS_SYNC_TEST_WINDOWS_AN");

            Analytics.PROD_TID = LookupString("DNT_ANALYTICS_SYNC_TID");
            Analytics.PROD_AN = LookupString("DNT_ANALYTICS_SYNC_AN");
            Analytics.PROD_METRICS_AN = LookupString("DNT_ANALYTICS_SYNC_METRICS_AN");
            // The metrics property name follows the localized value at once, unlike the main IDs.
            Analytics.WDSyncMetricsAN = Analytics.PROD_METRICS_AN;

            // The label maps use Dictionary.Add, so they can be filled only once; the static
            // constructor runs once, which guarantees that.
            Analytics.GetBuckets();
            Analytics.GetHosts();

            // Every bucket/host cell and hour/host cell starts at zero so that later merges can
            // index the dictionaries without missing keys.
            Analytics.InitFileBuckets();
            Analytics.InitBytesTransfers();

            // Database failures are swallowed so the type still initializes; AManifest or
            // MManifest may then stay null, and the queue overrides call SetUpDB again when they
            // find it null.
            try
            {
                Analytics.SetUpDB();
                Analytics.SetUpMetricsDB();
            }
            catch
            {
            }

            // The callback ignores its state argument and runs the whole daily report.
            Analytics._timer = new Timer((x) => { Analytics.OnTimerCallback(); });
            TimeSpan span = Analytics.GetTimerTime();
            // First due time from GetTimerTime, then a fixed 24 hour period; for example, a last
            // report 10 hours ago gives a first run in 14 hours.
            Analytics._timer.Change(span, new TimeSpan(24, 0, 0));
        }
        /// <summary>
        /// Runs inside the static constructor, so the base receives WDSyncTID and WDSyncAN as set
        /// by their field initializers.
        /// </summary>
        private Analytics(string cid, string version)
            : base(cid, Analytics.WDSyncTID, Analytics.WDSyncAN, version)
        {
            // A failed locale load is only logged; later lookups go to LocaleMgr anyway and return
            // whatever it gives for missing keys.
            if (!LocaleMgr.LoadLocale(LocaleAppName, LocaleFolder, "WDSyncService.tmx"))
            {
                SyncLog.LogError("Analytics.Analytics - Error loading WDSyncService.tmx");
            }

            // These assignments replace the instance field initializers, which C# runs before the
            // base constructor and therefore before this body.
            this.ComputerSystem = LookupString("DNT_ANALYTICS_COMPUTERSYSTEM");
            this.OS = LookupString("DNT_ANALYTICS_OPERATINGSYSTEM");
            this.SyncVersion = LookupString("DNT_ANALYTICS_APPVERSION");
            this.FWVersion = LookupString("DNT_ANALYTICS_FIRMWAREVERSION");
            this.AddingANASDevice = LookupString("DNT_ANALYTICS_ADDINGANASDEVICE");
            this.DeviceType = LookupString("DNT_ANALYTICS_DEVICETYPE");
            this.AddingSyncPairs = LookupString("DNT_ANALYTICS_ADDINGSYNCPAIRS");
            this.SyncPairsAdded = LookupString("DNT_ANALYTICS_SYNCPAIRSADDED");
            this.DataTransferFiles = LookupString("DNT_ANALYTICS_DATATRANSFERFILES");
            this.DataTransferBytes = LookupString("DNT_ANALYTICS_DATATRANSFERBYTES");

            // The model suffixes are static but first filled here, so DeviceModelName gives
            // localized text only after Instance exists.
            Analytics.SequoiaModel = LookupString("DNT_ANALYTICS_DEVICETYPE_SEQUOIA");
            Analytics.GlacierModel = LookupString("DNT_ANALYTICS_DEVICETYPE_GLACIER");

            SyncLog.LogMessage(String.Format("Google Analytics ID = {0}, {1}", base.TID, base.AN));
        }
        #endregion

        #region Members
        /// <summary>
        /// LocaleAppName and LocaleKey are passed with every lookup, so all strings come from the
        /// en-US table for this app name.
        /// </summary>
        private static string LocaleAppName = "VelroTor";
        private static string LocaleFolder = @"DALMEVIA Sync";
        private static string LocaleKey = "en-US";

        private static string SequoiaModel = "Sequoia";
        private static string GlacierModel = "Glacier";

        // Metrics strings
        private static String TEST_TID = "UA-00000000-1";
        private static String TEST_AN = "DALMEVIA Sync Test Windows";
        
        private static String PROD_TID = "UA-00000000-2";
        private static String PROD_AN = "DALMEVIA Sync";
        private static String PROD_METRICS_AN = "DALMEVIA Sync - Quality Metrics";

        /// <summary>
        /// Active tracking ID and property name, switched by SetIDs and re-applied to the instance
        /// on every timer run.
        /// </summary>
        public static String WDSyncTID = PROD_TID;
        public static String WDSyncAN = PROD_AN;
        /// <summary>
        /// Property name used only for quality-metric events, through QueueMetricsInfo.
        /// </summary>
        private static String WDSyncMetricsAN = PROD_METRICS_AN;

        /// <summary>
        /// Set once by the static constructor; any access to Analytics triggers that constructor
        /// first.
        /// </summary>
        public static Analytics Instance { get; private set; }
        #endregion

        #region Overrides
        /// <summary>
        /// Chooses the test or production pair and pushes it to the live instance at once, so
        /// events queued afterwards carry the new IDs.
        /// </summary>
        public static void SetIDs(bool useSandbox)
        {
            if (useSandbox)
            {
                Analytics.WDSyncTID = Analytics.TEST_TID;
                Analytics.WDSyncAN = Analytics.TEST_AN;
            }
            else
            {
                Analytics.WDSyncTID = Analytics.PROD_TID;
                Analytics.WDSyncAN = Analytics.PROD_AN;
            }

            Analytics.Instance.SetIDs(Analytics.WDSyncTID, Analytics.WDSyncAN);
        }
        public static string LookupString(String key)
        {
            return LocaleMgr.Instance.LookupString(key, LocaleKey, LocaleAppName);
        }
        /// <summary>
        /// Sends the stored error counters along with whatever else is queued. It does not clear
        /// the counters; ResetMetricsEvents does that.
        /// </summary>
        public static void SendAnalyticsInfo()
        {
            Analytics.Instance.QueueAllMetrics();
            Analytics.Instance.SendInfo();
        }
        #endregion
                
        #region Methods
        /// <summary>
        /// Only uploads to the cloud with a known host type are counted; local-only operations and
        /// Unknown hosts leave the tallies untouched. Each counted file adds 1 to its size bucket
        /// and adds its Size in bytes to the current UTC hour, both written straight to the
        /// analytics database so they survive a restart before the next report.
        /// </summary>
        public static void SaveAnalyticsInfo(IToDoItem item)
        {
            try
            {
                if (item == null ||
                    item.HostType == HostTypes.Unknown ||
                    (item.Op != ToDoOps.CreateInCloud && item.Op != ToDoOps.UpdateInCloud))
                {
                    return;
                }

                // The count goes to the database rather than to _fileBuckets; GetFileBuckets moves
                // it into memory at report time.
                Analytics.AManifest.UpdateFileBucket(Analytics.GetBucket(item.Size), item.HostType, 1);
                Analytics.AManifest.UpdateBytesTransfer(DateTimeUtils.GetTwoDigitHour(DateTime.UtcNow.Hour), item.HostType, item.Size);
            }
            catch (Exception ex)
            {
                SyncLog.LogError(String.Empty, ex, MethodBase.GetCurrentMethod());
            }
        }
        /// <summary>
        /// Tests the thresholds from smallest to largest and keeps the first one the size does not
        /// exceed, so the order of these checks defines the bucket edges. A size beyond every
        /// threshold keeps the initial GT1GB.
        /// </summary>
        protected static BucketTypes GetBucket(ulong bytes)
        {
            BucketTypes retVal = BucketTypes.GT1GB;

            if (BytesToString.CompareMB(bytes, 1) <= 0)
            {
                retVal = BucketTypes.LT1MB;
            }
            else if (BytesToString.CompareMB(bytes, 50) <= 0)
            {
                retVal = BucketTypes.LT50MB;
            }
            else if (BytesToString.CompareMB(bytes, 100) <= 0)
            {
                retVal = BucketTypes.LT100MB;
            }
            else if (BytesToString.CompareGB(bytes, 1) <= 0)
            {
                retVal = BucketTypes.LT1GB;
            }

            return retVal;            
        }
        /// <summary>
        /// Registers a per-device file database, named from the serial number, for GetTotalPairs to
        /// count pairs in; a serial "ABC" gives ".ABC.db3" under configPath.
        /// </summary>
        public static void AddManifest(string deviceSN, string configPath)
        {
            try
            {
                string dbPath = Path.Combine(configPath, "." + deviceSN + ".db3");
                // The path is the key, so registering the same device and folder twice keeps the
                // first manifest.
                if (!Analytics.FManifests.ContainsKey(dbPath))
                {
                    Analytics.FManifests.Add(dbPath, new FileManifest(dbPath, null));
                }
            }
            catch (Exception ex)
            {
                SyncLog.LogError(String.Empty, ex, MethodBase.GetCurrentMethod());
            }
        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// Opens Analytics.db3, which holds both the pending event queue and the file and byte
        /// tallies.
        /// </summary>
        private static void SetUpDB()
        {            
            string fileName = Path.Combine(VelroTorUserConfiguration.ConfigPath, "Analytics.db3");

            try
            {
                // The SQLite exception is taken as a damaged or incompatible file: the database is
                // deleted and built again, losing its stored tallies and queued events.
                Analytics.AManifest = new AnalyticsManifest(fileName, null);
            }
            catch (System.Data.SQLite.SQLiteException sqlEx)
            {
                SyncLog.LogError(
                    String.Format("Analytics.SetUpDB - Deleting old DB - {0}.", sqlEx.Message));

                List<String> fileList = new System.Collections.Generic.List<String>();
                fileList.Add(fileName);
                // The -shm and -wal files are SQLite's shared-memory and write-ahead-log sidecars;
                // they go too so that the fresh database does not pick up stale journal data.
                fileList.Add(fileName + "-shm");
                fileList.Add(fileName + "-wal");

                foreach (String file in fileList)
                {
                    try
                    {
                        SyncLog.LogDebug(String.Format("Deleting {0}.", file));
                        // Each deletion has its own try, so a missing or locked sidecar does not
                        // stop the others from being removed.
                        File.Delete(file);
                    }
                    catch (Exception ex)
                    {
                        SyncLog.LogError(String.Format("Analytics.SetUpDB - Error deleting {0}. {1}.", file, ex.Message));
                    }
                }

                SyncLog.LogError(String.Format("Analytics.SetUpDB - Recreating {0}.", fileName));
                // An exception from this second attempt is raised inside the catch block, so the
                // sibling catch below does not see it and it leaves this method.
                Analytics.AManifest = new AnalyticsManifest(fileName, null);
            }
            catch (Exception ex)
            {
                SyncLog.LogError("Ignored - Analytics.SetUpDB - " + ex.Message);
            }
        }
        /// <summary>
        /// Same open, delete and recreate sequence as SetUpDB, but for Metrics.db3, which holds the
        /// error-event counters.
        /// </summary>
        private static void SetUpMetricsDB() 
        {
            string fileName = Path.Combine(VelroTorUserConfiguration.ConfigPath, "Metrics.db3");

            try
            {
                Analytics.MManifest = new MetricsManifest(fileName, null);
            }
            catch (System.Data.SQLite.SQLiteException sqlEx)
            {
                SyncLog.LogError(
                    String.Format("Analytics.SetUpMetricsDB - Deleting old DB - {0}.", sqlEx.Message));

                List<String> fileList = new System.Collections.Generic.List<String>();
                fileList.Add(fileName);
                fileList.Add(fileName + "-shm");
                fileList.Add(fileName + "-wal");

                foreach (String file in fileList)
                {
                    try
                    {                        
                        SyncLog.LogDebug(String.Format("Deleting {0}.", file));
                        File.Delete(file);
                    }
                    catch (Exception ex)
                    {
                        SyncLog.LogError(String.Format("Analytics.SetUpMetricsDB - Error deleting {0}. {1}.", file, ex.Message));
                    }
                }

                SyncLog.LogError(String.Format("Analytics.SetUpMetricsDB - Recreating {0}.", fileName));
                Analytics.MManifest = new MetricsManifest(fileName, null);
            }
            catch (Exception ex)
            {
                SyncLog.LogError("Ignored - Analytics.SetUpMetricsDB - " + ex.Message);
            }
        }
        /// <summary>
        /// Builds the label used as the event label for each size bucket. Any enum value without a
        /// case here gets an empty label.
        /// </summary>
        private static void GetBuckets()
        {            
            foreach (BucketTypes type in Enum.GetValues(typeof(BucketTypes)))
            {
                string b = String.Empty;

                switch (type)
                { 
                    case BucketTypes.LT1MB: 
                        b = Analytics.LookupString("DNT_ANALYTICS_LT1MB");
                    break;

                    case BucketTypes.LT50MB:
                        b = Analytics.LookupString("DNT_ANALYTICS_LT50MB"); 
                    break;

                    case BucketTypes.LT100MB:
                        b = Analytics.LookupString("DNT_ANALYTICS_LT100MB");                       
                    break;

                    case BucketTypes.LT1GB:
                        b = Analytics.LookupString("DNT_ANALYTICS_LT1GB");                            
                    break;

                    case BucketTypes.GT1GB:
                        b = Analytics.LookupString("DNT_ANALYTICS_GT1GB");                            
                    break;
                }

                Analytics._buckets.Add(type, b);
            }
        }
        /// <summary>
        /// Builds the event action text for each host type; values without a localized key fall
        /// back to their enum name, so Unknown maps to "Unknown".
        /// </summary>
        private static void GetHosts()
        {            
            foreach (HostTypes type in Enum.GetValues(typeof(HostTypes)))
            {            
                string h = String.Empty; 

                switch(type)
                {
                    case HostTypes.Local:
                        h = Analytics.LookupString("DNT_ANALYTICS_LOCAL");                        
                    break;
                    
                    case HostTypes.RemotePortForwarding:
                        h = Analytics.LookupString("DNT_ANALYTICS_REMOTEPORTFORWARDING");
                    break;
                    
                    case HostTypes.RemoteRelay:
                        h = Analytics.LookupString("DNT_ANALYTICS_REMOTERELAY");                        
                    break;

                    default:
                        h = Enum.GetName(typeof(HostTypes), type);
                    break;
                }

                Analytics._hosts.Add(type, h);
            }
        }
        /// <summary>
        /// Creates one zeroed counter per host type in every bucket. Keys already present are kept,
        /// which is why ClearFileBuckets empties the dictionary before calling this.
        /// </summary>
        protected static void InitFileBuckets()
        {
            foreach (BucketTypes type in Enum.GetValues(typeof(BucketTypes)))
            {
                FileBucket bucket = new FileBucket(type);
                bucket.HostTypeCounts = new Dictionary<HostTypes, ulong>();

                foreach (HostTypes hostType in Enum.GetValues(typeof(HostTypes)))
                {
                    bucket.HostTypeCounts.Add(hostType, 0);
                }

                if (!Analytics._fileBuckets.ContainsKey(type))
                {
                    Analytics._fileBuckets.Add(type, bucket);
                }
            }
        }
        protected static void ClearFileBuckets()
        {
            Analytics._fileBuckets.Clear();
            Analytics.InitFileBuckets();
        }
        /// <summary>
        /// One entry per two-digit hour string from DateTimeUtils, each with a zeroed byte total
        /// per host type; the same key format is used by SaveAnalyticsInfo and GetBytesTransfer.
        /// </summary>
        protected static void InitBytesTransfers()
        {
            List<string> times = DateTimeUtils.GetTwoDigitHourList();

            foreach (string time in times)
            {
                BytesTransfer transfer = new BytesTransfer(time);
                transfer.HostTypeBytes = new Dictionary<HostTypes, ulong>();

                foreach (HostTypes hostType in Enum.GetValues(typeof(HostTypes)))
                {
                    transfer.HostTypeBytes.Add(hostType, 0);
                }

                if (!Analytics._bytesTransfers.ContainsKey(time))
                {
                    Analytics._bytesTransfers.Add(time, transfer);
                }
            }
        }
        protected static void ClearBytesTransfers()
        {
            Analytics._bytesTransfers.Clear();
            Analytics.InitBytesTransfers();
        }
        #endregion

        #region Properties
        private string SyncVersion = "DALMEVIA Sync Version";
        private string AddingSyncPairs = "Adding Sync Pairs";
        private string SyncPairsAdded = "Sync Pairs Added";

        private string DataTransferFiles = "Data Transfer - Files";
        private string DataTransferBytes = "Data Transfer - Bytes";

        /// <summary>
        /// Lazily loaded from user preferences. MaxValue means not loaded yet; MinValue means no
        /// report recorded or the stored text could not be parsed.
        /// </summary>
        public static DateTime LastReportTime
        {
            get
            {                
                try
                {
                    if(_lastReportTime == DateTime.MaxValue)
                    { 
                        UserPreferences prefs = VelroTorUserConfiguration.GetPreferences();
                        String timeStr = prefs.LastGoogleAnalyticsTimeUTC;
                        // Set to MinValue before parsing so that an empty preference reads as
                        // never reported.
                        _lastReportTime = DateTime.MinValue;
                        if (!String.IsNullOrEmpty(timeStr))
                            _lastReportTime = DateTime.ParseExact(timeStr, "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
                    }
                }
                catch (Exception ex)
                {
                    // A failure while loading must not leave the MaxValue marker, or every later
                    // read would retry and log again.
                    if (_lastReportTime == DateTime.MaxValue)
                        _lastReportTime = DateTime.MinValue;

                    SyncLog.LogError(String.Empty, ex, MethodBase.GetCurrentMethod());
                }

                return _lastReportTime;
            }
            // Writes the preference through and updates the cached value, so the next GetTimerTime
            // reads the new time without parsing.
            set
            {                
                UserPreferences prefs = VelroTorUserConfiguration.GetPreferences();
                prefs.LastGoogleAnalyticsTimeUTC = value.ToString("yyyMMddHHmmss", CultureInfo.InvariantCulture);
                VelroTorUserConfiguration.SetPreferences(prefs);
                _lastReportTime = value;
            }
        }
        #endregion

        #region Metrics
        /// <summary>
        /// Default English texts for metric event categories, actions and label prefixes, replaced
        /// by LookupMetricStrings. FileSystem__ and the three General read, write and delete texts
        /// are not looked up there and keep these values.
        /// </summary>
        public static string SystemWatcherPolling__ = "SystemWatcher Polling Error";
        public static string Archive__ = "Archive Database Error";
        public static string FileTransmission__ = "File Transmission Error";
        public static string FileRenaming__ = "File Renaming Error";
        public static string FileMove__ = "File Move Error";
        public static string FileDeleting__ = "File Deleting Error";
        public static string FileTrash__ = "File Trash Error";
        public static string Login__ = "Login Error";
        public static string Configuration__ = "Configuration Error";
        public static string Shutdown__ = "Unexpected Shutdown";

        public static string SyncRemotePortForward__ = "Remote Sync via Port Forward";
        public static string SyncRemoteRelay__ = "Remote Sync via Relay";
        public static string SyncLocal__ = "Local Sync";
        public static string Database__ = "Database";
        public static string FileSystem__ = "File System";
            
        public static string SystemError__ = "System Error";
        public static string GeneralError__ = "General Error";
        public static string CommError__ = "Comm Error";
        public static string Exception__ = "Exception";
        public static string GeneralReadError__ = "General Error - Unable to read file";
        public static string GeneralWriteError__ = "General Error - Unable to write file";
        public static string GeneralDeleteError__ = "General Error - Unable to delete file";

        /// <summary>
        /// Must run after the locale is loaded, that is after Instance exists; until then callers
        /// see the defaults above.
        /// </summary>
        public static void LookupMetricStrings()
        {
            Analytics.SystemWatcherPolling__ = LookupString("DNT_METRICS_EC_SYS_WATCHER_POLL_ERR");
            Analytics.Archive__ = LookupString("DNT_METRICS_EC_ARCHIVE_ERR");
            Analytics.FileTransmission__ = LookupString("DNT_METRICS_EC_FILE_TRANSMISSION_ERR");
            Analytics.FileRenaming__ = LookupString("DNT_METRICS_EC_FILE_RENAMING_ERR");
            Analytics.FileMove__ = LookupString("DNT_METRICS_EC_FILE_MOVE_ERR");
            Analytics.FileDeleting__ = LookupString("DNT_METRICS_EC_FILE_DELETING_ERR");
            Analytics.FileTrash__ = LookupString("DNT_METRICS_EC_FILE_TRASH_ERR");

            Analytics.Login__ = LookupString("DNT_METRICS_EC_LOGIN_ERR");
            Analytics.Configuration__ = LookupString("DNT_METRICS_EC_SYNC_CONFIG_ERR");
            Analytics.Shutdown__ = LookupString("DNT_METRICS_EC_UNEXPECTED_SHUTDOWN");

            Analytics.SyncRemotePortForward__ = LookupString("DNT_METRICS_EA_COMM_PORT_FORWARD_TYPE");
            Analytics.SyncRemoteRelay__ = LookupString("DNT_METRICS_EA_COMM_RELAY_TYPE");
            Analytics.SyncLocal__ = LookupString("DNT_METRICS_EA_COMM_LOCAL_TYPE");
            Analytics.Database__ = LookupString("DNT_METRICS_EA_DATABASE_TYPE");            

            Analytics.SystemError__ = LookupString("DNT_METRICS_PREFIX_SYSTEM_ERROR");
            Analytics.GeneralError__ = LookupString("DNT_METRICS_PREFIX_GENERAL_ERROR");
            Analytics.CommError__ = LookupString("DNT_METRICS_PREFIX_COMM_ERROR");
            Analytics.Exception__ = LookupString("DNT_METRICS_PREFIX_EXCEPTION");
        }

        public static void ResetMetricsEvents()
        {
            try { Analytics.MManifest.ClearAllMetrics(); }
            catch (Exception ex) { SyncLog.LogError(String.Empty, ex, MethodBase.GetCurrentMethod()); }
        }
        /// <summary>
        /// Maps the host type to its action text; any host type other than the three listed, such
        /// as Unknown, is reported as a local sync.
        /// </summary>
        public static void AddMetricsCommEvent(string ec, HostTypes ht, String prefix, String id = null)
        {
            String ea = Analytics.SyncLocal__;

            switch (ht)
            { 
                case HostTypes.Local:
                    ea = Analytics.SyncLocal__;
                    break;
                case HostTypes.RemotePortForwarding:
                    ea = Analytics.SyncRemotePortForward__;
                    break;
                case HostTypes.RemoteRelay:
                    ea = Analytics.SyncRemoteRelay__;
                    break;
            }

            Analytics.AddMetricsEvent(ec, ea, prefix, id);
        }
        /// <summary>
        /// Builds the label as the prefix alone or "prefix - id"; for example prefix "Comm Error"
        /// with id "42" gives "Comm Error - 42". Events with an empty category, action or prefix
        /// are logged and not stored. Stored events are counters in Metrics.db3, not sent at once.
        /// </summary>
        public static void AddMetricsEvent(string ec, string ea, String prefix, String id = null)
        {
            try
            {
                String el = String.IsNullOrEmpty(id) ? prefix : String.Format("{0} - {1}", prefix, id);

                if (String.IsNullOrEmpty(ec) || String.IsNullOrEmpty(ea) || String.IsNullOrEmpty(prefix))
                {
                    SyncLog.LogError(
                        String.Format("Analytics.AddMetricsEvent - Bad param ({0},{1},{2}", ec, ea, el));
                }
                else
                {
                    Analytics.MManifest.SaveMetricsEvent(ec, ea, el);
                }
            }
            catch (Exception ex) 
            { 
                SyncLog.LogError(String.Empty, ex, MethodBase.GetCurrentMethod()); 
            }
        }
        /// <summary>
        /// Turns every stored metric row into one queued event whose value is its count. A failure
        /// on one row is logged and the loop continues with the next.
        /// </summary>
        public void QueueAllMetrics()
        {
            try
            {
                IEnumerable<IMetricsInfo> ims = Analytics.MManifest.GetAllMetrics();
                if (ims != null)
                {                    
                    MetricsInfo m;
                    foreach (IMetricsInfo i in ims)
                    {
                        // The cast assumes the manifest returns MetricsInfo objects; any other
                        // IMetricsInfo throws and is logged by the outer catch, ending the loop.
                        m = (MetricsInfo)i;
                        try
                        {
                            QueueMetricsInfo(m.Ec, m.Ea, m.El, m.Count.ToString());
                        }
                        catch (Exception ex) 
                        { 
                            SyncLog.LogError("QueueAllMetrics", ex, MethodBase.GetCurrentMethod()); 
                        }
                    }
                }
            }
            catch (Exception ex) 
            { 
                SyncLog.LogError("QueueAllMetrics", ex, MethodBase.GetCurrentMethod()); 
            }            
        }
        public void QueueMetricsInfo(string ec, string ea, String el, String ev)
        {
            // Passes the current TID and CID with the metrics property name, where other events
            // pass null for these.
            QueueInfo(ec, ea, el, ev, false, base.TID, base.CID, Analytics.WDSyncMetricsAN);
        }
        #endregion

        #region Devices
        /// <summary>
        /// Appends the localized model suffix when the model number is one of the codes listed; any
        /// other number returns ModelName unchanged.
        /// </summary>
        public static string DeviceModelName(VelroTorDevice device)
        {            
            String retVal = device.ModelName;

            if (device.ModelNumber == "SQ" || device.ModelNumber == "6")
            {
                retVal = retVal + " (" + SequoiaModel + ")";
            }
            else if (device.ModelNumber == "GLCR" || device.ModelNumber == "12")
            {
                retVal = retVal + " (" + GlacierModel + ")";
            }

            return retVal;
        }
        /// <summary>
        /// Queues one firmware event per configured device. The try surrounds the whole loop, so
        /// the first failure ends it silently and skips the remaining devices.
        /// </summary>
        protected void DeviceFWVersion()
        {
            try
            {
                VelroTorDataContracts.SyncInfo.UserPreferences prefs = SyncController.UserSettings;

                foreach (VelroTorDevice device in prefs.SyncDevices)
                {
                    string modelName = DeviceModelName(device);
                    Version v = SyncController.GetFirmwareVersion(device);

                    FirmwareVersion(modelName, v);
                }
            }
            catch { }
        }
        #endregion

        #region Methods
        public void TotalPairs()
        {
            try
            {
                // The total covers every manifest registered through AddManifest; a manifest that
                // fails is logged and adds nothing.
                int pairCount = GetTotalPairs();
                AddSyncPair(pairCount);                
            }
            catch (Exception ex) { SyncLog.LogError(String.Empty, ex, MethodBase.GetCurrentMethod()); }
        }
        protected int GetTotalPairs()
        {
            int count = 0;

            try
            {
                foreach (IFileManifest m in Analytics.FManifests.Values)
                {   
                    try
                    {                 
                        count += m.GetTotalPairs();
                    }
                    catch(Exception ex) { SyncLog.LogError(String.Empty, ex, MethodBase.GetCurrentMethod()); }
                }
            }
            catch(Exception ex) { SyncLog.LogError(String.Empty, ex, MethodBase.GetCurrentMethod()); }

            return count;
        }
        #endregion
        
        #region Sync Pair Helpers
        /// <summary>
        /// A zero count queues nothing, so installations without pairs send no pair event.
        /// </summary>
        protected void AddSyncPair(int count)
        {
            if(count == 0)
            {
                return;
            }

            this.QueueInfo(this.AddingSyncPairs, this.SyncPairsAdded, count.ToString(), null, false, null, null, null);
        }
        #endregion

        #region File Bucket methods
        /// <summary>
        /// Get must run before Save: Get moves the stored counts into memory and Save queues and
        /// then zeroes them.
        /// </summary>
        public void FileBuckets()
        {
            try
            {
                this.GetFileBuckets();
                this.SaveFileBuckets();
            }
            catch (Exception ex)
            {
                SyncLog.LogError(String.Empty, ex, MethodBase.GetCurrentMethod());
            }
        }
        protected void GetFileBuckets()
        {
            try
            {
                foreach (FileBucket bucket in Analytics.AManifest.GetFileBuckets())
                {
                    try
                    {
                        foreach (HostTypes ht in bucket.HostTypeCounts.Keys)
                        {
                            try
                            {                                
                                // Adds the stored count to the in-memory cell; for example 3
                                // stored plus 2 in memory gives 5, and 5 is what SaveFileBuckets
                                // reports.
                                IFileBucket fb = Analytics._fileBuckets[bucket.BucketType];
                                ulong curCount = fb.HostTypeCounts[ht];
                                ulong newCount = bucket.HostTypeCounts[ht];
                                
                                fb.SetCount(ht, (curCount + newCount));

                                if (newCount > 0)
                                {
                                    // Zeroes each non-zero row once it is merged, so a failure
                                    // before the full clear below cannot count it twice.
                                    Analytics.AManifest.UpdateFileBucket(bucket.BucketType, ht, 0);
                                }
                            }
                            catch (Exception ex) { SyncLog.LogError(String.Empty, ex, MethodBase.GetCurrentMethod()); }
                        }
                    }
                    catch { }
                }

                // Clear File Buckets
                Analytics.AManifest.ClearFileBuckets();
            }
            catch (Exception ex) { SyncLog.LogError(String.Empty, ex, MethodBase.GetCurrentMethod()); }
        }
        private void SaveFileBuckets()
        {
            foreach (IFileBucket b in Analytics._fileBuckets.Values)
            {
                try
                {
                    foreach (HostTypes ht in b.HostTypeCounts.Keys)
                    {
                        try
                        {                         
                            // Unknown hosts are never reported, even when a count is present.
                            if (ht == HostTypes.Unknown) continue;

                            ulong count = b.HostTypeCounts[ht];
                            if (count > 0)
                            {
                                // Category is the files-transferred text, action the host label
                                // and label the bucket label, with the count as the event value.
                                this.QueueInfo(this.DataTransferFiles, Analytics._hosts[ht], Analytics._buckets[b.BucketType], count.ToString(), false, null, null, null);
                            }
                        }
                        catch (Exception ex) { SyncLog.LogError(String.Empty, ex, MethodBase.GetCurrentMethod()); }
                    }
                }
                catch (Exception ex) { SyncLog.LogError(String.Empty, ex, MethodBase.GetCurrentMethod()); }
            }

            // Clear File Buckets
            Analytics.ClearFileBuckets();
        }
        #endregion

        #region Bytes Transfer methods
        public void BytesTransfers()
        {
            try
            {
                this.GetBytesTransfer();
                this.SaveBytesTransfer();
            }
            catch (Exception ex)
            {
                SyncLog.LogError(String.Empty, ex, MethodBase.GetCurrentMethod());
            }
        }
        /// <summary>
        /// Same merge as GetFileBuckets, keyed by hour string; a stored hour missing from
        /// _bytesTransfers throws and is logged for that cell only.
        /// </summary>
        protected void GetBytesTransfer()
        {
            try
            {
                foreach (IBytesTransfer transfer in Analytics.AManifest.GetBytesTransfers())
                {
                    try
                    {
                        foreach (HostTypes ht in transfer.HostTypeBytes.Keys)
                        {
                            try
                            {
                                string hour = transfer.Hour;
                                IBytesTransfer bt = Analytics._bytesTransfers[hour];
                                ulong curBytes = bt.HostTypeBytes[ht];
                                ulong newBytes = transfer.HostTypeBytes[ht];

                                bt.SetBytes(ht, (curBytes + newBytes));

                                if (newBytes > 0)
                                {
                                    Analytics.AManifest.UpdateBytesTransfer(hour, ht, 0);
                                }
                            }
                            catch (Exception ex) { SyncLog.LogError(String.Empty, ex, MethodBase.GetCurrentMethod()); }
                        }
                    }
                    catch { }
                }

                // Clear Bytes Transfers
                Analytics.AManifest.ClearBytesTransfers();
            }
            catch (Exception ex) { SyncLog.LogError(String.Empty, ex, MethodBase.GetCurrentMethod()); }
        }
        protected void SaveBytesTransfer()
        {
            foreach (IBytesTransfer b in Analytics._bytesTransfers.Values)
            {
                try
                {
                    foreach (HostTypes ht in b.HostTypeBytes.Keys)
                    {
                        try
                        {                            
                            if (ht == HostTypes.Unknown) continue;

                            ulong bytes = b.HostTypeBytes[ht];
                            if (bytes > 0)
                            {
                                // The label is the hour with ":00 UTC" added, for example "14:00
                                // UTC", because SaveAnalyticsInfo buckets by UtcNow.Hour.
                                this.QueueInfo(this.DataTransferBytes, Analytics._hosts[ht], b.Hour + ":00 UTC", bytes.ToString(), false, null, null, null);
                            }
                        }
                        catch (Exception ex) { SyncLog.LogError(String.Empty, ex, MethodBase.GetCurrentMethod()); }
                    }
                }
                catch (Exception ex) { SyncLog.LogError(String.Empty, ex, MethodBase.GetCurrentMethod()); }
            }

            // Clear Bytes Transfers
            Analytics.ClearBytesTransfers();
        }
        #endregion

        #region App version method
        public void SyncAppVersion()
        {
            try
            {
                this.QueueInfo(this.SyncVersion, Analytics.Windows, SyncController.ProductVersion, null, false, null, null, null);
            }
            catch (Exception ex)
            {
                SyncLog.LogError(String.Empty, ex, MethodBase.GetCurrentMethod());
            }
        }
        #endregion

        #region Google Analytics Implementations
        /// <summary>
        /// Removes a sent event from the database queue by ID. base.ClearInfo runs in finally, so
        /// it runs even when the delete fails.
        /// </summary>
        protected override void ClearInfo(GAInfo info)
        {
            try
            {
                if (info != null)
                {
                    Analytics.AManifest.DeleteAnalyticsInfo(info.ID);
                }
            }
            catch (Exception ex)
            {
                SyncLog.LogError(String.Empty, ex, MethodBase.GetCurrentMethod());

                // A null manifest is the usual cause of the exception, so the database is opened
                // again for later calls.
                if (Analytics.AManifest == null)
                {
                    Analytics.SetUpDB();
                }
            }
            finally
            {
                base.ClearInfo(info);
            }
        }
        /// <summary>
        /// Stores queued events in the analytics database instead of memory, so unsent events
        /// survive a restart; debug logging forces the per-event log flag on.
        /// </summary>
        protected override void QueueInfo(GAInfo info)
        {
            try
            {
                if (info != null)
                {
                    AnalyticsInfo i = new AnalyticsInfo(info.ID, info.Info, info.LogInfo || SyncController.LogDebug);
                    Analytics.AManifest.InsertAnalyticsInfo(i);                       
                }
            }
            catch (Exception ex)
            {
                SyncLog.LogError(String.Empty, ex, MethodBase.GetCurrentMethod());

                if (Analytics.AManifest == null)
                {
                    Analytics.SetUpDB();
                }
            }
        }
        /// <summary>
        /// Returns the next stored event, or null when none is stored or the read fails, so a
        /// database error looks like an empty queue.
        /// </summary>
        protected override GAInfo DequeueInfo()
        {
            GAInfo info = null;

            try
            {
                IAnalyticsInfo i = Analytics.AManifest.GetAnalyticsInfo();

                if (i != null)
                {
                    info = new GAInfo(i.Info, i.LogInfo, i.ID);                
                }
            }
            catch (Exception ex)
            {
                SyncLog.LogError(String.Empty, ex, MethodBase.GetCurrentMethod());

                if (Analytics.AManifest == null)
                {
                    Analytics.SetUpDB();
                }
            }

            return info;
        }
        #endregion

        #region Timer methods
        /// <summary>
        /// Returns 2 minutes when no report is recorded or the last one is 24 hours old or more;
        /// otherwise the time left until 24 hours after it. For example, a report 20 hours ago
        /// gives 4 hours.
        /// </summary>
        protected static TimeSpan GetTimerTime()
        {
            TimeSpan retVal = new TimeSpan(0, 2, 0);

            if (Analytics.LastReportTime != DateTime.MinValue)
            {                
                if((DateTime.UtcNow - Analytics.LastReportTime) < new TimeSpan(24, 0, 0))
                {
                    TimeSpan diff = DateTime.UtcNow - Analytics.LastReportTime;

                    retVal = (diff >= new TimeSpan(24, 0, 0)) ?
                        retVal : new TimeSpan(24, 0, 0) - diff;
                }   
            }


			// Local time is used only for the log line; the TimeSpan itself does not depend on the
			// time zone.
			DateTime retDate = DateTime.Now + retVal;

			SyncLog.LogMessage(String.Format("Last Google Analytics report time = {0}. Next Google Analytics report time = {1}",
					Analytics.LastReportTime.ToLocalTime().ToString(), retDate.ToString()));

            return retVal;                               
        }
        /// <summary>
        /// Runs the daily report; the calls before SendInfo only queue events, and SendInfo sends
        /// them.
        /// </summary>
        private static void OnTimerCallback()
        {
            try
            {
                //set ids
                Analytics.Instance.SetIDs(Analytics.WDSyncTID, Analytics.WDSyncAN);

                // Each call catches its own errors, so one failing report does not stop the ones
                // after it.
                Analytics.Instance.DeviceFWVersion();
                Analytics.Instance.OperatingSystem();
                Analytics.Instance.SyncAppVersion();
                Analytics.Instance.TotalPairs();
                Analytics.Instance.FileBuckets();
                Analytics.Instance.BytesTransfers();

                Analytics.Instance.SendInfo();

                // Recorded only after SendInfo returns without throwing, so a failed run leaves
                // the old time for the next startup's GetTimerTime.
                LastReportTime = DateTime.UtcNow;
            }
            catch (Exception ex)
            {
                SyncLog.LogError(String.Empty, ex, MethodBase.GetCurrentMethod());
            }
        }

        /// <summary>
        /// Kept in a static field so the timer stays reachable for the life of the process.
        /// </summary>
        protected static Timer _timer = null;
        /// <summary>
        /// Null when setup failed; the queue overrides call SetUpDB again after an exception if
        /// they find it null.
        /// </summary>
        protected static AnalyticsManifest AManifest = null;
        /// <summary>
        /// Per-device file databases keyed by full path, filled by AddManifest and only read by
        /// GetTotalPairs.
        /// </summary>
        protected static Dictionary<string, FileManifest> FManifests = new Dictionary<string, FileManifest>();
        protected static MetricsManifest MManifest = null;

        /// <summary>
        /// In-memory tallies for the current report, zeroed again after each send; _bytesTransfers
        /// is keyed by two-digit hour strings.
        /// </summary>
        protected static Dictionary<BucketTypes, IFileBucket> _fileBuckets = new Dictionary<BucketTypes, IFileBucket>();
        protected static Dictionary<string, IBytesTransfer> _bytesTransfers = new Dictionary<string, IBytesTransfer>();
        /// <summary>
        /// Label maps filled once by GetBuckets and GetHosts and used as event labels and actions.
        /// </summary>
        protected static Dictionary<BucketTypes, string> _buckets = new Dictionary<BucketTypes, string>();
        protected static Dictionary<HostTypes, string> _hosts = new Dictionary<HostTypes, string>();

        /// <summary>
        /// MaxValue marks "not yet loaded" for the LastReportTime getter.
        /// </summary>
        private static DateTime _lastReportTime = DateTime.MaxValue;
        #endregion
    }  
}
