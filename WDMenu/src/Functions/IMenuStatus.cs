using System;
using System.Collections.Generic;

namespace WDMenu.Functions
{
    /// <summary>
    /// A status entry: its text is a status line, and it lists the most recently changed files.
    /// </summary>
    public interface IMenuStatus : IMenuOption
    {
        /// <summary>
        /// The most recent first, at most RecentlyChangedMax of them.
        /// </summary>
        IEnumerable<IRecentlyChanged> RecentlyChanged { get; }

        Int16 RecentlyChangedMax { get; set; }

        void PushRecentlyChanged(IRecentlyChanged item);
    }
}
