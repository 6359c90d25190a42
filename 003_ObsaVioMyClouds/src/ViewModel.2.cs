using System;
using ObsaVio.DeviceViewModel;
using ObsaVio.DevicePlugin;

namespace ObsaVio.MyClouds
{
    /// <summary>
    /// Holds a name key and picture URIs that are fixed at construction. Every override just
    /// returns a stored value.
    /// </summary>
    public class ViewModel : NASViewModelBase
    {
        private readonly string _name;
        private readonly string _name2;
        private readonly Uri _front;
        private readonly Uri _image;

        /// <summary>
        /// This constructor leaves _name2 unset, so DeviceNameLine2 returns null. Image defaults to
        /// null, so DeviceImage may also be null.
        /// </summary>
        public ViewModel(IDeviceModel model, string name, Uri front, Uri image = null)
            : base(model)
        {
            _name = name;
            _front = front;
            _image = image;
        }

        public ViewModel(IDeviceModel model, string name, string name2, Uri front, Uri image = null)
            : base(model)
        {
            _name = name;
            _name2 = name2;
            _front = front;
            _image = image;
        }

        public override string DeviceName
        {
            get { return _name; }
        }

        public override string DeviceNameLine2
        {
            get { return _name2; }
        }

        public override Uri DeviceImageFrontFacing
        {
            get { return _front; }
        }

        public override Uri DeviceImage
        {
            get { return _image; }
        }
    }
}
