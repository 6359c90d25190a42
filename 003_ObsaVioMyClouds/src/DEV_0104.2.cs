using System;
using System.ComponentModel.Composition;
using ObsaVio.DevicePlugin;

namespace ObsaVio.MyClouds
{
    [Export("DeviceViewModelFactory", typeof (IDeviceViewModelFactory))]
    [ExportMetadata("UDN", @"urn:schemas-wd-com:device:WdNAS-DEV_0104:1")]
    [ExportMetadata("Model", @"WD My Cloud EX2100")]
    [ExportMetadata("OrionModelNumber", @"MY_CLOUD_EX2100")]
    [ExportMetadata("ModelNumber", @"BWAZ")]
    [ExportMetadata("Type", @"MyCloudEX2100")]

    public class DEV_0104 : IDeviceViewModelFactory
    {
        public IDeviceViewModel CreateDeviceViewModel(IDeviceModel model)
        {
            // This call uses the first ViewModel constructor. No second name line is passed, so
            // DeviceNameLine2 returns null for this device.
            return new ViewModel(
                model,
                "GENERIC_DEVICE_MYCLOUDEX2100",
                "MyCloudEX2100_144x144.png".ImageResource());
        }
    }
}
