using System.Threading;
using System.Threading.Tasks;
using WDNotify.Factories;

namespace WDNotify.Functions
{
    /// <summary>
    /// A notifier plug-in: the notifier host creates it, hands it a callback through Notify and
    /// shows each notification the plug-in passes to that callback.
    /// </summary>
    public interface IWDNotify
    {
        #region Properties

        /// <summary>
        /// Name of the application the plug-in notifies for.
        /// </summary>
        string AppName { get; set; }

        /// <summary>
        /// Culture name of the plug-in's strings.
        /// </summary>
        string Locale { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Culture names the plug-in can show its strings in.
        /// </summary>
        string[] GetSupportedLocales();

        /// <summary>
        /// Registers the host's callback for new notifications.
        /// </summary>
        Task Notify(NotifyHandler callback, CancellationToken cancellationToken);

        /// <summary>
        /// Registers the host's callback for updated notifications.
        /// </summary>
        Task NotifyUpdate(NotifyHandler callback, CancellationToken cancellationToken);

        /// <summary>
        /// The plug-in's notification with the given id, if it keeps one.
        /// </summary>
        IWDNotification GetNotification(string id);

        /// <summary>
        /// Parameters handed to the host from outside, e.g. on its command line.
        /// </summary>
        void ExternalNotification(string[] parameters);

        /// <summary>
        /// Tells the plug-in that the host removed one of its notifications.
        /// </summary>
        void NotificationRemoved(IWDNotification notification);

        #endregion
    }
}
