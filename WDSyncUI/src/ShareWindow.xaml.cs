using System;
using System.IO;
using System.Windows;

namespace WDSyncUI
{
    /// <summary>
    /// Asks for the recipients and a message, then shares the file as a download link by e-mail
    /// (SendEmailRequest).
    /// </summary>
    public partial class ShareWindow : Window
    {
        #region Fields
        private readonly string path;
        #endregion

        #region Constructor
        public ShareWindow(string path)
        {
            InitializeComponent();
            this.path = path;
            FileText.Text = path;
        }
        #endregion

        #region Private
        private void OnSend(object sender, RoutedEventArgs e)
        {
            try
            {
                new SendEmailRequest(RecipientBox.Text, Path.GetFileName(path), MessageText.Text, new[] { path }).Send();
                Close();
            }
            catch (Exception ex)
            {
                Log.LogError(ex.Message, "ShareWindow.OnSend", ex);
                MessageBox.Show(this, ex.Message, Title);
            }
        }
        #endregion
    }
}
