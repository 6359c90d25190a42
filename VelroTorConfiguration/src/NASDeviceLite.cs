namespace VelroTorConfiguration
{
    using System;
    using ObsaVio.DevicePlugin;

    /// <summary>
    /// A NAS found on the local network, as the device plug-ins and the wizard's device view model
    /// take it: its product id is the UPnP device type, its address http on its IP.
    /// </summary>
    internal class NASDeviceLite : DeviceLite, INASDeviceModel
    {
        #region Constructor
        /// <summary>
        /// Takes a device from its UPnP description.
        /// </summary>
        /// <param name="device">The device that answered the search</param>
        /// <param name="vendorID">The vendor id of the device plug-ins</param>
        public NASDeviceLite(WDUPnP.Device device, string vendorID)
        {
            VendorID = vendorID;
            ProductID = device.DeviceType;
            DeviceUniqueID = device.SerialNumber;
            SerialNumber = device.SerialNumber;
            DeviceName = device.ModelName;
            ModelName = device.ModelName;
            ModelNumber = device.ModelNumber;
            FriendlyName = device.FriendlyName;
            URL = new UriBuilder(Uri.UriSchemeHttp, device.IP).Uri;
        }
        #endregion Constructor

        #region INASDeviceModel
        public Uri URL { get; set; }

        public string ModelName { get; internal set; }

        public string WD2goTokenID { get; set; }

        public string WD2goTokenAuthCode { get; set; }
        #endregion INASDeviceModel
    }
}
