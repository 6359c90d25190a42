using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using VelroTorDataContracts.Notification;
using WDNotify.Functions;
using WDNotifyVelroTor;

namespace VelroTor.Tests.Notifier
{
    /// <summary>
    /// Runs the notifier plug-in in an application domain of its own, whose config names the test
    /// service's port, as a notifier host would: it hands the plug-in a handler and keeps each
    /// notification as "category|name|description|visible|action|action description".
    /// </summary>
    public class NotifierDriver : MarshalByRefObject, IDisposable
    {
        private readonly VelroTorNotify notify;
        private readonly List<string> shown = new List<string>();

        /// <summary>
        /// A driver in a new domain based on the test output, with the given app settings.
        /// </summary>
        public static NotifierDriver Create(string folder, IDictionary<string, string> settings)
        {
            string config = Path.Combine(folder, "notifier.config");
            File.WriteAllText(config, "<configuration><appSettings>" + string.Concat(settings.Select(x => string.Format("<add key=\"{0}\" value=\"{1}\" />", x.Key, x.Value))) + "</appSettings></configuration>");
            AppDomain domain = AppDomain.CreateDomain("Notifier" + Guid.NewGuid(), null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
            return (NotifierDriver)domain.CreateInstanceAndUnwrap(typeof(NotifierDriver).Assembly.FullName, typeof(NotifierDriver).FullName);
        }

        public NotifierDriver()
        {
            notify = new VelroTorNotify();
            notify.Notify(Show, CancellationToken.None);
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }

        public string Locale
        {
            get { return notify.Locale; }
            set { notify.Locale = value; }
        }

        public string[] SupportedLocales()
        {
            return notify.GetSupportedLocales();
        }

        public string[] Shown()
        {
            lock (shown)
            {
                return shown.ToArray();
            }
        }

        /// <summary>
        /// Runs the plug-in's update check now rather than on its timer.
        /// </summary>
        public void CheckForUpdate()
        {
            object update = typeof(VelroTorNotify).GetField("softwareUpdate", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(notify);
            update.GetType().GetMethod("OnCheckForUpdate", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(update, null);
        }

        /// <summary>
        /// Hands the plug-in's own notification client an event, as the service's callback does.
        /// </summary>
        public void Deliver(string category, string title, string description, bool showDesktopNotifications)
        {
            NotificationEvent notifyEvent = category == "INFO" ? new InfoNotificationEvent() : category == "CONFLICT" ? (NotificationEvent)new FileConflictsNotificationEvent() : new FileErrorsNotificationEvent();
            notifyEvent.EventTitle = title;
            notifyEvent.EventDescription = description;
            Client().OnNotification(notifyEvent, showDesktopNotifications);
        }

        /// <summary>
        /// Whether the plug-in's notification client is subscribed over an open channel.
        /// </summary>
        public bool Connected()
        {
            WDVelroTor client = Client();
            return client != null && client.Client != null && ((System.ServiceModel.ICommunicationObject)client.Client).State == System.ServiceModel.CommunicationState.Opened;
        }

        /// <summary>
        /// Points the domain's clients at another port from now on.
        /// </summary>
        public void SetPort(string port)
        {
            var settings = ConfigurationManager.AppSettings;
            typeof(System.Collections.Specialized.NameObjectCollectionBase).GetProperty("IsReadOnly", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(settings, false);
            settings.Set("VelroTorServicePort", port);
        }

        public void Dispose()
        {
            notify.Dispose();
        }

        private static WDVelroTor Client()
        {
            return (WDVelroTor)typeof(VelroTorNotify).GetField("wdVelroTor", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        private void Show(IWDNotification notification)
        {
            lock (shown)
            {
                shown.Add(string.Join("|", notification.Category, notification.Name, notification.Description, notification.IsVisible, notification.Action.Name, notification.Action.Description));
            }
        }
    }
}
