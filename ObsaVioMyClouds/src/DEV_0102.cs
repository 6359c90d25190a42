/*
 * Supplies, under the MEF "DeviceViewModelFactory" contract, a factory whose metadata associates
 * the DEV_0102 UDN with the "MyCloudEX4100" type.
 */
using System;

using ObsaVio.DevicePlugin;
using System.ComponentModel.Composition;

namespace ObsaVio.MyClouds
{
    /// <summary>
    /// "MyCloudEX4100"
    /// </summary>
    [Export("DeviceViewModelFactory", typeof(IDeviceViewModelFactory))]
    [ExportMetadata("Model", "WD My Cloud EX4100")]
    [ExportMetadata("Type", "MyCloudEX4100")]
    [ExportMetadata("UDN", "urn:schemas-wd-com:device:WdNAS-DEV_0102:1")]
    [ExportMetadata("ModelNumber", "BWZE")]
    [ExportMetadata("OrionModelNumber", "MY_CLOUD_EX4100")]
    public class DEV_0102 : IDeviceViewModelFactory
    {
        public IDeviceViewModel CreateDeviceViewModel(IDeviceModel model)
        {
            // Builds the view model from the caller's model, a fixed name and a pack URI; for
            // example, "MyCloudEX4100_144x144.png" becomes
            // ".../Resources/MyCloudEX4100_144x144.png".
            return new ViewModel(model, "GENERIC_DEVICE_MYCLOUDEX4100", "MyCloudEX4100_144x144.png".ImageResource());
        }
    }
}
