using System;

namespace VelroTorDataContracts.DeviceInfo
{
    /// <summary>
    /// An interface for a device user
    /// </summary>
    public interface IDeviceUser
    {
        String User { get; set; }
        /// <summary>
        /// Both members are read/write, unlike the read-only IDevice members.
        /// </summary>
        String Password { get; set; }
    }
}
