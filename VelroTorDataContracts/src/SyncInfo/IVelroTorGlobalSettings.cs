using System.Collections.Generic;
using VelroTorDataContracts.DeviceInfo;

namespace VelroTorDataContracts.SyncInfo
{
  /// <summary>
  /// Settings not tied to one user; its SyncDevices list is declared separately from the one in
  /// IVelroTorUserSettings.
  /// </summary>
  public interface IVelroTorGlobalSettings
  {
    IEnumerable<VelroTorDevice> SyncDevices { get; set; }
  }
}
