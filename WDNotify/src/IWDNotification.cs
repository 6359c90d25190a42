using System;
using WDNotify.Data;

namespace WDNotify.Functions
{
    /// <summary>
    /// A notification as the notifier host shows it.
    /// </summary>
    public interface IWDNotification
    {
        #region Properties

        string ID { get; set; }
        string Type { get; set; }
        string Category { get; set; }
        string Name { get; set; }
        string Description { get; set; }
        string AppName { get; set; }
        DateTime Time { get; set; }

        /// <summary>
        /// Shown as a pop-up when true.
        /// </summary>
        bool IsVisible { get; set; }

        /// <summary>
        /// Listed among the host's notifications when true.
        /// </summary>
        bool IsEnabled { get; set; }

        /// <summary>
        /// Kept by the host after it has been shown when true.
        /// </summary>
        bool Persist { get; set; }

        /// <summary>
        /// Name of the colour the host shows the notification in.
        /// </summary>
        string Color { get; set; }

        BalloonTipIcon BalloonTipIcon { get; set; }

        /// <summary>
        /// What the host runs when the user clicks the notification.
        /// </summary>
        IWDNotificationAction Action { get; set; }

        #endregion
    }
}
