using System;

namespace ObsaVio.MyClouds
{
    internal static class UriExtension
    {
        public static Uri ImageResource(this string ImageName)
        {
            // Pack URI into the Resources folder of the SelneMex assembly; ImageName must match the
            // file name exactly.
            return new Uri(string.Format("pack://application:,,,/SelneMex;component/Resources/{0}", ImageName), UriKind.Absolute);
        }
    }
}
