using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using DorraTia;
using Microsoft.Win32;
using MVVM;
using WDMenu.Factories;
using WDMenu.Functions;

namespace VelroTor.Tests.Menu
{
    /// <summary>
    /// Runs the menu plug-in in an application domain of its own, whose config names the test
    /// service's port, as a menu host would: a dispatcher thread for its commands, items read by
    /// their text.
    /// </summary>
    public class MenuDriver : MarshalByRefObject
    {
        private readonly Dispatcher dispatcher;
        private readonly VelroTorContextMenu menu;
        private readonly StringWriter output = new StringWriter();

        /// <summary>
        /// A driver in a new domain based in folder, with the given app settings.
        /// </summary>
        public static MenuDriver Create(string folder, IDictionary<string, string> settings)
        {
            string config = Path.Combine(folder, "menu.config");
            File.WriteAllText(config, "<configuration><appSettings>" + string.Concat(settings.Select(x => string.Format("<add key=\"{0}\" value=\"{1}\" />", x.Key, x.Value))) + "</appSettings></configuration>");
            AppDomain domain = AppDomain.CreateDomain("Menu", null, new AppDomainSetup { ApplicationBase = folder, ConfigurationFile = config });
            return (MenuDriver)domain.CreateInstanceAndUnwrap(typeof(MenuDriver).Assembly.FullName, typeof(MenuDriver).FullName);
        }

        public MenuDriver()
        {
            Console.SetOut(output);
            Dispatcher started = null;
            ManualResetEvent ready = new ManualResetEvent(false);
            new Thread(() => { started = Dispatcher.CurrentDispatcher; ready.Set(); Dispatcher.Run(); }) { IsBackground = true }.Start();
            ready.WaitOne();
            dispatcher = ObservableObject.Dispatcher = started;
            // Created as the example host creates menu plug-ins: by scanning its folder's assemblies.
            menu = (VelroTorContextMenu)ExampleHost.PluginLoader.Create<IWDMenu>(new[] { AppDomain.CurrentDomain.BaseDirectory }).Single();
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// The texts of the visible items, formatted ones as shown.
        /// </summary>
        public string[] Visible()
        {
            return menu.MenuItems.Where(x => x.IsVisible).OfType<IMenuOption>().Select(Text).ToArray();
        }

        /// <summary>
        /// The command parameters of an item's children.
        /// </summary>
        public string[] Children(string text)
        {
            return Item(text).Children.OfType<IMenuOption>().Select(x => (string)x.CommandParameter).ToArray();
        }

        /// <summary>
        /// True once the menu has its notification channel, which it makes at its first ping.
        /// </summary>
        public bool Listening()
        {
            return menu.NotificationClient != null;
        }

        /// <summary>
        /// Runs an item's command with its parameter.
        /// </summary>
        public void Run(string text)
        {
            IMenuOption item = Item(text);
            item.Command.Execute(item.CommandParameter);
        }

        /// <summary>
        /// Each visible device entry's status line, then its recent files' open parameters.
        /// </summary>
        public string[][] Devices()
        {
            return menu.MenuItems.Where(x => x.IsVisible).OfType<IMenuStatus>().Select(x => new[] { x.Text }.Concat(x.RecentlyChanged.Select(y => (string)y.CommandOpenParameter)).ToArray()).ToArray();
        }

        /// <summary>
        /// Runs the open command of each of an item's children.
        /// </summary>
        public void RunChildren(string text)
        {
            foreach (IMenuOption child in Item(text).Children.OfType<IMenuOption>())
            {
                child.Command.Execute(child.CommandParameter);
            }
        }

        /// <summary>
        /// Runs the share command of a recent file, then its open command.
        /// </summary>
        public void ShareAndOpen(string path)
        {
            IRecentlyChanged item = menu.MenuItems.OfType<IMenuStatus>().SelectMany(x => x.RecentlyChanged).First(x => path.Equals(x.CommandShareParameter));
            item.CommandShare.Execute(item.CommandShareParameter);
            item.CommandOpen.Execute(item.CommandOpenParameter);
        }

        /// <summary>
        /// What the host runs when the menu's icon is chosen.
        /// </summary>
        public void DefaultAction()
        {
            menu.DoDefaultAction();
        }

        /// <summary>
        /// Makes command the browser, as Windows registers the default one.
        /// </summary>
        public void SetBrowser(string command)
        {
            using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(@"HTTP\shell\open\command"))
            {
                key.SetValue(null, "\"" + command + "\" \"%1\"");
            }
        }

        public string Output()
        {
            return output.ToString();
        }

        /// <summary>
        /// Whether the menu's channel to the velrotorservice answers a ping (after a failed ping the
        /// menu makes a new channel).
        /// </summary>
        public bool Pinged()
        {
            try
            {
                menu.SyncEventsClient.Ping(new VelroTorDataContracts.PingRequest());
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void Dispose()
        {
            menu.Dispose();
            dispatcher.InvokeShutdown();
        }

        private IMenuOption Item(string text)
        {
            return menu.MenuItems.OfType<IMenuOption>().First(x => Text(x) == text);
        }

        private static string Text(IMenuOption item)
        {
            MenuStringFormattedOption formatted = item as MenuStringFormattedOption;
            return formatted != null ? formatted.FormattedText : item.Text;
        }
    }
}
