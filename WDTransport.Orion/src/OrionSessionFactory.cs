namespace WDTransport.Orion
{
    using System.ComponentModel.Composition;
    using WDTransport.Factories;

    /// <summary>
    /// MEF picks this factory for the paths "orion:" (any case), word characters, one or more
    /// separators, then anything: the form MyCloudPath.ToOrionPath gives.
    /// </summary>
    [Export(typeof(ISessionFactory))]
    [ExportMetadata("TransportType", @"^(?i)(orion:){1}\w+[\\|/]+.*$")]
    public class OrionSessionFactory : ISessionFactory
    {
        /// <summary> The session keeps no configuration of its own; its owner hands it address and credentials. </summary>
        public ISession CreateSession(string path, string configPath)
        {
            return new OrionSession(path);
        }
    }
}
