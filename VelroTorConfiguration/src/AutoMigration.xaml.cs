/*
 * Code-behind for the AutoMigration view. Its only logic is a constructor that builds the content
 * defined in the matching markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using ViewModels = VelroTorConfiguration.ViewModels;

namespace VelroTorConfiguration
{
    /// <summary>
    /// Interaction logic for AutoMigration.xaml
    /// </summary>
    public partial class AutoMigration
    {
        #region Constructor(s)/Destructor(s)

        #region Public
        public AutoMigration()
        {
            // Creates the named elements declared in the markup, so it must run before any of them
            // is used.
            this.InitializeComponent();
        }
        #endregion Public

        #endregion Constructor(s)/Destructor(s)
    }
}
