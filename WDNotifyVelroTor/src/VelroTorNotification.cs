using System;
using WDNotify.Data;
using WDNotify.Functions;

namespace WDNotifyVelroTor
{
    /// <summary>
    /// A sync or update notification handed to the notifier host; WDVelroTor and SoftwareUpdate fill
    /// it, and VelroTorNotify.SendNotification adds its look and action.
    /// </summary>
    public class VelroTorNotification : IWDNotification
    {
        #region IWDNotification Members

        public string ID { get; set; }
        public string Type { get; set; }
        public string Category { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string AppName { get; set; }
        public DateTime Time { get; set; }
        public bool IsVisible { get; set; }
        public bool IsEnabled { get; set; }
        public bool Persist { get; set; }
        public string Color { get; set; }
        public BalloonTipIcon BalloonTipIcon { get; set; }
        public IWDNotificationAction Action { get; set; }

        #endregion
    }
}
