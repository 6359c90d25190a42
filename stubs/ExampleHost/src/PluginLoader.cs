// Stand-in for the maker's app manager, menu host and notifier host: how they find their plug-ins.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Reflection;
using WDAppPlugin;

namespace ExampleHost
{
    /// <summary>
    /// Loads the plug-ins of a set of folders.
    /// </summary>
    public static class PluginLoader
    {
        #region Methods
        /// <summary>
        /// Creates the app plug-ins: the MEF exports "AppPlugin" of type IAppPlugin.
        /// </summary>
        /// <param name="folders">The plug-ins' folders</param>
        public static List<IAppPlugin> LoadAppPlugins(IEnumerable<string> folders)
        {
            var catalog = new AggregateCatalog();
            foreach (string file in folders.SelectMany(f => Directory.GetFiles(f, "*.dll")))
            {
                try
                {
                    var assemblyCatalog = new AssemblyCatalog(Assembly.LoadFrom(file));
                    assemblyCatalog.Parts.ToList();
                    catalog.Catalogs.Add(assemblyCatalog);
                }
                catch (Exception)
                {
                    // An assembly whose types cannot all be loaded here (e.g. WPF under Mono) holds no app plug-in.
                }
            }
            var container = new CompositionContainer(catalog);
            return container.GetExportedValues<IAppPlugin>("AppPlugin").ToList();
        }

        /// <summary>
        /// Creates one of each public class of the folders' assemblies that implements T.
        /// </summary>
        /// <param name="folders">The plug-ins' folders</param>
        public static List<T> Create<T>(IEnumerable<string> folders)
        {
            var plugins = new List<T>();
            foreach (string file in folders.SelectMany(f => Directory.GetFiles(f, "*.dll")))
            {
                try
                {
                    Type[] types;
                    try
                    {
                        types = Assembly.LoadFrom(file).GetExportedTypes();
                    }
                    catch (ReflectionTypeLoadException ex)
                    {
                        // The types that load here (e.g. all but the WPF ones under Mono).
                        types = ex.Types.Where(t => t != null).ToArray();
                    }
                    foreach (Type type in types.Where(t => typeof(T).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract))
                    {
                        plugins.Add((T)Activator.CreateInstance(type));
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("{0}: {1}", Path.GetFileName(file), ex.Message);
                }
            }
            return plugins;
        }
        #endregion
    }
}
