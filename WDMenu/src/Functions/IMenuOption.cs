using System.Collections.Generic;
using System.Windows.Input;

namespace WDMenu.Functions
{
    /// <summary>
    /// A menu entry with a text that runs Command with CommandParameter, or opens its children.
    /// </summary>
    public interface IMenuOption : IMenuItem
    {
        string Text { get; set; }

        object Tag { get; set; }

        ICommand Command { get; set; }

        object CommandParameter { get; set; }

        IList<IMenuItem> Children { get; set; }
    }
}
