/*
 * Holds one recently changed file's text, plus the commands and parameters that open or share it;
 * every property is a plain auto-property without change notification.
 */
using System.Windows.Input;

namespace WDMenu.Functions
{
    /// <summary>
    /// A recently changed file of a status entry.
    /// </summary>
    public class RecentlyChanged : IRecentlyChanged
    {
        #region Properties
        public string Text { get; set; }

        public ICommand CommandOpen { get; set; }

        public object CommandOpenParameter { get; set; }

        public ICommand CommandShare { get; set; }

        public object CommandShareParameter { get; set; }

        /// <summary>
        /// Defaults to false until a caller sets it.
        /// </summary>
        public bool IsShareVisible { get; set; }
        #endregion
    }
}
