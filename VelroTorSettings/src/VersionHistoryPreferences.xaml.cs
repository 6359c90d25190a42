using System;
using System.Windows;
using System.Windows.Controls;

namespace VelroTorSettings
{
    /// <summary>
    /// Interaction logic for VersionHistoryPreferences.xaml: a synced file dropped here shows its
    /// previous versions, which can be viewed or restored.
    /// </summary>
    public partial class VersionHistoryPreferences : UserControl
    {
        public VersionHistoryPreferences()
        {
            InitializeComponent();
        }

        internal PreferencesModel Model
        {
            get
            {
                return this.DataContext as PreferencesModel;
            }
        }

        private void DropList_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // Only the first dropped file is used.
                String[] fileNames = (String[])e.Data.GetData(DataFormats.FileDrop);
                Model.GetPreviousVersions(fileNames[0]);
            }
        }
    }
}
