namespace WDTransport.Functions
{
    using System.Collections.Generic;

    /// <summary>
    /// The items of a folder listing; the listing is its own enumerator.
    /// </summary>
    public interface IItems<T> : IEnumerable<T>, IEnumerator<T>
    {
    }
}
