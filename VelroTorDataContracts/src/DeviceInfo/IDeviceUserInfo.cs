/*
 * Contract for a device user's account record. Every member, including dates and flags, is a
 * readable and writable string, so callers parse values such as DeviceRegDate or Active
 * themselves.
 */
using System;

namespace VelroTorDataContracts.DeviceInfo
{
    public interface IDeviceUserInfo
    {
        String DeviceUserId { get; set; }
        String DeviceUserAuthCode { get; set; }
        String UserName { get; set; }
        String DeviceRegDate { get; set; }
        String Type { get; set; }
        String Name { get; set; }
        String Active { get; set; }
        String Email { get; set; }
        String DAC { get; set; }
        String DACExpiration { get; set; }
        String TypeName { get; set; }
        String Application { get; set; }
        String EnableWanAccess { get; set; }
        String UserId { get; set; }
    }
}
