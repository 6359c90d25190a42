using System;

namespace WDOrionAPI
{
    /// <summary>
    /// Makes the device clients. Every device type speaks the same protocol, so the type id is not
    /// used. Creating a factory makes it the one Orion.CreateInstanceById uses.
    /// </summary>
    public class OrionFactory
    {
        private static OrionFactory _current;

        public OrionFactory()
        {
            _current = this;
        }

        /// <summary> The last factory created, or a new one. </summary>
        internal static OrionFactory Current
        {
            get { return _current ?? new OrionFactory(); }
        }

        internal Orion Create(string url, int timeout)
        {
            if (string.IsNullOrEmpty(url))
            {
                throw new ArgumentNullException("url");
            }
            return new Orion(url, timeout);
        }
    }
}
