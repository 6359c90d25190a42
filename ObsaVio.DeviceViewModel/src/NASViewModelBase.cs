using System;
using ObsaVio.DevicePlugin;

namespace ObsaVio.DeviceViewModel
{
    /// <summary>
    /// Base of a NAS device's view model: holds the device; the plug-in gives the name key and
    /// pictures.
    /// </summary>
    public abstract class NASViewModelBase : IDeviceViewModel
    {
        #region constructors
        protected NASViewModelBase(IDeviceModel model)
        {
            DeviceModel = model;
        }
        #endregion  // constructors

        #region properties
        public IDeviceModel DeviceModel { get; set; }
        public abstract string DeviceName { get; }
        public abstract string DeviceNameLine2 { get; }
        public abstract Uri DeviceImageFrontFacing { get; }
        public abstract Uri DeviceImage { get; }
        #endregion  // properties
    }
}
