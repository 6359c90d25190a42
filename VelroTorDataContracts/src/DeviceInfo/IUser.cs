using System;

namespace VelroTorDataContracts.DeviceInfo
{
    /// <summary>
    /// An interface for a User object
    /// </summary>
    public interface IUser
    {
        String ShareName { get; }
        String UserID { get; }
        String UserName { get; }
        String FullName { get; }
        Boolean IsAdmin { get; }
        Boolean IsPassword { get; }
    }
}
