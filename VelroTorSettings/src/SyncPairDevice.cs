using System.ComponentModel;
using System.Windows.Input;
using VelroTorDataContracts.DeviceInfo;

namespace VelroTorSettings
{
    /// <summary>
    /// An entry of the settings window's device list: a sync device, whose command shows its
    /// sync pairs, or a menu entry (add device, remove device) with its command and no device.
    /// The list hands its SelectionChangedEventArgs to the chosen entry's command.
    /// </summary>
    public class SyncPairDevice : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #region properties
        /// <summary>
        /// The device, or null for a menu entry.
        /// </summary>
        public VelroTorDevice Device { get; set; }

        /// <summary>
        /// The text shown: the device's name (refreshed from the service) or the menu entry's.
        /// </summary>
        public string Text
        {
            get
            {
                return _text;
            }
            set
            {
                _text = value;
                OnPropertyChanged("Text");
            }
        }
        private string _text;

        public ICommand Command { get; set; }
        #endregion
    }
}
