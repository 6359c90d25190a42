namespace WDTransport.Factories
{
    using System;
    using System.Configuration;
    using System.Linq;

    /// <summary>
    /// The blacklist of the program: the paths (volumes or folders) listed, separated by ';', in
    /// the appSettings key "Blacklist" of the program's configuration. A path is blacklisted when
    /// it is one of them or lies under one (case is ignored).
    /// </summary>
    public static class BlacklistFactory
    {
        private static readonly char[] Separators = new[] { '\\', '/' };

        /// <summary>
        /// Checks if <paramref name="path"/> is blacklisted.
        /// </summary>
        /// <param name="path">The path to check</param>
        /// <returns>true if the path must not be synced</returns>
        public static bool IsBlacklisted(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }
            string entries = ConfigurationManager.AppSettings["Blacklist"] ?? string.Empty;
            string candidate = path.TrimEnd(Separators);
            return entries.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(entry => entry.Trim().TrimEnd(Separators))
                .Any(entry => candidate.Equals(entry, StringComparison.OrdinalIgnoreCase) ||
                    (candidate.Length > entry.Length && candidate.StartsWith(entry, StringComparison.OrdinalIgnoreCase) && Separators.Contains(candidate[entry.Length])));
        }
    }
}
