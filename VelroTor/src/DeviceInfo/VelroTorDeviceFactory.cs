/*
 * Turns three kinds of device data into VelroTorDevice records. The first maps a locally
 * discovered device and builds a plain http address from its IP and the type's local port. The
 * second maps a cloud-account device user and builds an https address from host-name parts. The
 * third restores a device saved in configuration; it rebuilds the DeviceType from the saved ports,
 * copies the sync pairs, and may replace the saved name with one from a per-device config file in
 * a given folder.
 */
namespace VelroTor.DeviceInfo
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Collections.Generic;

    using WDTransport.Helpers;

    using VelroTor.SyncInfo.Configuration;

    using VelroTorDataContracts.DeviceInfo;
    using VelroTorDataContracts.SyncInfo;

    /// <summary>
    /// Builds VelroTorDevice records from three sources: UPnP discovery, a cloud-account device
    /// user and saved SyncInfo.config elements.
    /// </summary>
    public static class VelroTorDeviceFactory
    {
        /// <summary>
        /// Creates a VelroTorDevice from a discovered device.
        /// </summary>
        /// <param name="device">Discovered device.</param>
        /// <param name="deviceType">Type of the device.</param>
        /// <returns>Returns a newly created VelroTorDevice.</returns>
        public static VelroTorDevice Create(WDUPnP.Device device, DeviceType deviceType)
        {
            VelroTorDevice velroTorDevice = new VelroTorDevice();

            // The scheme is always http and the port is the type's HttpLocalPort. Uri drops a port
            // that is the scheme default, so port 80 does not appear in the resulting URL.
            UriBuilder uriBuilder = new UriBuilder("http", device.IP, deviceType.HttpLocalPort);

            velroTorDevice.Url = uriBuilder.Uri;
            velroTorDevice.Name = device.FriendlyName;
            velroTorDevice.SerialNumber = device.SerialNumber;
            velroTorDevice.Type = deviceType;
            velroTorDevice.ModelName = device.ModelName;
            velroTorDevice.ModelNumber = device.ModelNumber;
            velroTorDevice.UUID = device.UDN;
            // ID and SerialNumber both take the discovered serial number, so records built here
            // are keyed by serial.
            velroTorDevice.ID = device.SerialNumber;

            return velroTorDevice;
        }

        /// <summary>
        /// Credentials go to WD2goDeviceUser, not VelroTorDeviceUser, and UUID stays unset.
        /// </summary>
        public static VelroTorDevice Create(WDOrionAPI.Serializable.WD2GoDeviceUser user, DeviceType deviceType)
        {
            VelroTorDevice velroTorDevice = new VelroTorDevice();

            velroTorDevice.ID = user.Device.SerialNumber;
            velroTorDevice.Name = user.Device.FriendlyName;
            velroTorDevice.SerialNumber = user.Device.SerialNumber;
            velroTorDevice.Type = deviceType;
            velroTorDevice.ModelName = user.Device.TypeName;
            velroTorDevice.ModelNumber = user.Device.Type;

            velroTorDevice.WD2goDeviceUser = new DeviceUser();
            velroTorDevice.WD2goDeviceUser.User = user.DeviceUserId;
            velroTorDevice.WD2goDeviceUser.Password = user.DeviceUserAuthCode;

            // The host is built as "{FriendlyName}.{UserSubDomain}.{ServerDomain}" with HttpsPort
            // as the port. The Uri constructor throws if the combined text is not a valid URL, for
            // example when the friendly name contains spaces.
            velroTorDevice.Url = new Uri(String.Format(@"https://{0}.{1}.{2}:{3}",
                                                        user.Device.FriendlyName,
                                                        user.Device.UserSubDomain,
                                                        user.Device.ServerDomain,
                                                        user.Device.HttpsPort));

            return velroTorDevice;
        }

        /// <summary>
        /// Converts a SyncInfo.config sync pair element to a SyncPair
        /// </summary>
        /// <param name="pair">Sync pair element to convert</param>
        /// <returns>Sync pair element converted to a SyncPair</returns>
        private static SyncPair CreateSyncPair(SyncPairElement pair)
        {
            return new SyncPair()
            {
                LocalDisplayPath = pair.SourceDisplayFolder,
                LocalPath = pair.SourceFolder,
                RemotePath = pair.DestinationFolder,
                CanDelete = pair.CanDelete
            };
        }

        /// <summary>
        /// Returns the saved name unless a per-device config file in the folder given by path has a
        /// non-empty FriendlyName value. An empty path skips the lookup. Any exception, including a
        /// null serial number or an unreadable file, is swallowed and the passed-in name is kept.
        /// </summary>
        private static string DeviceName(string path, string name, string serialNumber)
        {
            if (!string.IsNullOrEmpty(path))
            {
                try
                {
                    // Makes the serial number usable in a file name. Colons and hyphens become
                    // dots, and braces, slashes, backslashes and question marks are dropped; for
                    // example "00:90:A9-{x}" becomes "00.90.A9.x".
                    string serialName = serialNumber.Replace(':', '.')
                                                    .Replace('-', '.')
                                                    .Replace("{", string.Empty)
                                                    .Replace("}", string.Empty)
                                                    .Replace("\\", string.Empty)
                                                    .Replace("/", string.Empty)
                                                    .Replace("?", string.Empty);
                    path = Path.Combine(path, "MyCloud." + serialName + ".config");
                    if (File.Exists(path))
                    {
                        var doc = SessionConfigurationHelper.ReadConfiguration(path);
                        var cName = SessionConfigurationHelper.GetValue(doc, "FriendlyName", "");
                        if (!string.IsNullOrEmpty(cName))
                        {
                            name = cName;
                        }
                    }
                }
                catch
                {
                }
            }
            return name;
        }

        /// <summary>
        /// Convert SyncInfo.config device element to VelroTorDevice.
        /// </summary>
        /// <param name="device">Device information.</param>
        /// <returns>Returns converted device.</returns>
        public static VelroTorDevice Create(string path, DeviceElement device)
        {
            VelroTorDevice velroTorDevice = new VelroTorDevice();

            velroTorDevice.ID = device.DeviceID;
            velroTorDevice.Name = DeviceName(path, device.Name, device.SerialNumber);
            velroTorDevice.SerialNumber = device.SerialNumber;
            velroTorDevice.ModelName = device.ModelName;
            velroTorDevice.ModelNumber = device.ModelNumber;
            // The type comes from the saved ports and discover type. No DeviceType is passed in,
            // unlike the other two overloads.
            velroTorDevice.Type = new DeviceType();
            velroTorDevice.Type.HttpLocalPort = device.HttpLocalPort;
            velroTorDevice.Type.HttpsLocalPort = device.HttpsLocalPort;
            velroTorDevice.Type.LocalDiscoverType = device.DeviceType;

            // Saved credentials go to VelroTorDeviceUser; the cloud overload stores its
            // credentials in WD2goDeviceUser instead.
            velroTorDevice.VelroTorDeviceUser = new DeviceUser();
            velroTorDevice.VelroTorDeviceUser.User = device.DeviceUserID;
            velroTorDevice.VelroTorDeviceUser.Password = device.DeviceUserAuthenticationCode;

            velroTorDevice.User = new User();
            velroTorDevice.User.UserName = device.UserName;

            // An empty saved URL yields a null Url rather than an exception.
            velroTorDevice.Url = string.IsNullOrEmpty(device.Url) ? null : new Uri(device.Url);

            velroTorDevice.SyncPairs = new List<SyncPair>(device.SyncPairs.Select(
                    x =>
                    {
                        return CreateSyncPair(x);
                    }));

            return velroTorDevice;
        }
    }
}
