using System;
using System.Windows;
using System.Windows.Controls;

namespace WDUtilities
{
    /// <summary>
    /// A password box with a check box that shows the password as plain text while it is checked.
    /// </summary>
    public class ShowPasswordBox : UserControl
    {
        #region private vars
        private readonly PasswordBox _passwordBox = new PasswordBox();
        private readonly TextBox _textBox = new TextBox();
        private readonly CheckBox _show = new CheckBox();
        #endregion

        #region CC's
        public ShowPasswordBox()
        {
            _textBox.Visibility = Visibility.Collapsed;
            _show.Content = "Show password";
            _show.Checked += (sender, e) => ShowText(true);
            _show.Unchecked += (sender, e) => ShowText(false);
            StackPanel panel = new StackPanel();
            panel.Children.Add(_passwordBox);
            panel.Children.Add(_textBox);
            panel.Children.Add(_show);
            Content = panel;
        }
        #endregion

        #region properties
        /// <summary>
        /// The password, from whichever box is showing.
        /// </summary>
        public string Password
        {
            get { return (true == _show.IsChecked) ? _textBox.Text : _passwordBox.Password; }
            set
            {
                _passwordBox.Password = value;
                _textBox.Text = value;
            }
        }
        #endregion

        #region private methods
        /// <summary>
        /// Carries the password over to the box that is shown next.
        /// </summary>
        private void ShowText(bool show)
        {
            if (show)
            {
                _textBox.Text = _passwordBox.Password;
            }
            else
            {
                _passwordBox.Password = _textBox.Text;
            }
            _textBox.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
            _passwordBox.Visibility = show ? Visibility.Collapsed : Visibility.Visible;
        }
        #endregion
    }
}
