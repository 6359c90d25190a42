/*
 * Holds the action attached to each notification and carries it out when the user acts on it.
 * SendNotification fills Type from the notification's category and Description from its name and
 * text; DoAction then picks the behaviour from Type.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using DorraTia;
using WDAppPlugin;
using WDNotify.Functions;

namespace WDNotifyVelroTor
{
    public class VelroTorNotificationAction : IWDNotificationAction, IPropertyBag, IDisposable
    {
        public void Dispose()
        {
        }

        public string Type { get; set; }

        #region IWDNotificationAction Members

        public string ID { get; set; }
        public string Name { get; set; }

        public string Description { get; set; }

        public void DoAction()
        {
            // INFO and ERROR show Description in a message box titled with the localized app name.
            // CONFLICT and any other Type do nothing. SOFTWAREUPDATE opens the update dialog with
            // the ID and version last stored by SoftwareUpdate.
            switch (Type)
            {
                case "INFO":
                    ShowInfo();
                    break;
                case "CONFLICT":
                    break;
                case "ERROR":
                    ShowError();
                    break;
                case "SOFTWAREUPDATE":
                    UpdateMgr.Instance.PresentUpdateDialog(LocaleMgr.Instance.LookupString("MAIN_win", "VelroTor"), SoftwareUpdate.SoftwareID, SoftwareUpdate.ProductVersion);
                    break;
            }
        }

        /// <summary>
        /// The MessageBox calls stand in methods of their own, so DoAction runs where WPF cannot
        /// load (Mono) for the actions that need none.
        /// </summary>
        private void ShowInfo()
        {
            MessageBox.Show(Description, LocaleMgr.Instance.LookupString("MAIN_win","VelroTor"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        private void ShowError()
        {
            MessageBox.Show(Description, LocaleMgr.Instance.LookupString("MAIN_win","VelroTor"), MessageBoxButton.OK, MessageBoxImage.Hand);
        }

        #endregion

        #region IWDNotificationAction Members

        public Dictionary<string, string> PropertyBag { get; protected set; }

        #endregion
    }
}
