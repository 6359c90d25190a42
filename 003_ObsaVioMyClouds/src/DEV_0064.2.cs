using System;
using System.ComponentModel.Composition;
using ObsaVio.DevicePlugin;

namespace ObsaVio.MyClouds
{
    /// <summary>
    /// This export has the same Model, Type, name key and picture as DEV_0096. Only UDN,
    /// OrionModelNumber and ModelNumber tell the two apart.
    /// </summary>
    [Export("DeviceViewModelFactory", typeof (IDeviceViewModelFactory))]
    [ExportMetadata("UDN", @"urn:schemas-wd-com:device:WdNAS-DEV_0064:1")]
    [ExportMetadata("Model", @"WD My Cloud")]
    [ExportMetadata("OrionModelNumber", @"MY_CLOUD")]
    [ExportMetadata("ModelNumber", @"SQ")]
    [ExportMetadata("Type", @"MyCloud")]

    public class DEV_0064 : IDeviceViewModelFactory
    {
        public IDeviceViewModel CreateDeviceViewModel(IDeviceModel model)
        {
            return new ViewModel(
                model,
                "GENERIC_DEVICE_MYCLOUD",
                "MyCloud_144x144.png".ImageResource());
        }
    }
}
