// Stand-in for the maker's app manager, menu host and notifier host (not the maker's program).
// It loads the plug-ins of the folders given on the command line, or else in the setting
// PluginFolders, answers the app manager's pipe, starts the app plug-ins, hands each notifier
// plug-in a handler that prints its notifications, shows the menu plug-ins' entries and reads
// commands from the console.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using System.Windows.Threading;
using WDAppPlugin;
using WDMenu.Factories;
using WDMenu.Functions;
using WDNotify.Functions;

namespace ExampleHost
{
    class Program
    {
        #region Fields
        private static readonly List<IWDNotification> notifications = new List<IWDNotification>();
        private static readonly List<Action> menuCommands = new List<Action>();
        private static List<IWDMenu> menus;
        private static List<IWDNotify> notifiers;
        private static Dispatcher dispatcher;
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
            notifiers = PluginLoader.Create<IWDNotify>(folders);
            foreach (IWDNotify notifier in notifiers)
            {
                Console.WriteLine("Notifier {0}", notifier.AppName);
                notifier.Notify(ShowNotification, cancel.Token);
            }

            // The menu host's UI thread: the menus are made and their commands run on its dispatcher.
            var ready = new ManualResetEvent(false);
            new Thread(() =>
            {
                dispatcher = Dispatcher.CurrentDispatcher;
                ready.Set();
                Dispatcher.Run();
            }) { IsBackground = true }.Start();
            ready.WaitOne();
            OnUiThread(() => menus = PluginLoader.Create<IWDMenu>(folders));

            Console.WriteLine("Commands: m shows the menus, <n> runs menu entry n, d runs the menus' default actions,");
            Console.WriteLine("a <n> runs notification n's action, l lists the notifiers' locales, l <culture> sets it, q quits.");
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "q")
            {
                string[] command = line.Trim().Split(' ');
                OnUiThread(() => RunCommand(command));
            }

            cancel.Cancel();
            message.Reset();
            foreach (IAppPlugin plugin in appPlugins)
            {
                Console.WriteLine("Stopping {0}", plugin.GetType().FullName);
                plugin.Stop();
                (plugin as IDisposable)?.Dispose();
            }
            foreach (IDisposable plugin in notifiers.OfType<IDisposable>().Concat(menus.OfType<IDisposable>()))
            {
                plugin.Dispose();
            }
            // The app plug-ins' last word comes once their work has ended.
            if (appPlugins.Count > 0)
            {
                message.WaitOne(30000);
            }
        }

        /// <summary>
        /// Runs an action on the UI thread and waits for it (Mono's Dispatcher.Invoke does not return).
        /// </summary>
        private static void OnUiThread(Action action)
        {
            var done = new ManualResetEvent(false);
            dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                try
                {
                    action();
                }
                finally
                {
                    done.Set();
                }
            }));
            done.WaitOne();
        }

        private static void ShowNotification(IWDNotification notification)
        {
            // A hidden notification (e.g. the user's ShowDesktopNotifications is off) is not shown.
            if (!notification.IsVisible)
            {
                return;
            }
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
                if (command[0] == "m")
                {
                    menuCommands.Clear();
                    foreach (IWDMenu menu in menus)
                    {
                        Console.WriteLine(menu.AppName);
                        ShowMenuItems(menu.MenuItems, "  ");
                    }
                }
                else if (command[0] == "d")
                {
                    menus.ForEach(menu => menu.DoDefaultAction());
                }
                else if (command.Length == 1 && Int32.TryParse(command[0], out index))
                {
                    menuCommands[index - 1]();
                }
                else if (command.Length == 2 && command[0] == "a" && Int32.TryParse(command[1], out index))
                {
                    IWDNotification notification;
                    lock (notifications)
                    {
                        notification = notifications[index - 1];
                    }
                    notification.Action.DoAction();
                }
                else if (command[0] == "l" && command.Length <= 2)
                {
                    // The notifier host's locale calls: list the cultures, get and set the current one.
                    foreach (IWDNotify notifier in notifiers)
                    {
                        if (command.Length == 2)
                        {
                            notifier.Locale = command[1];
                        }
                        Console.WriteLine("{0}: {1} (locales: {2})", notifier.AppName, notifier.Locale, String.Join(", ", notifier.GetSupportedLocales()));
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Prints the visible entries, numbering those that run a command (an entry with children
        /// opens them), with the text the host shows.
        /// </summary>
        private static void ShowMenuItems(IEnumerable<IMenuItem> items, string indent)
        {
            foreach (IMenuItem item in items.Where(i => i != null && i.IsVisible))
            {
                var option = item as IMenuOption;
                if (option == null)
                {
                    Console.WriteLine(indent + "----");
                    continue;
                }
                bool hasChildren = option.Children != null && option.Children.Count > 0;
                Console.WriteLine("{0}{1}{2}", indent, option.IsEnabled && !hasChildren ? AddMenuCommand(option.Command, option.CommandParameter) : string.Empty,
                    option is MenuStringFormattedOption ? ((MenuStringFormattedOption)option).FormattedText : option.Text);
                var status = item as IMenuStatus;
                if (status != null && status.RecentlyChanged != null)
                {
                    foreach (IRecentlyChanged recent in status.RecentlyChanged)
                    {
                        Console.WriteLine("{0}  {1}{2}", indent, AddMenuCommand(recent.CommandOpen, recent.CommandOpenParameter), recent.Text);
                        if (recent.IsShareVisible)
                        {
                            Console.WriteLine("{0}    {1}share", indent, AddMenuCommand(recent.CommandShare, recent.CommandShareParameter));
                        }
                    }
                }
                if (option.Children != null)
                {
                    ShowMenuItems(option.Children, indent + "  ");
                }
            }
        }

        private static string AddMenuCommand(ICommand command, object parameter)
        {
            if (command == null)
            {
                return string.Empty;
            }
            menuCommands.Add(() => command.Execute(parameter));
            return "[" + menuCommands.Count + "] ";
        }
        #endregion
    }
}
