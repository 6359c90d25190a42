namespace WDTransport.Diagnostics
{
    using System;
    using WDTransport.Factories;

    /// <summary>
    /// Writes to a session's log, whose callbacks its owner may have left unset.
    /// </summary>
    public static class TransportLog
    {
        /// <summary>
        /// Log a message, with the exception's message when one is given, as an error or not.
        /// </summary>
        public static void Write(ILog log, string message, Exception ex = null)
        {
            if (log == null)
            {
                return;
            }
            Action<string> write = ex == null ? log.LogMessage : log.LogError;
            if (write != null)
            {
                write(ex == null ? message : string.Format("{0} - {1}", message, ex.Message));
            }
        }
    }
}
