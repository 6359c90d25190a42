namespace WDTransport.Extensions
{
    using System;

    /// <summary>
    /// The device cannot be found (HRESULT 0x82000001).
    /// </summary>
    public class DeviceNotFoundException : Exception
    {
        /// <summary>
        /// A null inner exception gives the default text.
        /// </summary>
        public DeviceNotFoundException(Exception innerException)
            : this(innerException != null ? innerException.Message : null, innerException)
        {
        }

        public DeviceNotFoundException(string message, Exception innerException)
            : base(message ?? "The device cannot be found.", innerException)
        {
            // Set after the base constructor, replacing the HResult that Exception gives.
            HResult = unchecked((int)0x82000001);
        }
    }
}
