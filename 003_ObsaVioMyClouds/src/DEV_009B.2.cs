using System;
using System.ComponentModel.Composition;
using ObsaVio.DevicePlugin;

namespace ObsaVio.MyClouds
{
    [Export("DeviceViewModelFactory", typeof (IDeviceViewModelFactory))]
    [ExportMetadata("UDN", @"urn:schemas-wd-com:device:WdNAS-DEV_009B:1")]
    [ExportMetadata("Model", @"WD My Cloud DL2100")]
    [ExportMetadata("OrionModelNumber", @"MY_CLOUD_DL2100")]
    [ExportMetadata("ModelNumber", @"BBAZ")]
    [ExportMetadata("Type", @"MyCloudDL2100")]

    public class DEV_009B : IDeviceViewModelFactory
    {
        public IDeviceViewModel CreateDeviceViewModel(IDeviceModel model)
        {
            // The name key and picture file follow the Type value MyCloudDL2100. The picture must
            // exist in the Resources folder under exactly this name.
            return new ViewModel(
                model,
                "GENERIC_DEVICE_MYCLOUDDL2100",
                "MyCloudDL2100_144x144.png".ImageResource());
        }
    }
}
