using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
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
        private readonly List<IWDNotificationAction> actions = new List<IWDNotificationAction>();
        private readonly StringWriter output = new StringWriter();

        /// <summary>
        /// A driver in a new domain based on the test output, with the given app settings.
        /// </summary>
        public static NotifierDriver Create(string folder, IDictionary<string, string> settings)
        {
            string config = Path.Combine(folder, "notifier-" + Guid.NewGuid().ToString("N") + ".config");
            File.WriteAllText(config, "<configuration><appSettings>" + string.Concat(settings.Select(x => string.Format("<add key=\"{0}\" value=\"{1}\" />", x.Key, x.Value))) + "</appSettings></configuration>");
            AppDomain domain = AppDomain.CreateDomain(Path.GetFileNameWithoutExtension(config), null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
            return (NotifierDriver)domain.CreateInstanceAndUnwrap(typeof(NotifierDriver).Assembly.FullName, typeof(NotifierDriver).FullName);
        }

        public NotifierDriver()
        {
            Console.SetOut(output);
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
        /// Runs the action of the first notification shown that starts with the text, as the host's button does.
        /// </summary>
        public void DoAction(string start)
        {
            Run(actions[Array.FindIndex(Shown(), x => x.StartsWith(start))].DoAction);
        }

        /// <summary>
        /// Runs the plug-in's update check now rather than on its timer.
        /// </summary>
        public void CheckForUpdate()
        {
            object update = typeof(VelroTorNotify).GetField("softwareUpdate", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(notify);
            Run(() => update.GetType().GetMethod("OnCheckForUpdate", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(update, null));
        }

        /// <summary>
        /// Whether the plug-in has made its notification client, and whether that is subscribed
        /// over an open channel.
        /// </summary>
        public bool Started(bool connected)
        {
            WDVelroTor client = Client();
            return client != null && (!connected || client.Client != null && ((System.ServiceModel.ICommunicationObject)client.Client).State == System.ServiceModel.CommunicationState.Opened);
        }

        /// <summary>
        /// What the plug-in wrote to its console, e.g. a line for each ping of the service.
        /// </summary>
        public string Output()
        {
            return output.ToString();
        }

        public void Dispose()
        {
            Run(notify.Dispose);
        }

        /// <summary>
        /// Runs the plug-in's code on a thread of its own, as its timers and the service's
        /// callbacks do: away from the test's synchronization context.
        /// </summary>
        private static void Run(Action action)
        {
            Task.Run(action).Wait();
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
                actions.Add(notification.Action);
            }
        }
    }
}
