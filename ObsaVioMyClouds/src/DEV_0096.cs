/*
 * A second MEF factory for the "MyCloud" type, alongside DEV_0064, told apart by its UDN and its
 * model numbers "GLCR" and "MY_CLOUD_GEN2".
 */
using System;
using System.ComponentModel.Composition;
using ObsaVio.DevicePlugin;

namespace ObsaVio.MyClouds
{
    /// <summary>
    /// "MyCloud"
    /// </summary>
    [Export("DeviceViewModelFactory", typeof(IDeviceViewModelFactory))]
    [ExportMetadata("Model", "WD My Cloud")]
    [ExportMetadata("Type", "MyCloud")]
    [ExportMetadata("UDN", "urn:schemas-wd-com:device:WdNAS-DEV_0096:1")]
    [ExportMetadata("ModelNumber", "GLCR")]
    [ExportMetadata("OrionModelNumber", "MY_CLOUD_GEN2")]
    public class DEV_0096 : IDeviceViewModelFactory
    {
        public IDeviceViewModel CreateDeviceViewModel(IDeviceModel model)
        {
            // Returns the same name and front image as DEV_0064, so only the export metadata
            // separates the two.
            return new ViewModel(model, "GENERIC_DEVICE_MYCLOUD", "MyCloud_144x144.png".ImageResource());
        }
    }
}
