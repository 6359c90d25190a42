/*
 * Code-behind for the NAS chooser control. It keeps the device list's current selection scrolled
 * into view and blocks right-clicks on the element wired to the right-button handler.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace VelroTorConfiguration
{
    /// <summary>
    /// Interaction logic for ChooseNAS.xaml
    /// </summary>
    public partial class ChooseNAS : UserControl
    {
        #region Constructors/Destructor(s)

        #region Public

        #region Constructors

        public ChooseNAS()
        {
            this.InitializeComponent();
        }

        #endregion Constructors

        #endregion Public

        #region Private

        #region Events

        /// <summary>
        /// Any sender that is not a ListBox is ignored. Each selection change, whether made in code
        /// or by the user, scrolls the newly selected item into view.
        /// </summary>
        private void BringSelectionIntoView(object sender, SelectionChangedEventArgs e)
        {
            ListBox ctrlDevices = sender as ListBox;
            if (ctrlDevices != null)
            {
                ctrlDevices.ScrollIntoView(ctrlDevices.SelectedItem);
            }
        }

        /// <summary>
        /// Marking the tunneling preview event as handled stops the right-button press before the
        /// element's own handlers deal with it.
        /// </summary>
        private void PART_EcoSystem_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Disables right-clicking
            e.Handled = true;
        }

        #endregion Events

        #endregion Private

        #endregion Constructors/Destructor(s)
    }
}
