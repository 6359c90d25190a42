// Part of the stand-in for the NAS device and the remote-access portal (see NasServer.cs).
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;

namespace NasStandIn
{
    /// <summary>
    /// The stand-in's settings: App.config's appSettings, each overridden by a Key=Value argument.
    /// </summary>
    public class NasSettings
    {
        public string Address { get; set; }
        public int Port { get; set; }
        /// <summary> The port of the device's https address (0: none), which the portal tells as its local one. </summary>
        public int HttpsPort { get; set; }
        public string DataFolder { get; set; }
        public string SerialNumber { get; set; }
        public string Name { get; set; }
        public string ModelName { get; set; }
        public string FirmwareVersion { get; set; }
        public ulong CapacityBytes { get; set; }
        public string Users { get; set; }
        public string Shares { get; set; }
        public string Accounts { get; set; }

        public string BaseUrl
        {
            get { return string.Format("http://{0}:{1}/", Address, Port); }
        }

        public string SecureBaseUrl
        {
            get { return string.Format("https://{0}:{1}/", Address, HttpsPort); }
        }

        public static NasSettings Load(IEnumerable<string> args)
        {
            var values = ConfigurationManager.AppSettings.AllKeys.ToDictionary(k => k, k => ConfigurationManager.AppSettings[k], StringComparer.OrdinalIgnoreCase);
            foreach (var arg in args)
            {
                var split = arg.TrimStart('-').Split(new[] { '=' }, 2);
                if (split.Length == 2)
                {
                    values[split[0]] = split[1];
                }
            }
            Func<string, string, string> get = (key, fallback) => values.ContainsKey(key) && !string.IsNullOrEmpty(values[key]) ? values[key] : fallback;
            return new NasSettings
            {
                Address = get("Address", "127.0.0.1"),
                Port = int.Parse(get("Port", "8080")),
                HttpsPort = int.Parse(get("HttpsPort", "0")),
                DataFolder = Path.GetFullPath(get("DataFolder", "nas-data")),
                SerialNumber = get("SerialNumber", "STANDIN0001"),
                Name = get("Name", "MyCloudStandIn"),
                ModelName = get("ModelName", "Stand-in NAS"),
                FirmwareVersion = get("FirmwareVersion", "4.1.0.0"),
                CapacityBytes = ulong.Parse(get("CapacityBytes", "1099511627776")),
                Users = get("Users", "admin:admin:Administrator:admin"),
                Shares = get("Shares", "Public"),
                Accounts = get("Accounts", string.Empty),
            };
        }
    }
}
