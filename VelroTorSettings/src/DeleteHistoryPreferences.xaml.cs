/*
 * Accepts files dragged onto a list and asks the preferences model for the deleted versions of the
 * first dropped file. The model is read from DataContext on first use and then cached.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using WDUtilities;

namespace VelroTorSettings
{
    /// <summary>
    /// Interaction logic for DeleteHistoryPreferences.xaml
    /// </summary>
    public partial class DeleteHistoryPreferences : UserControl
    {
        public DeleteHistoryPreferences()
        {
            InitializeComponent();
        }

        PreferencesModel _model = null;
        internal PreferencesModel Model
        {
            get
            {
                if (_model == null)
                {
                    // The cast yields null when DataContext is not a PreferencesModel, so the next
                    // access tries again; once found, later DataContext changes are ignored.
                    _model = this.DataContext as PreferencesModel;
                }
                return _model;
            }

        }

        private void DropList_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                String[] fileNames = (String[])e.Data.GetData(DataFormats.FileDrop);
                Model.GetDeletedVersions(fileNames[0]);
            }
        }
    }
}
