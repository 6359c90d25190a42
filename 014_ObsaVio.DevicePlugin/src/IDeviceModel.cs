using System;

namespace ObsaVio.DevicePlugin
{
    /// <summary>
    /// A device as the device plug-ins see it: the ids a factory is matched by.
    /// </summary>
    public interface IDeviceModel
    {
        #region Properties
        /// <summary>
        /// Gets the vendor id of the device (e.g. "1058").
        /// </summary>
        string VendorID { get; }

        /// <summary>
        /// Gets the product id of the device: its UPnP device URN or its model number.
        /// </summary>
        string ProductID { get; }
        #endregion  // Properties
    }
}
