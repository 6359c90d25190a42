/*
 * Holds one device user's account and access data, storing every value as a string, including
 * dates and yes/no flags, so any parsing is left to whoever reads them.
 */
using System;
using System.Runtime.Serialization;

namespace VelroTorDataContracts.DeviceInfo
{
    /// <summary>
    /// Every member is a plain auto-property with no checks, so each one holds whatever was last
    /// assigned and is null until then.
    /// </summary>
    public class DeviceUserInfo : IDeviceUserInfo
    {
        [DataMember]
        public String DeviceUserId { get; set; }
        [DataMember]
        public String DeviceUserAuthCode { get; set; }
        [DataMember]
        public String UserName { get; set; }
        [DataMember]
        public String DeviceRegDate { get; set; }
        [DataMember]
        public String Type { get; set; }
        [DataMember]
        public String Name { get; set; }
        [DataMember]
        public String Active { get; set; }
        [DataMember]
        public String Email { get; set; }
        [DataMember]
        public String DAC { get; set; }
        [DataMember]
        public String DACExpiration { get; set; }
        [DataMember]
        public String TypeName { get; set; }
        [DataMember]
        public String Application { get; set; }
        [DataMember]
        public String EnableWanAccess { get; set; }
        [DataMember]
        public String UserId { get; set; }
    }
}
