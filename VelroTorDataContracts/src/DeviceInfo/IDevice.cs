/*
 * Contract for a device. Identity, type, address and name are get-only here, while compatibility
 * and both firmware versions are settable; implementers must also support ordering and equality
 * against other IDevice values.
 */
using System;

namespace VelroTorDataContracts.DeviceInfo
{
    /// <summary>
    /// Interface for a base Device
    /// </summary>
    public interface IDevice : IComparable<IDevice>, IEquatable<IDevice>
    {
        String ID { get; }
        Boolean IsRemoteAccessEnabled { get; }
        String UUID { get; }
        String SerialNumber { get; }
        DeviceType Type { get; }
        Uri Url { get; }
        String Name { get; }
        Boolean IsCompatible { get; set; }
        Version FWVersion { get; set; }
        Version MinVersion { get; set; }
    }
}
