namespace WDTransport.Factories
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition.Hosting;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Opens sessions through the transports exported (MEF, <see cref="ISessionFactory"/>) by the
    /// assemblies beside the program; each export names the paths it serves by the regular
    /// expression of its "TransportType" metadata.
    /// </summary>
    public static class SessionFactory
    {
        #region private vars
        private static readonly object _lock = new object();
        private static List<Lazy<ISessionFactory, IDictionary<string, object>>> _factories;
        #endregion

        #region public methods
        /// <summary>
        /// Open a session on <paramref name="path"/> with the first transport whose pattern matches it.
        /// </summary>
        /// <param name="path">The path to open the session on</param>
        /// <param name="configPath">The folder of the session's configuration, or null</param>
        /// <returns>The session</returns>
        /// <exception cref="NotSupportedException">No transport serves the path</exception>
        public static ISession GetSession(string path, string configPath = null)
        {
            foreach (Lazy<ISessionFactory, IDictionary<string, object>> factory in Factories)
            {
                object pattern;
                if (factory.Metadata.TryGetValue("TransportType", out pattern) && pattern != null && Regex.IsMatch(path, pattern.ToString()))
                {
                    return factory.Value.CreateSession(path, configPath);
                }
            }
            throw new NotSupportedException(string.Format("No transport for the path {0}.", path));
        }
        #endregion

        #region private methods
        /// <summary>
        /// The exported factories of the assemblies in the program's folder, read once. An
        /// assembly that cannot be loaded or read is passed over.
        /// </summary>
        private static List<Lazy<ISessionFactory, IDictionary<string, object>>> Factories
        {
            get
            {
                lock (_lock)
                {
                    if (null == _factories)
                    {
                        AggregateCatalog catalog = new AggregateCatalog();
                        foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll"))
                        {
                            try
                            {
                                AssemblyCatalog assemblyCatalog = new AssemblyCatalog(file);
                                if (assemblyCatalog.Parts.Any())
                                {
                                    catalog.Catalogs.Add(assemblyCatalog);
                                }
                            }
                            catch (Exception)
                            {
                                // not a transport assembly
                            }
                        }
                        CompositionContainer container = new CompositionContainer(catalog);
                        _factories = container.GetExports<ISessionFactory, IDictionary<string, object>>().ToList();
                    }
                    return _factories;
                }
            }
        }
        #endregion
    }
}
