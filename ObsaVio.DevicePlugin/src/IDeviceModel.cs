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

        /// <summary>
        /// Gets the unique id of the device, by which devices are compared.
        /// </summary>
        string DeviceUniqueID { get; }

        /// <summary>
        /// Gets the device's model name.
        /// </summary>
        string DeviceName { get; }

        /// <summary>
        /// Gets the name the user gave the device.
        /// </summary>
        string FriendlyName { get; }

        /// <summary>
        /// Gets the device's serial number.
        /// </summary>
        string SerialNumber { get; }

        /// <summary>
        /// Gets the device's model number.
        /// </summary>
        string ModelNumber { get; }

        /// <summary>
        /// Gets the device's capacity in bytes, 0 when unknown.
        /// </summary>
        ulong Capacity { get; }
        #endregion  // Properties
    }
}
