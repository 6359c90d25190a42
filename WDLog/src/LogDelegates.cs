namespace WDLog
{
    /// <summary>
    /// A method that logs a message from a location, e.g. Logger.Log.
    /// </summary>
    public delegate void LogMessageDelegate<T1, T2>(T1 message, T2 location);

    /// <summary>
    /// A method that logs an error from a location with its exception, e.g. Logger.LogError.
    /// </summary>
    public delegate void LogErrorDelegate<T1, T2, T3>(T1 message, T2 location, T3 ex);
}
