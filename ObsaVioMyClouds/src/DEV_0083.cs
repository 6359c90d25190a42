/*
 * Exported through MEF as an IDeviceViewModelFactory, with metadata pairing the DEV_0083 UDN with
 * the "MyCloudEX4" type and its model numbers.
 */
using System;
using System.ComponentModel.Composition;
using ObsaVio.DevicePlugin;

namespace ObsaVio.MyClouds
{
    /// <summary>
    /// "MyCloudEX4"
    /// </summary>
    [Export("DeviceViewModelFactory", typeof(IDeviceViewModelFactory))]
    [ExportMetadata("Model", "WD My Cloud EX4")]
    [ExportMetadata("Type", "MyCloudEX4")]
    [ExportMetadata("UDN", "urn:schemas-wd-com:device:WdNAS-DEV_0083:1")]
    [ExportMetadata("ModelNumber", "LT4A")]
    [ExportMetadata("OrionModelNumber", "WD_MY_CLOUD_EX4")]
    public class DEV_0083 : IDeviceViewModelFactory
    {
        public IDeviceViewModel CreateDeviceViewModel(IDeviceModel model)
        {
            // The only factory here whose front image is a .jpg; ImageResource builds its pack
            // URI, and the name string is returned as DeviceName.
            return new ViewModel(model, "GENERIC_DEVICE_MYCLOUDEX4", "MyCloudEX4_144x144.jpg".ImageResource());
        }
    }
}
