using WDNotify.Functions;

namespace WDNotify.Factories
{
    /// <summary>
    /// The host's callback that a notifier plug-in hands each notification to.
    /// </summary>
    /// <param name="notification">the notification to show</param>
    public delegate void NotifyHandler(IWDNotification notification);
}
