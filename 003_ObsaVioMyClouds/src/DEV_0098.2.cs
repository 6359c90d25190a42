using System;
using System.ComponentModel.Composition;
using ObsaVio.DevicePlugin;

namespace ObsaVio.MyClouds
{
    /// <summary>
    /// UDN, OrionModelNumber and ModelNumber are unique here. A copy of this file must change each
    /// of them, or two exports carry the same keys.
    /// </summary>
    [Export("DeviceViewModelFactory", typeof (IDeviceViewModelFactory))]
    [ExportMetadata("UDN", @"urn:schemas-wd-com:device:WdNAS-DEV_0098:1")]
    [ExportMetadata("Model", @"WD My Cloud DL4100")]
    [ExportMetadata("OrionModelNumber", @"MY_CLOUD_DL4100")]
    [ExportMetadata("ModelNumber", @"BNEZ")]
    [ExportMetadata("Type", @"MyCloudDL4100")]

    public class DEV_0098 : IDeviceViewModelFactory
    {
        public IDeviceViewModel CreateDeviceViewModel(IDeviceModel model)
        {
            return new ViewModel(
                model,
                "GENERIC_DEVICE_MYCLOUDDL4100",
                "MyCloudDL4100_144x144.png".ImageResource());
        }
    }
}
