namespace WDNotify.Data
{
    /// <summary>
    /// Icon of a notification's pop-up.
    /// </summary>
    public enum BalloonTipIcon
    {
        None = 0,
        Info = 1,
        Error = 3,
    }
}
