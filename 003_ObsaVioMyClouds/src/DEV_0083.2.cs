using System;
using System.ComponentModel.Composition;
using ObsaVio.DevicePlugin;

namespace ObsaVio.MyClouds
{
    [Export("DeviceViewModelFactory", typeof (IDeviceViewModelFactory))]
    [ExportMetadata("UDN", @"urn:schemas-wd-com:device:WdNAS-DEV_0083:1")]
    [ExportMetadata("Model", @"WD My Cloud EX4")]
    [ExportMetadata("OrionModelNumber", @"WD_MY_CLOUD_EX4")]
    [ExportMetadata("ModelNumber", @"LT4A")]
    [ExportMetadata("Type", @"MyCloudEX4")]

    public class DEV_0083 : IDeviceViewModelFactory
    {
        public IDeviceViewModel CreateDeviceViewModel(IDeviceModel model)
        {
            // Only this picture is a .jpg. The extension must match the embedded resource, or the
            // URI will not point at an existing file.
            return new ViewModel(
                model,
                "GENERIC_DEVICE_MYCLOUDEX4",
                "MyCloudEX4_144x144.jpg".ImageResource());
        }
    }
}
