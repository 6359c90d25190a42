/*
 * A second MEF factory for "MyCloudMirror", next to DEV_0094, distinguished in metadata by the
 * DEV_030B UDN and the "MY_CLOUD_MIRROR_GEN2" Orion model number.
 */
using System;

using ObsaVio.DevicePlugin;
using System.ComponentModel.Composition;


namespace ObsaVio.MyClouds
{
    /// <summary>
    /// "MyCloudMirror"
    /// </summary>
    [Export("DeviceViewModelFactory", typeof(IDeviceViewModelFactory))]
    [ExportMetadata("Model", "WD My Cloud Mirror")]
    [ExportMetadata("Type", "MyCloudMirror")]
    [ExportMetadata("UDN", "urn:schemas-wd-com:device:WdNAS-DEV_030B:1")]
    [ExportMetadata("ModelNumber", "BWVZ")]
    [ExportMetadata("OrionModelNumber", "MY_CLOUD_MIRROR_GEN2")]
    public class DEV_030B : IDeviceViewModelFactory
    {
        public IDeviceViewModel CreateDeviceViewModel(IDeviceModel model)
        {
            // Its name and image match DEV_0094 exactly, so the two entries must be changed
            // together if they are to stay alike.
            return new ViewModel(model, "GENERIC_DEVICE_MYCLOUDMIRROR", "MyCloudMirror_144x144.png".ImageResource());
        }
    }
}
