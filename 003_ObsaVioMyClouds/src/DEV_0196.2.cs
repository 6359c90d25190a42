using System;
using System.ComponentModel.Composition;
using ObsaVio.DevicePlugin;

namespace ObsaVio.MyClouds
{
    /// <summary>
    /// MEF matches this export by the contract string. The metadata values are the keys the tool
    /// uses to pick this factory for a device.
    /// </summary>
    [Export("DeviceViewModelFactory", typeof (IDeviceViewModelFactory))]
    [ExportMetadata("UDN", @"urn:schemas-wd-com:device:WdNAS-DEV_0196:1")]
    [ExportMetadata("Model", @"WD Cloud")]
    [ExportMetadata("OrionModelNumber", @"WD_CLOUD")]
    [ExportMetadata("ModelNumber", @"WDBAGX")]
    [ExportMetadata("Type", @"WDCloud")]

    public class DEV_0196 : IDeviceViewModelFactory
    {
        public IDeviceViewModel CreateDeviceViewModel(IDeviceModel model)
        {
            return new ViewModel(
                model,
                "GENERIC_DEVICE_WDCLOUD",
                "MyCloud_144x144.png".ImageResource());
        }
    }
}
