/*
 * Exports through MEF a factory that ties the DEV_0404 UDN to the "MyCloudPR4100" type, with Model
 * metadata "My Cloud Pro Series 4-Bay NAS" matching DEV_0402's pattern.
 */
using System;

using ObsaVio.DevicePlugin;
using System.ComponentModel.Composition;

namespace ObsaVio.MyClouds
{
    /// <summary>
    /// "MyCloudPR4100"
    /// </summary>
    [Export("DeviceViewModelFactory", typeof(IDeviceViewModelFactory))]
    [ExportMetadata("Model", "My Cloud Pro Series 4-Bay NAS")]
    [ExportMetadata("Type", "MyCloudPR4100")]
    [ExportMetadata("UDN", "urn:schemas-wd-com:device:WdNAS-DEV_0404:1")]
    [ExportMetadata("ModelNumber", "BNFA")]
    [ExportMetadata("OrionModelNumber", "MY_CLOUD_PR_4100")]
    public class DEV_0404 : IDeviceViewModelFactory
    {
        public IDeviceViewModel CreateDeviceViewModel(IDeviceModel model)
        {
            // Uses the single-name constructor, leaving DeviceNameLine2 and DeviceImage null; the
            // four-bay image is addressed through ImageResource.
            return new ViewModel(model, "GENERIC_DEVICE_MYCLOUDPR4100", "MyCloudPR4100_144x144.png".ImageResource());
        }
    }
}
