using System.Windows;
using System.Windows.Threading;

namespace DorraTia
{
    /// <summary>
    /// The status window that OnStatusViewer shows as a dialog: a WPF window with the product's
    /// name, made when the viewer is. The window is held as WindowsBase's DispatcherObject, so that
    /// the class (and the menu that holds it) loads where PresentationFramework is missing (Mono).
    /// </summary>
    public class StatusViewer
    {
        #region Fields
        private readonly DispatcherObject window;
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
            return ((Window)this.window).ShowDialog();
        }

        public bool Activate()
        {
            return ((Window)this.window).Activate();
        }

        public bool Focus()
        {
            return ((Window)this.window).Focus();
        }
        #endregion
    }
}
