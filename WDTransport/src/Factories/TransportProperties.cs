namespace WDTransport.Factories
{
    /// <summary>
    /// Settings shared by every session of the process.
    /// </summary>
    public static class TransportProperties
    {
        /// <summary>Whether the local network is reached through https</summary>
        public static bool UseLanSecure { get; set; }

        /// <summary>Whether the second form of the journal is preferred</summary>
        public static bool PreferIJournal2 { set { } }
    }
}
