/*
 * Adds IsDirectory to IItem, true when the Directory flag is set in Attributes, whatever other
 * flags accompany it.
 */
using System;
using System.Security.Cryptography;
using WDTransport.Functions;

namespace WDManifest
{
    static public class JournalExtensions
    {
        static public Boolean IsDirectory(this IItem item)
        {
            return ItemAttributes.Directory == (item.Attributes & ItemAttributes.Directory);
        }
    }
}
