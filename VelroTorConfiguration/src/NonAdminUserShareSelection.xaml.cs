/*
 * Dialog that asks for an administrator account. The caller supplies the admin users, and after OK
 * reads the chosen user name and the typed password from the two properties, which stay empty on
 * cancel.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using VelroTorDataContracts.DeviceInfo;

namespace VelroTorConfiguration
{
    public partial class NonAdminUserShareSelection : Window
    {
        public string AdminUsername { get; private set; }

        public string AdminPassword { get; private set; }

        public NonAdminUserShareSelection(List<User> adminUsers)
        {
            this.InitializeComponent();
            AdminUsername = string.Empty;
            AdminPassword = string.Empty;
            this.PART_AdminUsers.ItemsSource = adminUsers;
            this.PART_AdminUsers.SelectedIndex = 0;
            // With only one admin the list is hidden, and the preselected first user is used.
            if (1 == this.PART_AdminUsers.Items.Count)
            {
                this.PART_AdminUsers.Visibility = Visibility.Collapsed;
            }
        }

        private void OnOK(object sender, RoutedEventArgs e)
        {
            AdminUsername = ((User)(this.PART_AdminUsers.SelectedItem)).UserName;
            AdminPassword = this.PART_Password.Password;
            // Setting DialogResult closes the window, and ShowDialog returns this value.
            this.DialogResult = true;
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
