namespace WDTransportWin32.Factories
{
    using System.ComponentModel.Composition;
    using WDTransport.Factories;

    /// <summary>
    /// MEF picks this factory for local paths: a drive ("C:") or a path that starts with a slash
    /// or a backslash (a rooted path, or a share \\server\share).
    /// </summary>
    [Export(typeof(ISessionFactory))]
    [ExportMetadata("TransportType", @"^(?i)([a-z]:|[\\/]).*$")]
    internal class Win32SessionFactory : ISessionFactory
    {
        public ISession CreateSession(string path, string configPath)
        {
            return new Win32Session(path);
        }
    }
}
