/*
 * MEF-exported factory for the "MyCloudPR2100" type; like DEV_0404, its Model metadata does not
 * begin with "WD" as most entries here do.
 */
using System;
using System.ComponentModel.Composition;
using ObsaVio.DevicePlugin;

namespace ObsaVio.MyClouds
{
    /// <summary>
    /// "MyCloudPR2100"
    /// </summary>
    [Export("DeviceViewModelFactory", typeof(IDeviceViewModelFactory))]
    [ExportMetadata("Model", "My Cloud Pro Series 2-Bay NAS")]
    [ExportMetadata("Type", "MyCloudPR2100")]
    [ExportMetadata("UDN", "urn:schemas-wd-com:device:WdNAS-DEV_0402:1")]
    [ExportMetadata("ModelNumber", "BBCL")]
    [ExportMetadata("OrionModelNumber", "MY_CLOUD_PR_2100")]
    public class DEV_0402 : IDeviceViewModelFactory
    {
        public IDeviceViewModel CreateDeviceViewModel(IDeviceModel model)
        {
            // Only the caller's model varies between calls; the name and image are constants, and
            // the image URI is rebuilt on every call.
            return new ViewModel(model, "GENERIC_DEVICE_MYCLOUDPR2100", "MyCloudPR2100_144x144.png".ImageResource());
        }
    }
}
