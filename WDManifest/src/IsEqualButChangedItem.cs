/*
 * Matches two items when their names agree ignoring case but size or write time differs; hashing
 * by case-insensitive name keeps such candidates together.
 */
using System;
using System.Collections.Generic;
using WDTransport.Functions;

namespace WDManifest
{
    public class IsEqualButChangedItem : IEqualityComparer<IItem>, IComparer<IItem>
    {
        public bool Equals(IItem x, IItem y)
        {
            // Example: same name and size with write times 0.5 s apart gives false, while 1.0 s
            // apart gives true.
            return (
                x.Name.Equals(y.Name, StringComparison.InvariantCultureIgnoreCase) == true &&
                    (
                        x.Size != y.Size ||
                        Math.Abs((x.LastWriteTimeUTC - y.LastWriteTimeUTC).TotalSeconds) >= 1
                    ) == true
             );
        }

        public int GetHashCode(IItem x)
        {
            return StringComparer.InvariantCultureIgnoreCase.GetHashCode(x.Name);
        }

        public int Compare(IItem x, IItem y)
        {
            return x.Name.CompareTo(y.Name);
        }
    }
}
