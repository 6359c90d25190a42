namespace WDTransport.Extensions
{
    using System;

    /// <summary>
    /// The file or folder cannot be found (HRESULT 0x80070002).
    /// </summary>
    public class NotFoundException : Exception
    {
        public NotFoundException()
            : this(null, null)
        {
        }

        public NotFoundException(Exception innerException)
            : this(innerException != null ? innerException.Message : null, innerException)
        {
        }

        public NotFoundException(string message, Exception innerException)
            : base(message ?? "The file or folder cannot be found.", innerException)
        {
            // 0x80070002 is Win32 error 2 (file not found) as an HRESULT, matching what Windows
            // file calls report.
            HResult = unchecked((int)0x80070002);
        }
    }
}
