/*
 * Lightweight device model that compares, matches and hashes devices only by DeviceUniqueID. All
 * other properties are data only.
 */
namespace VelroTorConfiguration
{
    using System;
    using ObsaVio.DevicePlugin;

    /// <summary>
    /// Minimal device model used to look up a device by its vendor and product ID.
    /// </summary>
    internal class DeviceLite : IDeviceModel, IComparable<IDeviceModel>, IEquatable<IDeviceModel>
    {
        #region Public Properties

        public string DeviceName { get; internal set; }

        public string FriendlyName { get; set; }

        public string SerialNumber { get; internal set; }

        public string ModelNumber { get; internal set; }

        public string DeviceUniqueID { get; internal set; }

        public string VendorID { get; internal set; }

        public string ProductID { get; internal set; }

        public bool IsLocked { get; set; }

        public ulong Capacity { get; internal set; }

        #endregion Public Properties

        #region Public Functions

        /// <summary>
        /// Orders by DeviceUniqueID using string comparison. A null other makes this instance sort
        /// after it, because the method returns 1.
        /// </summary>
        public virtual int CompareTo(IDeviceModel other)
        {
            if (other == null)
                return 1;

            return this.DeviceUniqueID.CompareTo(other.DeviceUniqueID);
        }

        /// <summary>
        /// Two models are equal when their DeviceUniqueID strings are equal. A null other is never
        /// equal.
        /// </summary>
        public bool Equals(IDeviceModel other)
        {
            if (other == null)
                return false;

            return this.DeviceUniqueID.Equals(other.DeviceUniqueID);
        }

        /// <summary>
        /// Hashes only the given model's DeviceUniqueID, which is the same key that Equals
        /// compares.
        /// </summary>
        public int GetHashCode(IDeviceModel obj)
        {
            return obj.DeviceUniqueID.GetHashCode();
        }

        #endregion Public Functions
    }
}
