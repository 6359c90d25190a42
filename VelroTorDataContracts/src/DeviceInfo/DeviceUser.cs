using System;
using System.Runtime.Serialization;

namespace VelroTorDataContracts.DeviceInfo
{
    /// <summary>
    /// Class that represents the device user credentials
    /// </summary>
    [DataContract]
    public class DeviceUser : IDeviceUser
    {
        /// <summary>
        /// Both members are plain strings; no format or emptiness rule is enforced here.
        /// </summary>
        [DataMember]
        public String User { get; set; }
        [DataMember]
        public String Password { get; set; }
    }
}
