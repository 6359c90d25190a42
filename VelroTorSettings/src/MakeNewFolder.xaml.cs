/*
 * Dialog that asks for a folder name under a given parent path and has the preferences model
 * create it. The parent path is made to end with '/', and the label text is formatted with it. On
 * OK the new path is the parent plus the name plus '/'. The dialog closes with a true result only
 * when the model reports success; an exception is shown in a message box and the dialog stays
 * open.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace VelroTorSettings
{
    /// <summary>
    /// Interaction logic for MakeNewFolder.xaml
    /// </summary>
    public partial class MakeNewFolder : Window
    {
        private PreferencesModel _model;


        public MakeNewFolder(string parentPath, string title = "")
        {
            InitializeComponent();
            if (!String.IsNullOrEmpty(title))
            {
                Title = title;
            }
            ParentPath = parentPath;
            // For example "/Public" becomes "/Public/".
            if (!ParentPath.EndsWith("/"))
            {
                ParentPath += "/";
            }
            PART_lblNewFolder.Text = String.Format(PART_lblNewFolder.Text, ParentPath);
            // NasBrowseForFolder assigns DataContext only after this constructor returns, so this
            // can be null there; OnOK reads it again.
            _model = this.DataContext as PreferencesModel;
        }
        
        public string NewFolderName
        {
            get;
            private set;
        }
        public string NewFolderPath
        {
            get;
            private set;
        }

        public string ParentPath
        {
            get;
            private set;
        }

        private void OnInitialized(object sender, EventArgs e)
        {
            PutFocus();
        }

        
        private void PutFocus()
        {
            PART_tbxNewFolder.Focus();
            PART_tbxNewFolder.SelectAll();
        }

        private void OnOK(object sender, RoutedEventArgs e)
        {
            try
            {
                NewFolderName = PART_tbxNewFolder.Text;
                // For example, ParentPath "/Public/" and name "Docs" give "/Public/Docs/".
                NewFolderPath = ParentPath + NewFolderName + "/";

                if (_model == null)
                {
                    _model = this.DataContext as PreferencesModel;
                }
                _model = this.DataContext as PreferencesModel;

                bool created = _model.CreateNewFolder(NewFolderPath);
                if (created)
                {
                    DialogResult = true;
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show(this, exc.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void PART_tbxNewFolder_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Only the last character of the composed text is checked. Control keys such as
            // backspace pass, and a character not valid in file names is rejected by marking the
            // input handled.
            char c = e.Text[e.Text.Length - 1];

            if (!char.IsControl(c) && !WDUtilities.StringUtils.IsValidCharForFileName(c))
                 e.Handled = true;
        }

    }
}
