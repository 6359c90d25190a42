/*
 * Code-behind for the Congrats view. Its only logic is a constructor that builds the content from
 * the matching markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace VelroTorConfiguration
{
    /// <summary>
    /// Interaction logic for Congrats.xaml
    /// </summary>
    public partial class Congrats : UserControl
    {
        #region Constructors/Destructor(s)

        #region Public

        #region Constructors

        public Congrats()
        {
            // Builds the markup's elements. Nothing in this class runs after it.
            this.InitializeComponent();
        }

        #endregion Constructors

        #endregion Public

        #endregion Constructors/Destructor(s)
    }
}
