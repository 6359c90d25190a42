using System;

namespace ObsaVio.DevicePlugin
{
    /// <summary>
    /// A device plug-in, exported as "DeviceViewModelFactory" with the metadata of
    /// IDeviceViewModelFactoryMetadata.
    /// </summary>
    public interface IDeviceViewModelFactory
    {
        /// <summary>
        /// Creates the view model of a device that matches this factory's metadata.
        /// </summary>
        IDeviceViewModel CreateDeviceViewModel(IDeviceModel model);
    }

    /// <summary>
    /// The metadata a device plug-in carries on its export.
    /// </summary>
    public interface IDeviceViewModelFactoryMetadata
    {
        #region Properties
        string Model { get; }
        string Type { get; }
        string UDN { get; }
        string ModelNumber { get; }
        string OrionModelNumber { get; }
        #endregion  // Properties
    }
}
