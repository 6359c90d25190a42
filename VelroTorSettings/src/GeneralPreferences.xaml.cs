/*
 * Code-behind for the general preferences page; it enables the submit button only while the email
 * box holds text that StringUtils.IsValidEmailAddress accepts.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using WDUtilities;

using WDLocale;

namespace VelroTorSettings
{
    /// <summary>
    /// Interaction logic for GeneralPreferences.xaml
    /// </summary>
    public partial class GeneralPreferences : UserControl
    {
        public GeneralPreferences()
        {
            InitializeComponent();
        }

        private void OnTextChanged(object sender, RoutedEventArgs e)
        {
            // If PART_Email is null, the button is disabled.
            this.PART_Submit.IsEnabled = PART_Email != null && StringUtils.IsValidEmailAddress(PART_Email.Text);
        }


    }
}
