/*
 * Builds a MyCloudSession for a path and attaches a configuration created or opened from
 * configPath, but only when that path is non-empty. MEF exports the factory under a
 * case-insensitive mycloud: path pattern.
 */
using System.ComponentModel.Composition;
using WDTransport.Factories;
using WDTransport.Diagnostics;
using WDTransport.Helpers;

namespace WDTransportMyCloud.Factories
{
	[Export( typeof( ISessionFactory ) )]
    [ExportMetadata("TransportType", @"^(?i)(mycloud:){1}\w+[\\|/]+.*$")]
    internal class MyCloudSessionFactory : ISessionFactory 
	{

        public ISession CreateSession(string path, string configPath)
        {
            var session = new MyCloudSession(path);
            if (!string.IsNullOrEmpty(configPath))
            {
                session.SessionConfiguration = SessionConfigurationHelper.CreateOrOpenSessionConfiguration(configPath, session);
            }
            return session;
        }
	}
}
