/*
 * Code-behind for the user login window. Apart from building its markup, its only logic is a
 * cancel handler that sets the dialog result.
 */
using VelroTorConfiguration.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using WDUtilities;

namespace VelroTorConfiguration
{
    /// <summary>
    /// Interaction logic for DeviceUserLogin.xaml
    /// </summary>
    public partial class DeviceUserLogin : Window
    {
        #region Constructors/Destructor(s)

        #region Public
        public DeviceUserLogin()
        {
            this.InitializeComponent();
        }
        #endregion Public

        #region Private
        private void OnCancel(object sender, RoutedEventArgs e)
        {
            // When the window was opened with ShowDialog, setting DialogResult closes it, and
            // ShowDialog returns false to the caller.
            this.DialogResult = false;
        }
        #endregion Private

        #endregion Constructors/Destructor(s)

    }
}
