namespace VelroTor.SyncInfo.Configuration
{
    using System;
    using System.Configuration;

    /// <summary>
    /// A sync device in SyncInfo.config: how to reach it, the device user it syncs as, and its
    /// sync pairs.
    /// </summary>
    public class DeviceElement : ConfigurationElement
    {
        #region properties
        /// <summary>
        /// Required, and the collection's key: a duplicate ID replaces the existing device on Add.
        /// </summary>
        [ConfigurationProperty("deviceID", IsRequired = true, IsKey = true)]
        public String DeviceID
        {
            get { return (String)this["deviceID"]; }
            set { this["deviceID"] = value; }
        }

        /// <summary>
        /// A missing optional attribute reads as an empty string, so callers check for empty rather
        /// than null.
        /// </summary>
        [ConfigurationProperty("name", DefaultValue = "")]
        public String Name
        {
            get { return (String)this["name"]; }
            set { this["name"] = value; }
        }

        [ConfigurationProperty("serialNumber", DefaultValue = "")]
        public String SerialNumber
        {
            get { return (String)this["serialNumber"]; }
            set { this["serialNumber"] = value; }
        }

        [ConfigurationProperty("modelName", DefaultValue = "")]
        public String ModelName
        {
            get { return (String)this["modelName"]; }
            set { this["modelName"] = value; }
        }

        [ConfigurationProperty("modelNumber", DefaultValue = "")]
        public String ModelNumber
        {
            get { return (String)this["modelNumber"]; }
            set { this["modelNumber"] = value; }
        }

        [ConfigurationProperty("deviceType", DefaultValue = "")]
        public String DeviceType
        {
            get { return (String)this["deviceType"]; }
            set { this["deviceType"] = value; }
        }

        /// <summary>
        /// Used when the attribute is absent: 80 here and 443 for HTTPS, the standard ports.
        /// </summary>
        [ConfigurationProperty("httpLocalPort", DefaultValue = 80)]
        public int HttpLocalPort
        {
            get { return (int)this["httpLocalPort"]; }
            set { this["httpLocalPort"] = value; }
        }

        [ConfigurationProperty("httpsLocalPort", DefaultValue = 443)]
        public int HttpsLocalPort
        {
            get { return (int)this["httpsLocalPort"]; }
            set { this["httpsLocalPort"] = value; }
        }

        [ConfigurationProperty("deviceUserID", DefaultValue = "")]
        public String DeviceUserID
        {
            get { return (String)this["deviceUserID"]; }
            set { this["deviceUserID"] = value; }
        }

        [ConfigurationProperty("deviceUserAuthenticationCode", DefaultValue = "")]
        public String DeviceUserAuthenticationCode
        {
            get { return (String)this["deviceUserAuthenticationCode"]; }
            set { this["deviceUserAuthenticationCode"] = value; }
        }

        [ConfigurationProperty("userName", DefaultValue = "")]
        public String UserName
        {
            get { return (String)this["userName"]; }
            set { this["userName"] = value; }
        }

        [ConfigurationProperty("url", DefaultValue = "")]
        public String Url
        {
            get { return (String)this["url"]; }
            set { this["url"] = value; }
        }

        /// <summary>
        /// There is no setter because the configuration system creates the collection; change pairs
        /// through it. The pairs sit under their own &lt;syncPairs&gt; child element.
        /// </summary>
        [ConfigurationProperty("syncPairs", IsDefaultCollection = false)]
        public SyncPairElementCollection SyncPairs
        {
            get { return (SyncPairElementCollection)this["syncPairs"]; }
        }
        #endregion
    }
}
