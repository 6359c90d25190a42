/*
 * Registers, through a MEF export under the "DeviceViewModelFactory" contract, a factory whose
 * metadata ties the DEV_0064 UDN to the "MyCloud" type and its model numbers.
 */
using System;
using System.ComponentModel.Composition;
using ObsaVio.DevicePlugin;

using Properties = ObsaVio.MyClouds.Properties;

namespace ObsaVio.MyClouds
{
    /// <summary>
    /// "MyCloud"
    /// </summary>
    [Export("DeviceViewModelFactory", typeof(IDeviceViewModelFactory))]
    [ExportMetadata("Model", "WD My Cloud")]
    [ExportMetadata("Type", "MyCloud")]
    [ExportMetadata("UDN", "urn:schemas-wd-com:device:WdNAS-DEV_0064:1")]
    [ExportMetadata("ModelNumber", "SQ")]
    [ExportMetadata("OrionModelNumber", "MY_CLOUD")]
    public class DEV_0064 : IDeviceViewModelFactory
    {
        public IDeviceViewModel CreateDeviceViewModel(IDeviceModel model)
        {
            // Binds to the three-argument ViewModel constructor, so DeviceNameLine2 and
            // DeviceImage stay null and only the name and front image are set.
            return new ViewModel(model, "GENERIC_DEVICE_MYCLOUD", "MyCloud_144x144.png".ImageResource());
        }
    }
}
