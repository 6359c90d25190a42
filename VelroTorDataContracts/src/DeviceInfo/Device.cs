using System;
using System.Runtime.Serialization;
using System.ComponentModel;
using System.Configuration;

namespace VelroTorDataContracts.DeviceInfo
{
    /// <summary>
    /// Encapsulates an individual device base class
    /// </summary>
    [KnownType(typeof(VelroTorDevice))]
    [KnownType(typeof(DeviceType))]
    [DataContract]
    public class Device : IDevice, IComparable<Device>, IEquatable<Device>, INotifyPropertyChanged
    {
        #region PropertyChanged handling
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copies the handler to a local first, so an unsubscribe on another thread between the
        /// null check and the call cannot leave a null delegate being invoked.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                PropertyChangedEventArgs args = new PropertyChangedEventArgs(propertyName);
                handler(this, args);
            }
        }
        #endregion

        #region private vars
        private bool _isSelected;
        #endregion
        #region protected vars
        protected bool _isCompatible;
        protected Version _minVersion;
        #endregion  // protected vars
        #region public methods
        /// <summary>
        /// Compares this to an IDevice instance (ID, or serial number if the device doesn't have an ID)
        /// </summary>
        /// <param name="other">The IDevice instance to compare to</param>
        /// <returns>-1 if this is less than the other instance, 0 if the instances are equal, or 1 if this is greater than the other instance</returns>
        public Int32 CompareTo(IDevice other)
        {
            return CompareTo(other as Device);
        }
        /// <summary>
        /// Compares this to an Device instance (ID, or serial number if the device doesn't have an ID)
        /// </summary>
        /// <param name="other">The Device instance to compare to</param>
        /// <returns>-1 if this is less than the other instance, 0 if the instances are equal, or 1 if this is greater than the other instance</returns>
        public Int32 CompareTo(Device other)
        {
            // When either side has a null or empty ID, the order falls back to serial numbers; two
            // devices that both have IDs are ordered by ID alone.
            if (String.IsNullOrEmpty(ID) || String.IsNullOrEmpty(other.ID))
                return String.Compare(SerialNumber, other.SerialNumber);    // in case device doesn't support device ID
            return String.Compare(ID, other.ID);    // best way to compare to determine whether two instances are the same
        }
        /// <summary>
        /// Returns whether or not the provided instance is the same as this instance
        /// </summary>
        /// <param name="other">The instance to compare to</param>
        /// <returns>true if the argument instance is the same</returns>
        public virtual Boolean Equals(IDevice other)
        {
            return Equals(other as Device);
        }
        /// <summary>
        /// Returns whether or not the provided instance is the same as this instance
        /// </summary>
        /// <param name="other">The instance to compare to</param>
        /// <returns>true if the argument instance is the same</returns>
        public virtual Boolean Equals(Device other)
        {
            if (other == null)
                return false;
            // Equality looks at ID only, ordinal and case-sensitive; two devices whose IDs are
            // both null count as equal.
            return String.Equals(ID, other.ID);     // faster way of determining equality
        }
        /// <summary>
        /// Equality operator override. Delegates to the Equals(Device) / Equals(Object) code
        /// </summary>
        /// <param name="obj">Other instance to test</param>
        /// <returns>true if the argument instance is the same</returns>
        public override Boolean Equals(Object obj)
        {
            return this.Equals(obj as Device);
        }
        /// <summary>
        /// GetHashCode override. Used to ensure some implementations that rely heavily on hashing objects don't instantly fail if they are compared to another object
        /// </summary>
        /// <returns>A hashcode used to compare objects for equality</returns>
        public override int GetHashCode()
        {
            // Consistent with Equals: equal IDs give equal hashes, and every null ID hashes to 0.
            return ID != null ? ID.GetHashCode() : 0;
        }
        #endregion  // public methods

        public static Version NoVersion = new Version("0.0.0.0");

        #region properties
        /// <summary>
        /// Gets a unique identifier for the device
        /// </summary>
        [DataMember]
        public string ID { get; set; }
        [DataMember]
        public bool IsSelected { 
            get
            {
                return _isSelected;
            }
            set
            {
                _isSelected = value;
                // Raised on every set, even when the value is unchanged.
                this.OnPropertyChanged("IsSelected");
            }
        }
        [DataMember]
        public bool IsRemoteAccessEnabled { get; set; }
        [DataMember]
        public string UUID { get; set; }
        [DataMember]
        public string SerialNumber { get; set; }
        [DataMember]
        public DeviceType Type { get; set; }
        [DataMember]
        public string ModelName { get; set; }
        [DataMember]
        public string ModelNumber { get; set; }
        [DataMember]
        public Uri Url { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public bool IsCompatible
        {
            get
            {
                if ((null != FWVersion) && (null != MinVersion))
                    _isCompatible = (FWVersion.CompareTo(MinVersion) >= 0);
                else
                    _isCompatible = false;
                return _isCompatible;
            }
            set
            {
                _isCompatible = value;
            }
        }
        [DataMember]
        public Version FWVersion { get; set; }
        [DataMember]
        public Version MinVersion 
        { 
            get 
            {
                // Read once from app settings keyed by the device type ID and cached, fallback
                // included; assigning through the setter skips the lookup.
                if (null == _minVersion)
                {
                    try
                    {
                        // A null Type throws here and ends in the catch below with 0.0.0.0.
                        String minVersion = ConfigurationManager.AppSettings[Type.DeviceTypeID];
                        if (!String.IsNullOrEmpty(minVersion))
                        {
                            String[] numbers = minVersion.Split(new char[] { '.', '-' }, StringSplitOptions.RemoveEmptyEntries);
                            if (numbers.Length >= 4)
                                minVersion = String.Format("{0}.{1}.{2}.{3}", numbers[0], numbers[1], numbers[2], numbers[3]);
                        }
                        _minVersion = new Version(String.IsNullOrEmpty(minVersion) ? "0.0.0.0" : minVersion);
                    }
                    catch
                    {
                        _minVersion = NoVersion;
                    }
                }
                return _minVersion; 
            } 
            set 
            {
                _minVersion = value;
            } 
        }
        #endregion  // properties
    }
}
