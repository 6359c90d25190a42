using System.Collections.Generic;
using System.Threading;
using WDMenu.Functions;

namespace WDMenu.Factories
{
    /// <summary>
    /// A menu plug-in: the menu host shows its items under its name and runs their commands.
    /// </summary>
    public interface IWDMenu
    {
        string AppName { get; }

        /// <summary>
        /// The items in the order they are shown, hidden ones included.
        /// </summary>
        IEnumerable<IMenuItem> MenuItems { get; }

        /// <summary>
        /// Run when the plug-in's entry is chosen by itself, or the host is started with
        /// LaunchCommandArgument.
        /// </summary>
        void DoDefaultAction();

        AutoResetEvent MenuChanged { get; }

        string LaunchCommandArgument { get; }
    }
}
