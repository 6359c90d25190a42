namespace WDMenu.Functions
{
    /// <summary>
    /// A line between groups of menu entries.
    /// </summary>
    public class MenuSeparator : MenuItem
    {
    }
}
