/*
 * Maps the DEV_0092 UDN and the "KC2A" and "WD_MY_CLOUD_EX2" model numbers, via MEF export
 * metadata, to a factory for "MyCloudEX2" view models.
 */
using System;
using System.ComponentModel.Composition;
using ObsaVio.DevicePlugin;

namespace ObsaVio.MyClouds
{
    /// <summary>
    /// "MyCloudEX2"
    /// </summary>
    [Export("DeviceViewModelFactory", typeof(IDeviceViewModelFactory))]
    [ExportMetadata("Model", "WD My Cloud EX2")]
    [ExportMetadata("Type", "MyCloudEX2")]
    [ExportMetadata("UDN", "urn:schemas-wd-com:device:WdNAS-DEV_0092:1")]
    [ExportMetadata("ModelNumber", "KC2A")]
    [ExportMetadata("OrionModelNumber", "WD_MY_CLOUD_EX2")]
    public class DEV_0092 : IDeviceViewModelFactory
    {
        public IDeviceViewModel CreateDeviceViewModel(IDeviceModel model)
        {
            // Each call wraps the given model in a new ViewModel; nothing is cached, and the model
            // goes straight to the base constructor.
            return new ViewModel(model, "GENERIC_DEVICE_MYCLOUDEX2", "MyCloudEX2_144x144.png".ImageResource());
        }
    }
}
