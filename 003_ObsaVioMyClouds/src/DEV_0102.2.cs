using System;
using System.ComponentModel.Composition;
using ObsaVio.DevicePlugin;

namespace ObsaVio.MyClouds
{
    [Export("DeviceViewModelFactory", typeof (IDeviceViewModelFactory))]
    [ExportMetadata("UDN", @"urn:schemas-wd-com:device:WdNAS-DEV_0102:1")]
    [ExportMetadata("Model", @"WD My Cloud EX4100")]
    [ExportMetadata("OrionModelNumber", @"MY_CLOUD_EX4100")]
    [ExportMetadata("ModelNumber", @"BWZE")]
    [ExportMetadata("Type", @"MyCloudEX4100")]

    public class DEV_0102 : IDeviceViewModelFactory
    {
        public IDeviceViewModel CreateDeviceViewModel(IDeviceModel model)
        {
            // Passes only the front picture. The optional image argument is left null, so
            // DeviceImage on this view model returns null.
            return new ViewModel(
                model,
                "GENERIC_DEVICE_MYCLOUDEX4100",
                "MyCloudEX4100_144x144.png".ImageResource());
        }
    }
}
