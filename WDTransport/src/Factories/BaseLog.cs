namespace WDTransport.Factories
{
    using System;
    using System.Diagnostics;

    /// <summary>
    /// A log that writes to the trace until its owner sets other callbacks.
    /// </summary>
    public class BaseLog : ILog
    {
        public BaseLog()
        {
            LogMessage = message => Trace.WriteLine(message);
            LogError = message => Trace.WriteLine(message);
            LogException = (method, ex, values) => Trace.WriteLine(string.Format("{0}: {1}", method, ex));
        }

        public Action<string> LogMessage { get; set; }
        public Action<string> LogError { get; set; }
        public LogExceptionDelegate LogException { get; set; }
    }
}
