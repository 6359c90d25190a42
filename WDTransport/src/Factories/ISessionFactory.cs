namespace WDTransport.Factories
{
    /// <summary>
    /// Creates the sessions of a transport. Exported through MEF with the metadata
    /// "TransportType": the pattern of the paths the transport serves.
    /// </summary>
    public interface ISessionFactory
    {
        /// <summary>
        /// Create a session on <paramref name="path"/>.
        /// </summary>
        /// <param name="path">The path to open the session on</param>
        /// <param name="configPath">The folder of the session's configuration, or null</param>
        ISession CreateSession(string path, string configPath);
    }
}
