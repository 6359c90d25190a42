using System;
using System.ComponentModel.Composition;
using ObsaVio.DevicePlugin;

namespace ObsaVio.MyClouds
{
    [Export("DeviceViewModelFactory", typeof (IDeviceViewModelFactory))]
    [ExportMetadata("UDN", @"urn:schemas-wd-com:device:WdNAS-DEV_0092:1")]
    [ExportMetadata("Model", @"WD My Cloud EX2")]
    [ExportMetadata("OrionModelNumber", @"WD_MY_CLOUD_EX2")]
    [ExportMetadata("ModelNumber", @"KC2A")]
    [ExportMetadata("Type", @"MyCloudEX2")]

    public class DEV_0092 : IDeviceViewModelFactory
    {
        public IDeviceViewModel CreateDeviceViewModel(IDeviceModel model)
        {
            // Passes a display name key rather than text, and only a front-facing picture, so
            // DeviceImage and DeviceNameLine2 stay null.
            return new ViewModel(
                model,
                "GENERIC_DEVICE_MYCLOUDEX2",
                "MyCloudEX2_144x144.png".ImageResource());
        }
    }
}
