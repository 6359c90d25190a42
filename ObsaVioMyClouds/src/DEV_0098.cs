/*
 * Registers via MEF export a factory that links the DEV_0098 UDN to the "MyCloudDL4100" type,
 * model number "BNEZ" and the listed Orion model number.
 */
using System;
using System.ComponentModel.Composition;
using ObsaVio.DevicePlugin;

namespace ObsaVio.MyClouds
{
    /// <summary>
    /// "MyCloudDL4100"
    /// </summary>
    [Export("DeviceViewModelFactory", typeof(IDeviceViewModelFactory))]
    [ExportMetadata("Model", "WD My Cloud DL4100")]
    [ExportMetadata("Type", "MyCloudDL4100")]
    [ExportMetadata("UDN", "urn:schemas-wd-com:device:WdNAS-DEV_0098:1")]
    [ExportMetadata("ModelNumber", "BNEZ")]
    [ExportMetadata("OrionModelNumber", "MY_CLOUD_DL4100")]
    public class DEV_0098 : IDeviceViewModelFactory
    {
        public IDeviceViewModel CreateDeviceViewModel(IDeviceModel model)
        {
            // Uses the three-argument constructor, so DeviceNameLine2 and DeviceImage return null
            // and only DeviceName and the front-facing image carry values.
            return new ViewModel(model, "GENERIC_DEVICE_MYCLOUDDL4100", "MyCloudDL4100_144x144.png".ImageResource());
        }
    }
}
