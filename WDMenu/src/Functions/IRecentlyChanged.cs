using System.Windows.Input;

namespace WDMenu.Functions
{
    /// <summary>
    /// A recently changed file of a status entry, with its open and share commands.
    /// </summary>
    public interface IRecentlyChanged
    {
        string Text { get; set; }

        ICommand CommandOpen { get; set; }

        object CommandOpenParameter { get; set; }

        ICommand CommandShare { get; set; }

        object CommandShareParameter { get; set; }

        bool IsShareVisible { get; set; }
    }
}
