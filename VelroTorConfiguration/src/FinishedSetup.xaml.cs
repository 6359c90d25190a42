/*
 * Code-behind for the FinishedSetup view. Its only logic is a constructor that loads the content
 * defined in the matching markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace VelroTorConfiguration
{
    /// <summary>
    /// Interaction logic for FinishedSetup.xaml
    /// </summary>
    public partial class FinishedSetup : UserControl
    {
        #region Constructors/Destructor(s)

        #region Public

        #region Constructors

        public FinishedSetup()
        {
            // Creates the elements declared in the markup. This class defines no other behaviour.
            this.InitializeComponent();
        }

        #endregion Constructors

        #endregion Public

        #endregion Constructors/Destructor(s)
    }
}
