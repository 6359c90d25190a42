/*
 * Turns an image file name into an absolute WPF pack URI under the Resources folder of the
 * SelneMex assembly.
 */
using System;

namespace ObsaVio.MyClouds
{
    static class UriExtension
    {
        public static Uri ImageResource(this String ImageName)
        {
            return new Uri(String.Format("pack://application:,,,/SelneMex;component/Resources/{0}", ImageName), UriKind.Absolute);
        }
    }
}
