namespace WDMenu.Functions
{
    /// <summary>
    /// An entry of a plug-in's menu.
    /// </summary>
    public interface IMenuItem
    {
        bool IsVisible { get; set; }

        bool IsEnabled { get; set; }
    }
}
