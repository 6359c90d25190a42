namespace WDTransport.Factories
{
    /// <summary>
    /// The change journal of a session.
    /// </summary>
    public interface IJournal
    {
    }
}
