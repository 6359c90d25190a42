namespace WDTransport.Factories
{
    /// <summary>
    /// Asks for the credentials of a session and hands them to the setters.
    /// </summary>
    /// <returns>true when credentials were given</returns>
    public delegate bool RequestCredentials<TSession, TSetUser, TSetAuthCode>(TSession session, TSetUser setUser, TSetAuthCode setAuthCode);
}
