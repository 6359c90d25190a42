using System;

namespace ObsaVio.DevicePlugin
{
    /// <summary>
    /// What a device plug-in gives for a device: its name key and its pictures.
    /// </summary>
    public interface IDeviceViewModel
    {
        #region Properties
        /// <summary>
        /// Gets or sets the device this view model shows.
        /// </summary>
        IDeviceModel DeviceModel { get; set; }

        /// <summary>
        /// Gets the string key of the device's name.
        /// </summary>
        string DeviceName { get; }

        /// <summary>
        /// Gets the string key of the second line of the device's name, if any.
        /// </summary>
        string DeviceNameLine2 { get; }

        /// <summary>
        /// Gets the picture of the device from the front.
        /// </summary>
        Uri DeviceImageFrontFacing { get; }

        /// <summary>
        /// Gets the picture of the device, if any.
        /// </summary>
        Uri DeviceImage { get; }
        #endregion  // Properties
    }
}
