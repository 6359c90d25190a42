/*
 * Dialog for picking a folder on a NAS share from a tree of NasFolder items, with the chosen path
 * exposed in FullPath. Its constructor gives the window's dispatcher to PreferencesModel, which
 * Log.ShowMessage uses. Making a new folder opens MakeNewFolder under the selected folder, or
 * under the model's selected share when none is selected. After success the new folder is selected
 * in the tree through SelectFolderEvent, which is queued on the dispatcher so it runs after the
 * nested dialog has returned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Threading;
using VelroTorDataContracts;
using VelroTorDataContracts.DeviceInfo;
using WDLocale;


namespace VelroTorSettings
{
    /// <summary>
    /// Interaction logic for NasBrowseForFolder.xaml
    /// </summary>
    public partial class NasBrowseForFolder : Window, System.ComponentModel.INotifyPropertyChanged
    {

        internal delegate void DelegateSelectFolder(NasFolder selectFolder);
        internal event DelegateSelectFolder SelectFolderEvent;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        public NasBrowseForFolder()
        {
            PreferencesModel.Dispatcher = this.Dispatcher;
            InitializeComponent();
            _model = this.DataContext as PreferencesModel;
            // SelectNewFolder is the handler raised through BeginInvoke in OnMakeNew.
            this.SelectFolderEvent += SelectNewFolder;
        }

        public Share SelectedShare
        {
            get;
            private set;
        }

        public string ParentPath
        {
            get;
            private set;
        }

        public string FullPath
        {
            get;
            private set;
        }

        PreferencesModel _model;

        private void SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // A selection that is not a NasFolder clears FullPath, which OnMakeNew treats as the
            // share's top level.
            NasFolder nf = e.NewValue as NasFolder;
            if (nf != null)
            {
                FullPath = nf.FullPath;
            }
            else
            {
                FullPath = null;
            }
        }

        private void FoldersPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!(sender is TreeViewItem))
            {
                NasFolder item = PART_Folders.SelectedItem as NasFolder;
                if (item != null)
                {
                    item.IsSelected = false;
                }
            }
        }


        private void OnOK(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void OnMakeNew(object sender, RoutedEventArgs e)
        {
            if (_model == null)
            {
                _model = this.DataContext as PreferencesModel;
            }

            // With no folder selected, the parent is the share itself; the share is kept in
            // SelectedShare so SelectNewFolder can restore it.
            bool top = String.IsNullOrEmpty(FullPath);
            if (top)
            {
                SelectedShare = _model.SelectedShare;
                ParentPath = SelectedShare.ShareName;
            }
            else
            {
                ParentPath = FullPath;
            }
            // For example a share name "Public" becomes "/Public".
            if (!ParentPath.StartsWith(System.IO.Path.AltDirectorySeparatorChar.ToString()))
            {
                ParentPath = System.IO.Path.AltDirectorySeparatorChar + ParentPath;
            }

            MakeNewFolder mf = new MakeNewFolder(ParentPath);
            mf.DataContext = this.DataContext;
            mf.Owner = this;
            bool? make = mf.ShowDialog();

            if (make.HasValue && make.Value)
            {
                // This NasFolder is only used for its path, to find the matching item already in
                // the tree.
                NasFolder newFolder = new NasFolder(_model.SelectedDevice.Device, mf.NewFolderPath, _model);
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new DelegateSelectFolder(SelectFolderEvent), newFolder);
            }
        }

        private void SelectNewFolder(NasFolder selectFolder)
        {
            if (string.IsNullOrEmpty(FullPath))
            {
                // The share captured in OnMakeNew is assigned back before its top-level folders
                // are searched.
                _model.SelectedShare = this.SelectedShare;
                DoSelectNewFolder(_model.FoldersOnShare, selectFolder);
            }
            else
            {
                // The current tree selection is the parent. Its subfolders are reloaded and it is
                // expanded so the new folder is among its items.
                NasFolder parentFolder = PART_Folders.SelectedItem as NasFolder;
                parentFolder.GetSubFolders();
                parentFolder.IsExpanded = true;
                DoSelectNewFolder(parentFolder, selectFolder);
            }
        }

        private void DoSelectNewFolder(NasFolder parentFolder, NasFolder selectFolder)
        {
            // MakeNewFolder paths end with '/' while tree paths do not, e.g. "/Public/Docs/" is
            // matched as "/Public/Docs". When no item matches, nothing is selected.
            string path = selectFolder.FullPath.TrimEnd('/');
            foreach (var folder in parentFolder.ItemSource)
            {
                if (folder.FullPath == path)
                {
                    folder.IsSelected = true;
                    PART_Folders.Focus();
                    break;
                }
            }
        }
    }
}
