/*
 * Serializable per-user settings: notification, startup, context-menu, connection and conflict
 * options, local history, the sync devices, service addresses and account fields, logging switches
 * and a polling period. All members are plain auto-properties, so no ranges or defaults are
 * enforced. Numbers and flags start at zero or false, and strings and the device list start at
 * null, until they are set or deserialized.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using VelroTorDataContracts.DeviceInfo;

namespace VelroTorDataContracts.SyncInfo
{
    /// <summary>
    /// Encapsulation for the VelroTor user settings
    /// </summary>
    [DataContract]
    public class UserPreferences : IVelroTorUserSettings
    {
        #region properties
        [DataMember]
        public Boolean ShowDesktopNotifications { get; set; }
        [DataMember]
        public Boolean StartOnSessionLogin { get; set; }
        [DataMember]
        public Boolean IncludeVelroTorInContextMenu { get; set; }
        [DataMember]
        public Boolean UseLanSecure { get; set; }
        [DataMember]
        public Boolean UseAutomaticConflictResolution { get; set; }
        [DataMember]
        public Boolean KeepLocalHistory { get; set; }
        /// <summary>
        /// Being a UInt16, this caps at 65535, and nothing in this class ties it to
        /// KeepLocalHistory.
        /// </summary>
        [DataMember]
        public UInt16 LocalHistory { get; set; }
        [DataMember]
        public IEnumerable<VelroTorDevice> SyncDevices { get; set; }
        [DataMember]
        public String WD2goUrl { get; set; }
        [DataMember]
        public String WebFilesUrl { get; set; }
        [DataMember]
        public String WD2goBrand { get; set; }
        [DataMember]
        public Boolean WD2goAccessed { get; set; }
        [DataMember]
        public String WD2goEmail { get; set; }
        [DataMember]
        public String WD2goPassword { get; set; }
        [DataMember]
        public Boolean OrionLogging { get; set; }
        [DataMember]
        public Boolean DebugLogging { get; set; }
        [DataMember]
        public Boolean SandboxGoogleAnalytics { get; set; }
        /// <summary>
        /// Unsigned, so zero is the smallest value this can hold.
        /// </summary>
        [DataMember]
        public UInt32 PollPeriodInSeconds { get; set; }
        /// <summary>
        /// Kept as a string rather than a DateTime, so its format is whatever the writing code
        /// used.
        /// </summary>
        [DataMember]
        public String LastGoogleAnalyticsTimeUTC { get; set; }

        #endregion  // properties
    }
}
