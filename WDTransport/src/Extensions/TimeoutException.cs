namespace WDTransport.Extensions
{
    using System;

    /// <summary>
    /// The operation timed out (HRESULT 0x800705B4).
    /// </summary>
    public class TimeoutException : Exception
    {
        /// <summary>
        /// The name matches System.TimeoutException, so code that imports both namespaces must
        /// qualify it.
        /// </summary>
        public TimeoutException()
            : this(null, null)
        {
        }

        public TimeoutException(Exception innerException)
            : this(innerException != null ? innerException.Message : null, innerException)
        {
        }

        public TimeoutException(string message, Exception innerException)
            : base(message ?? "The operation timed out.", innerException)
        {
            // 0x5B4 is Win32 error 1460 (ERROR_TIMEOUT) as an HRESULT.
            HResult = unchecked((int)0x800705B4);
        }
    }
}
