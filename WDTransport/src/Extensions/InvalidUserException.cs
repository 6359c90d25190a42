namespace WDTransport.Extensions
{
    using System;

    /// <summary>
    /// The user or password is not valid on the device (HRESULT 0x82000005).
    /// </summary>
    public class InvalidUserException : Exception
    {
        public InvalidUserException()
            : this(null, null)
        {
        }

        public InvalidUserException(Exception innerException)
            : this(innerException != null ? innerException.Message : null, innerException)
        {
        }

        public InvalidUserException(string message, Exception innerException)
            : base(message ?? "The user or password is not valid on the device.", innerException)
        {
            HResult = unchecked((int)0x82000005);
        }
    }
}
