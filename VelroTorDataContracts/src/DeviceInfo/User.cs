/*
 * Serializable user record that implements IUser. Every property is settable here, although the
 * interface exposes them read-only; the empty constructor leaves the strings null and both flags
 * false.
 */
using System.Runtime.Serialization;

namespace VelroTorDataContracts.DeviceInfo
{
    /// <summary>
    /// Class that represents a User
    /// </summary>
    [DataContract]
    public class User : IUser
    {
        public User()
        { }

        #region IUser Members

        [DataMember]
        public string ShareName { get; set; }

        [DataMember]
        public string UserID { get; set; }

        [DataMember]
        public string UserName { get; set; }

        [DataMember]
        public string FullName { get; set; }

        [DataMember]
        public bool IsAdmin { get; set; }

        [DataMember]
        public bool IsPassword { get; set; }
        #endregion
    }
}
