using System.Windows;

namespace DorraTia
{
    /// <summary>
    /// The status window that OnStatusViewer shows as a dialog: a WPF window with the product's
    /// name, made when the viewer is.
    /// </summary>
    public class StatusViewer
    {
        #region Fields
        private readonly Window window;
        #endregion

        public StatusViewer()
        {
            this.window = new Window()
            {
                Title = LocaleMgr.Instance.LookupString("MAIN_win", "VelroTor"),
                Width = 336,
                Height = 200,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
            };
        }

        #region Methods
        public bool? ShowDialog()
        {
            return this.window.ShowDialog();
        }

        public bool Activate()
        {
            return this.window.Activate();
        }

        public bool Focus()
        {
            return this.window.Focus();
        }
        #endregion
    }
}
