/*
 * Contract for a storage share: name, description, unsigned 64-bit size, remote and public access
 * flags, and media-serving and USB handle strings.
 */
using System;

namespace VelroTorDataContracts.DeviceInfo
{
    /// <summary>
    /// An interface for a share
    /// </summary>
    public interface IShare
    {
        String ShareName { get; set; }
        String Description { get; set; }
        UInt64 Size { get; set; }
        Boolean RemoteAccess { get; set; }
        Boolean PublicAccess { get; set; }
        String MediaServing { get; set; }
        String USBHandle { get; set; }
    }
}
