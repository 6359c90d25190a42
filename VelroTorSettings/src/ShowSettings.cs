/*
 * Creates the settings window and shows it without blocking, returning at once.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using VelroTorSettings;
using WDLog;

namespace VelroTorSettings
{
    [Serializable]
    public class ShowSettings
    {
        public void Show()
        {
            MainWindow wnd = new MainWindow();
            wnd.Show();
        }
    }
}
