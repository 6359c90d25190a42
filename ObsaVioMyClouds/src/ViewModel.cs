/*
 * Stores a NAS device's name, an optional second name line and two image URIs, and returns them
 * through NASViewModelBase overrides; the base receives the device model, and the DEV factories
 * create the instances.
 */
using System;
using DeviceViewModel = ObsaVio.DeviceViewModel;
using Properties = ObsaVio.MyClouds.Properties;
using DevicePlugin = ObsaVio.DevicePlugin;

namespace ObsaVio.MyClouds
{
    public class ViewModel : DeviceViewModel.NASViewModelBase
    {
        private readonly String _name;
        private readonly String _name2;
        private readonly Uri _front;
        private readonly Uri _image;

        /// <summary>
        /// Every factory shown passes three arguments here, so _name2 and _image stay null.
        /// </summary>
        public ViewModel(DevicePlugin.IDeviceModel model, String name, Uri front, Uri image = null)
            : base(model)
        {
            _name = name;
            _front = front;
            _image = image;
        }

        /// <summary>
        /// Also sets the second name line; the factories above do not use it.
        /// </summary>
        public ViewModel(DevicePlugin.IDeviceModel model, String name, String name2, Uri front, Uri image = null)
            : base(model)
        {
            _name = name;
            _name2 = name2;
            _front = front;
            _image = image;
        }

        public override string DeviceName { get { return _name; } }
        public override string DeviceNameLine2 { get { return _name2; } }
        public override Uri DeviceImageFrontFacing { get { return _front; } }
        public override Uri DeviceImage { get { return _image; } }
    }
}
