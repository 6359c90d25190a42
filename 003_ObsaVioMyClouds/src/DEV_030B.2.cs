using System;
using System.ComponentModel.Composition;
using ObsaVio.DevicePlugin;

namespace ObsaVio.MyClouds
{
    /// <summary>
    /// This is a second Mirror export. It shares Model, Type, name key and picture with DEV_0094
    /// and differs only in UDN and the two model numbers.
    /// </summary>
    [Export("DeviceViewModelFactory", typeof (IDeviceViewModelFactory))]
    [ExportMetadata("UDN", @"urn:schemas-wd-com:device:WdNAS-DEV_030B:1")]
    [ExportMetadata("Model", @"WD My Cloud Mirror")]
    [ExportMetadata("OrionModelNumber", @"MY_CLOUD_MIRROR_GEN2")]
    [ExportMetadata("ModelNumber", @"BWVZ")]
    [ExportMetadata("Type", @"MyCloudMirror")]

    public class DEV_030B : IDeviceViewModelFactory
    {
        public IDeviceViewModel CreateDeviceViewModel(IDeviceModel model)
        {
            return new ViewModel(
                model,
                "GENERIC_DEVICE_MYCLOUDMIRROR",
                "MyCloudMirror_144x144.png".ImageResource());
        }
    }
}
