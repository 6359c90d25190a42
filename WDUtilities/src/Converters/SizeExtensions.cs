using System;

namespace WDUtilities.Converters
{
    /// <summary>
    /// Sizes as the user reads them
    /// </summary>
    public static class SizeExtensions
    {
        #region private vars
        private static readonly string[] Units = { "bytes", "KB", "MB", "GB", "TB", "PB" };
        #endregion

        #region public methods
        /// <summary>
        /// Gives a byte count in its largest unit of 1024, e.g. 1536 with "#0.00" gives "1.50 KB";
        /// counts under 1 KB are whole bytes, e.g. "12 bytes".
        /// </summary>
        /// <param name="bytes">The byte count</param>
        /// <param name="format">The number format of the value</param>
        /// <returns>The size</returns>
        public static string TotalString(this ulong bytes, string format)
        {
            double value = bytes;
            int unit = 0;
            while (1024 <= value && unit < Units.Length - 1)
            {
                value /= 1024;
                unit++;
            }
            return String.Format("{0} {1}", (0 == unit) ? bytes.ToString() : value.ToString(format), Units[unit]);
        }
        #endregion
    }
}
