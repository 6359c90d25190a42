/*
 * MEF-exported factory for the "MyCloudDL2100" type; its metadata binds the DEV_009B UDN and the
 * "BBAZ" model number to this class.
 */
using System;
using System.ComponentModel.Composition;
using ObsaVio.DevicePlugin;

namespace ObsaVio.MyClouds
{
    /// <summary>
    /// "MyCloudDL2100"
    /// </summary>
    [Export("DeviceViewModelFactory", typeof(IDeviceViewModelFactory))]
    [ExportMetadata("Model", "WD My Cloud DL2100")]
    [ExportMetadata("Type", "MyCloudDL2100")]
    [ExportMetadata("UDN", "urn:schemas-wd-com:device:WdNAS-DEV_009B:1")]
    [ExportMetadata("ModelNumber", "BBAZ")]
    [ExportMetadata("OrionModelNumber", "MY_CLOUD_DL2100")]
    public class DEV_009B : IDeviceViewModelFactory
    {
        public IDeviceViewModel CreateDeviceViewModel(IDeviceModel model)
        {
            // Building the Uri does not check that the resource exists, so a renamed or missing
            // image file only shows up when the Uri is loaded.
            return new ViewModel(model, "GENERIC_DEVICE_MYCLOUDDL2100", "MyCloudDL2100_144x144.png".ImageResource());
        }
    }
}
