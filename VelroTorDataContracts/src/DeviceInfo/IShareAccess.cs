using System;

namespace VelroTorDataContracts.DeviceInfo
{
    /// <summary>
    /// An interface for a ShareAccess object
    /// </summary>
    public interface IShareAccess
    {
        String UserId { get; set; }
        String UserName { get; set; }
        /// <summary>
        /// Access is untyped text; the interface defines no set of values.
        /// </summary>
        String Access { get; set; }
    }
}
