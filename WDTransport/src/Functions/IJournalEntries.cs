namespace WDTransport.Functions
{
    using System.Collections.Generic;

    /// <summary>
    /// The recorded items of a folder; the entries are their own enumerator.
    /// </summary>
    public interface IJournalEntries : IEnumerable<IItem>, IEnumerator<IItem>
    {
    }
}
