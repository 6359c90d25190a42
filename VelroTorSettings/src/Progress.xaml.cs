using System.Windows;

namespace VelroTorSettings
{
    /// <summary>
    /// Interaction logic for Progress.xaml: the modal progress of a restore, bound to the
    /// settings' model, closed by the model's restore callbacks or by Cancel.
    /// </summary>
    public partial class Progress : Window
    {
        public Progress()
        {
            InitializeComponent();
        }
    }
}
