using System;
using System.ComponentModel.Composition;
using ObsaVio.DevicePlugin;

namespace ObsaVio.MyClouds
{
    /// <summary>
    /// This export has the same Model, Type, name key and picture as DEV_030B. Only the UDN,
    /// OrionModelNumber and ModelNumber distinguish the two.
    /// </summary>
    [Export("DeviceViewModelFactory", typeof (IDeviceViewModelFactory))]
    [ExportMetadata("UDN", @"urn:schemas-wd-com:device:WdNAS-DEV_0094:1")]
    [ExportMetadata("Model", @"WD My Cloud Mirror")]
    [ExportMetadata("OrionModelNumber", @"MY_CLOUD_MIRROR")]
    [ExportMetadata("ModelNumber", @"BZVM")]
    [ExportMetadata("Type", @"MyCloudMirror")]

    public class DEV_0094 : IDeviceViewModelFactory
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
