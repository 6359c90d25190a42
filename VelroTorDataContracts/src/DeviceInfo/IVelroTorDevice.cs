using System.Collections.Generic;
using VelroTorDataContracts.SyncInfo;

namespace VelroTorDataContracts.DeviceInfo
{
    /// <summary>
    /// An interface for a sync device
    /// </summary>
    public interface IVelroTorDevice : IDevice
    {
        /// <summary>
        /// The User property of VelroTorDevice is not part of this interface.
        /// </summary>
        List<SyncPair> SyncPairs { get; set; }
        DeviceUser DeviceUser { get; set; }
        DeviceUser VelroTorDeviceUser { get; set; }
        DeviceUser WD2goDeviceUser { get; set; }
    }
}
