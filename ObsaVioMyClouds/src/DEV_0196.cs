/*
 * MEF export whose metadata pairs the DEV_0196 UDN with the "WDCloud" type and the "WD Cloud"
 * model name.
 */
using System;
using System.ComponentModel.Composition;
using ObsaVio.DevicePlugin;

namespace ObsaVio.MyClouds
{
    /// <summary>
    /// "WDCloud"
    /// </summary>
    [Export("DeviceViewModelFactory", typeof(IDeviceViewModelFactory))]
    [ExportMetadata("Model", "WD Cloud")]
    [ExportMetadata("Type", "WDCloud")]
    [ExportMetadata("UDN", "urn:schemas-wd-com:device:WdNAS-DEV_0196:1")]
    [ExportMetadata("ModelNumber", "WDBAGX")]
    [ExportMetadata("OrionModelNumber", "WD_CLOUD")]
    public class DEV_0196 : IDeviceViewModelFactory
    {
        public IDeviceViewModel CreateDeviceViewModel(IDeviceModel model)
        {
            // Has its own name string but reuses the "MyCloud_144x144.png" front image that
            // DEV_0064 and DEV_0096 also use.
            return new ViewModel(model, "GENERIC_DEVICE_WDCLOUD", "MyCloud_144x144.png".ImageResource());
        }
    }
}
