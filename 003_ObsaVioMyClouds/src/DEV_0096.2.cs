using System;
using System.ComponentModel.Composition;
using ObsaVio.DevicePlugin;

namespace ObsaVio.MyClouds
{
    /// <summary>
    /// This is a second export for the WD My Cloud model. It reuses DEV_0064's Model, Type, name
    /// key and picture, with its own UDN and numbers.
    /// </summary>
    [Export("DeviceViewModelFactory", typeof (IDeviceViewModelFactory))]
    [ExportMetadata("UDN", @"urn:schemas-wd-com:device:WdNAS-DEV_0096:1")]
    [ExportMetadata("Model", @"WD My Cloud")]
    [ExportMetadata("OrionModelNumber", @"MY_CLOUD_GEN2")]
    [ExportMetadata("ModelNumber", @"GLCR")]
    [ExportMetadata("Type", @"MyCloud")]

    public class DEV_0096 : IDeviceViewModelFactory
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
