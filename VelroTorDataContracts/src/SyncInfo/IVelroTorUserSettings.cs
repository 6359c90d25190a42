/*
 * Declares per-user preferences as settable properties: notification, startup, context-menu, LAN
 * and conflict flags, a local history count, a device list, and WD2go URL, brand and credential
 * strings.
 */
using System.Collections.Generic;
using VelroTorDataContracts.DeviceInfo;

namespace VelroTorDataContracts.SyncInfo
{
  public interface IVelroTorUserSettings
  {
    bool ShowDesktopNotifications { get; set; }
    bool StartOnSessionLogin { get; set; }
    bool IncludeVelroTorInContextMenu { get; set; }
    bool UseLanSecure { get; set; }
    bool UseAutomaticConflictResolution { get; set; }
    bool KeepLocalHistory { get; set; }
    /// <summary>
    /// Being a ushort, the value ranges from 0 to 65535; nothing in the interface ties it to
    /// KeepLocalHistory.
    /// </summary>
    ushort LocalHistory { get; set; }

    IEnumerable<VelroTorDevice> SyncDevices { get; set; }

    string WD2goUrl { get; set; }
    string WebFilesUrl { get; set; }
    string WD2goBrand { get; set; }
    string WD2goEmail { get; set; }
    string WD2goPassword { get; set; }
  }
}
