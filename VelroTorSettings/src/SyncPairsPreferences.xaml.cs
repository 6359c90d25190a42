using System.Windows.Controls;

namespace VelroTorSettings
{
    /// <summary>
    /// Interaction logic for SyncPairsPreferences.xaml: the devices with their menu entries (add,
    /// remove) and the chosen device's sync pairs.
    /// </summary>
    public partial class SyncPairsPreferences : UserControl
    {
        public SyncPairsPreferences()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each entry chosen runs its own command with the selection's change (show the device's
        /// pairs, add a device, remove the device chosen before); the separator has none.
        /// </summary>
        private void OnDeviceSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            foreach (SyncPairDevice device in e.AddedItems)
            {
                if (null != device && null != device.Command && device.Command.CanExecute(e))
                {
                    device.Command.Execute(e);
                }
            }
        }
    }
}
