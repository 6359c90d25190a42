/*
 * Treats items as equal when names match ignoring case, and hashes names the same way; Compare
 * instead orders by case-sensitive, culture-aware name comparison.
 */
using System;
using System.Collections.Generic;
using WDTransport.Functions;

namespace WDManifest
{
    public class IsEqualItem : IEqualityComparer<IItem>, IComparer<IItem>
    {
        public bool Equals(IItem x, IItem y)
        {
            return (x.Name.Equals(y.Name, StringComparison.InvariantCultureIgnoreCase));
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
