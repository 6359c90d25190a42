/*
 * Registers through MEF a factory that binds the DEV_0314 UDN to the "MyCloudEX2Ultra" type, with
 * model number "BVBZ" and its Orion model number.
 */
using System;
using System.ComponentModel.Composition;
using ObsaVio.DevicePlugin;

namespace ObsaVio.MyClouds
{
    /// <summary>
    /// "MyCloudEX2Ultra"
    /// </summary>
    [Export("DeviceViewModelFactory", typeof(IDeviceViewModelFactory))]
    [ExportMetadata("Model", "WD My Cloud EX2 Ultra")]
    [ExportMetadata("Type", "MyCloudEX2Ultra")]
    [ExportMetadata("UDN", "urn:schemas-wd-com:device:WdNAS-DEV_0314:1")]
    [ExportMetadata("ModelNumber", "BVBZ")]
    [ExportMetadata("OrionModelNumber", "MY_CLOUD_NEXT_GEN_EX2")]
    public class DEV_0314 : IDeviceViewModelFactory
    {
        public IDeviceViewModel CreateDeviceViewModel(IDeviceModel model)
        {
            // Every call yields a fresh ViewModel whose DeviceName is the fixed string below and
            // whose front image points at the EX2 Ultra file in the pack Resources folder.
            return new ViewModel(model, "GENERIC_DEVICE_MYCLOUDEX2ULTRA", "MyCloudEX2Ultra_144x144.png".ImageResource());
        }
    }
}
