namespace WDTransport.Factories
{
    using System;
    using System.Reflection;

    /// <summary>
    /// Logs an exception.
    /// </summary>
    public delegate void LogExceptionDelegate(MethodBase method = null, Exception ex = null, object[] values = null);

    /// <summary>
    /// The log of a session: its owner sets the callbacks.
    /// </summary>
    public interface ILog
    {
        Action<string> LogMessage { get; set; }
        Action<string> LogError { get; set; }
        LogExceptionDelegate LogException { get; set; }
    }
}
