/*
 * Serializable record of one user's access to a share: the user's ID and name, plus the access
 * value as a string, with no checks on its content.
 */
using System;
using System.Runtime.Serialization;

namespace VelroTorDataContracts.DeviceInfo
{
    /// <summary>
    /// Class that represents share access
    /// </summary>
    [DataContract]
    public class ShareAccess : IShareAccess
    {
        #region IShareAccess Members
        [DataMember]
        public String UserId { get; set; }
        [DataMember]
        public String UserName { get; set; }
        [DataMember]
        public String Access { get; set; }
        #endregion
    }
}
