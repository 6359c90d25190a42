using System;

namespace VelroTorDataContracts.DeviceInfo
{
    /// <summary>
    /// An interface for the device type.
    /// </summary>
    public interface IDeviceType
    {
        String DeviceTypeID { get; }
        String LocalDiscoverType { get; }
        String RemoteDiscoverType { get; }
        /// <summary>
        /// DeviceType defaults these to 80 and 443 unless a derived type changes them.
        /// </summary>
        int HttpLocalPort { get; }
        int HttpsLocalPort { get; }

    }
}
