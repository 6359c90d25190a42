using System.Runtime.Serialization;

namespace WDOrionAPI.Serializable
{
    /// <summary>
    /// Where and how a device is reached, as the portal knows it. A port of 0 means none.
    /// </summary>
    [DataContract]
    public class RemoteDevice
    {
        /// <summary>
        /// The Name values are the wire keys, so renaming a property is harmless but changing a
        /// Name breaks reading the portal's data.
        /// </summary>
        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "friendly_name")]
        public string FriendlyName { get; set; }

        [DataMember(Name = "serial_number")]
        public string SerialNumber { get; set; }

        [DataMember(Name = "type")]
        public string Type { get; set; }

        [DataMember(Name = "type_name")]
        public string TypeName { get; set; }

        [DataMember(Name = "local_ip")]
        public string LocalIp { get; set; }

        [DataMember(Name = "local_dns_name")]
        public string LocalDnsName { get; set; }

        /// <summary>
        /// A key missing from the data leaves the port at its default 0, which is read as no port.
        /// </summary>
        [DataMember(Name = "local_http_port")]
        public int LocalHttpPort { get; set; }

        [DataMember(Name = "local_https_port")]
        public int LocalHttpsPort { get; set; }

        [DataMember(Name = "dns_name")]
        public string DnsName { get; set; }

        [DataMember(Name = "user_sub_domain")]
        public string UserSubDomain { get; set; }

        [DataMember(Name = "server_domain")]
        public string ServerDomain { get; set; }

        [DataMember(Name = "http_port")]
        public int HttpPort { get; set; }

        [DataMember(Name = "https_port")]
        public int HttpsPort { get; set; }

        /// <summary> 0 for a direct connection. </summary>
        [DataMember(Name = "connection")]
        public uint Connection { get; set; }
    }
}
