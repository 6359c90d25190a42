using System;
using System.Collections.Specialized;
using WDAppPlugin;
using System.IO;

namespace DorraTia
{
    internal class WDLog
    {
        public static string PluginName = "DALMEVIA Sync Menu";
        public static string AppName = "DALMEVIA Sync";

        /// <summary>
        /// Gets the Logger as a singleton.
        /// This is a public property.
        /// </summary>
        private static ILog _logger;
        public static ILog Logger
        {
            get
            {
                // Instantiate the logger library
                if (_logger == null)
                {
                    // Created lazily on first access with no lock, so two threads reaching this at
                    // once could each create one.
                    _logger = LogFactory.CreateLogger(
                        // Pass name value collection, where
                        // AppName : Application directory name + username (where plugin resides)
                        // LogType : Txt that will be saved in Log\UserName\AssemblyName\yymmddxcode.txt
                        // LogFileName: the log file name of the plugin. Depends on the plugin, usually hard-coded in the assembly
                        // LogFileMaxSize: log file maximum size (unit is MB!)
                        new NameValueCollection 
                        { 
                            // where will I save my log?
                            { "AppName", Path.Combine(AppName, System.Environment.UserName) }, 
                            { "LogType", "txt" }, 
                            { "LogFileName", PluginName +  ".log" },
                            { "LogFileMaxSize", "16" },
                        }
                     );
                }

                // Return logger
                return _logger;
            }
        }
    }
}
