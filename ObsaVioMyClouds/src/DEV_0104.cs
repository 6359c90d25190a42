/*
 * Exports via MEF a factory for "MyCloudEX2100" devices, keyed in metadata by the DEV_0104 UDN and
 * the "BWAZ" model number.
 */
using System;

using ObsaVio.DevicePlugin;
using System.ComponentModel.Composition;

namespace ObsaVio.MyClouds
{
    /// <summary>
    /// "MyCloudEX2100"
    /// </summary>
    [Export("DeviceViewModelFactory", typeof(IDeviceViewModelFactory))]
    [ExportMetadata("Model", "WD My Cloud EX2100")]
    [ExportMetadata("Type", "MyCloudEX2100")]
    [ExportMetadata("UDN", "urn:schemas-wd-com:device:WdNAS-DEV_0104:1")]
    [ExportMetadata("ModelNumber", "BWAZ")]
    [ExportMetadata("OrionModelNumber", "MY_CLOUD_EX2100")]
    public class DEV_0104 : IDeviceViewModelFactory
    {
        public IDeviceViewModel CreateDeviceViewModel(IDeviceModel model)
        {
            // Passes no second image, so the optional image parameter defaults to null and
            // DeviceImage on the result returns null.
            return new ViewModel(model, "GENERIC_DEVICE_MYCLOUDEX2100", "MyCloudEX2100_144x144.png".ImageResource());
        }
    }
}
