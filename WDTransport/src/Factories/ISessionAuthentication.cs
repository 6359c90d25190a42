namespace WDTransport.Factories
{
    using System;
    using System.Security;

    /// <summary>
    /// A session that logs in with credentials.
    /// </summary>
    public interface ISessionAuthentication
    {
        /// <summary>
        /// Log in with the credentials the session holds.
        /// </summary>
        void Login();

        /// <summary>
        /// Ask for the credentials and keep them.
        /// </summary>
        void Authorize(RequestCredentials<ISession, Action<string>, Action<SecureString>> requestCredentials);
    }
}
