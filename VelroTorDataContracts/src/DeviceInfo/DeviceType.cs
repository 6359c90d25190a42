/*
 * Builds a registry of device types once per process by scanning the assembly that defines
 * IDeviceType, and exposes it in two forms: ready-made instances, and a list of known types for
 * data contract serialization. The static constructor runs before DeviceTypes or GetKnownTypes is
 * first read, so both lists are full by then. Each instance carries an identifier, two discovery
 * type strings and the HTTP and HTTPS ports, which start at 80 and 443 unless a derived class or
 * deserialization changes them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Reflection;

namespace VelroTorDataContracts.DeviceInfo
{
    /// <summary>
    /// Device class used to indicate what device type needs to be discovered and what ports are used by its API
    /// </summary>
    [KnownType("GetKnownTypes")]  // must have valid GetKnownTypes method when deriving from this class
    [DataContract]
    public class DeviceType : IDeviceType
    {
        #region private vars
        private static List<DeviceType> _deviceTypes;
        private static List<Type> _types;
        #endregion

        #region static cc
        static DeviceType()
        {
            _deviceTypes = new List<DeviceType>();
            _types = new List<Type>();
            Object typeObj;
            Type iType = typeof(IDeviceType);
            Assembly a = Assembly.GetAssembly(typeof(IDeviceType));
            foreach (Type type in a.GetTypes())
            {
                if (type.IsClass && iType.IsAssignableFrom(type))
                {
                    // Only classes with a public parameterless constructor are instantiated; any
                    // other implementing class is skipped without error.
                    ConstructorInfo cInfo = type.GetConstructor(Type.EmptyTypes);  // look for default cc
                    if (null != cInfo)
                    {
                        typeObj = cInfo.Invoke(new Object[] { });
                        // A type whose new instance has a null or empty DeviceTypeID goes into
                        // neither list, so DeviceType itself, whose ID starts as String.Empty, is
                        // never registered.
                        if (!String.IsNullOrEmpty(((DeviceType)typeObj).DeviceTypeID))
                        {
                            // Both lists grow in the same step, so entry i of DeviceTypes is an
                            // instance of the type at entry i of GetKnownTypes.
                            _deviceTypes.Add(typeObj as DeviceType);
                            _types.Add(type);
                        }
                    }
                }
            }
        }
        #endregion

        #region CC's
        public DeviceType()
        { }
        #endregion

        #region Methods
        /// <summary>
        /// The KnownType attribute on this class names this method, and the serializer calls it to
        /// learn which derived types may appear where a DeviceType is declared; it returns a new
        /// array each time.
        /// </summary>
        public static Type[] GetKnownTypes()
        {
            return _types.ToArray();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Returns the shared static list itself rather than a copy, so any change a caller makes
        /// is seen by every other caller.
        /// </summary>
        public static List<DeviceType> DeviceTypes { get { return _deviceTypes; } }
        #endregion

        #region IDeviceType Members
        [DataMember]
        public String DeviceTypeID
        {
            get { return _deviceTypeID; }
            set { _deviceTypeID = value; }
        }
        [DataMember]
        public String LocalDiscoverType
        {
            get { return _localDiscoverType; }
            set { _localDiscoverType = value; }
        }
        [DataMember]
        public String RemoteDiscoverType
        {
            get { return _remoteDiscoverType; }
            set { _remoteDiscoverType = value; }
        }
        [DataMember]
        public int HttpLocalPort
        {
            get { return _httpLocalPort; }
            set { _httpLocalPort = value; }
        }
        [DataMember]
        public int HttpsLocalPort
        {
            get { return _httpsLocalPort; }
            set { _httpsLocalPort = value; }
        }
        #endregion

        #region protected vars
        protected String _deviceTypeID = String.Empty;
        protected String _localDiscoverType = String.Empty;
        protected String _remoteDiscoverType = String.Empty;
        /// <summary>
        /// These defaults also apply to the instances built by the static scan, unless the derived
        /// constructor assigns other ports.
        /// </summary>
        protected int _httpLocalPort = 80;
        protected int _httpsLocalPort = 443;
        #endregion


    }
}
