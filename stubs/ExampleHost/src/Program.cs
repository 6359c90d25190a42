// Stand-in for the maker's app manager, menu host and notifier host (not the maker's program).
// It loads the plug-ins of the folders given on the command line, or else in the setting
// PluginFolders, answers the app manager's pipe, starts the app plug-ins, hands each notifier
// plug-in a handler that prints its notifications, and reads commands from the console.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using WDAppPlugin;
using WDNotify.Functions;

namespace ExampleHost
{
    class Program
    {
        #region Fields
        private static readonly List<IWDNotification> notifications = new List<IWDNotification>();
        #endregion

        #region Methods
        static void Main(string[] args)
        {
            string[] folders = (args.Length > 0 ? args : ConfigurationManager.AppSettings["PluginFolders"].Split(';'))
                .Select(f => Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, f))).ToArray();

            var pipe = new AppManagerPipe();
            var message = new AutoResetEvent(false);
            pipe.MessageReceived += parameters =>
            {
                Console.WriteLine("App manager message: {0}", String.Join(" | ", parameters));
                message.Set();
            };
            pipe.Start();

            List<IAppPlugin> appPlugins = PluginLoader.LoadAppPlugins(folders);
            foreach (IAppPlugin plugin in appPlugins)
            {
                Console.WriteLine("Starting {0}", plugin.GetType().FullName);
                plugin.Start();
            }

            var cancel = new CancellationTokenSource();
            List<IWDNotify> notifiers = PluginLoader.Create<IWDNotify>(folders);
            foreach (IWDNotify notifier in notifiers)
            {
                Console.WriteLine("Notifier {0}", notifier.AppName);
                notifier.Notify(ShowNotification, cancel.Token);
            }

            // Menu plug-ins (IWDMenu) join here.

            Console.WriteLine("Commands: a <n> runs notification n's action, q quits.");
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "q")
            {
                RunCommand(line.Trim().Split(' '));
            }

            cancel.Cancel();
            message.Reset();
            foreach (IAppPlugin plugin in appPlugins)
            {
                Console.WriteLine("Stopping {0}", plugin.GetType().FullName);
                plugin.Stop();
                (plugin as IDisposable)?.Dispose();
            }
            foreach (IDisposable notifier in notifiers.OfType<IDisposable>())
            {
                notifier.Dispose();
            }
            // The app plug-ins' last word comes once their work has ended.
            if (appPlugins.Count > 0)
            {
                message.WaitOne(30000);
            }
        }

        private static void ShowNotification(IWDNotification notification)
        {
            lock (notifications)
            {
                notifications.Add(notification);
                Console.WriteLine("Notification {0} [{1}] {2}: {3}", notifications.Count, notification.Category, notification.Name, notification.Description);
            }
        }

        private static void RunCommand(string[] command)
        {
            try
            {
                int index;
                if (command.Length == 2 && command[0] == "a" && Int32.TryParse(command[1], out index))
                {
                    IWDNotification notification;
                    lock (notifications)
                    {
                        notification = notifications[index - 1];
                    }
                    notification.Action.DoAction();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
        #endregion
    }
}
