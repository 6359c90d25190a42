/*
 * Exports a MEF factory for the "MyCloudMirror" type, keyed by the DEV_0094 UDN; DEV_030B exports
 * the same Type and Model under another UDN.
 */
using System;
using System.ComponentModel.Composition;
using ObsaVio.DevicePlugin;

namespace ObsaVio.MyClouds
{
    /// <summary>
    /// "MyCloudMirror"
    /// </summary>
    [Export("DeviceViewModelFactory", typeof(IDeviceViewModelFactory))]
    [ExportMetadata("Model", "WD My Cloud Mirror")]
    [ExportMetadata("Type", "MyCloudMirror")]
    [ExportMetadata("UDN", "urn:schemas-wd-com:device:WdNAS-DEV_0094:1")]
    [ExportMetadata("ModelNumber", "BZVM")]
    [ExportMetadata("OrionModelNumber", "MY_CLOUD_MIRROR")]
    public class DEV_0094 : IDeviceViewModelFactory
    {
        public IDeviceViewModel CreateDeviceViewModel(IDeviceModel model)
        {
            // Uses the same name string and image as DEV_030B, so view models from both UDNs carry
            // the same name and front image.
            return new ViewModel(model, "GENERIC_DEVICE_MYCLOUDMIRROR", "MyCloudMirror_144x144.png".ImageResource());
        }
    }
}
