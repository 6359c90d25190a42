namespace WDAppPlugin
{
    /// <summary>
    /// A plug-in of the app manager ("AppPlugin" MEF export): the app manager creates it, calls
    /// Start when it comes up and Stop, then Dispose, when it goes down.
    /// </summary>
    public interface IAppPlugin
    {
        #region Methods
        /// <summary>
        /// Starts the plug-in's work.
        /// </summary>
        void Start();

        /// <summary>
        /// Stops the plug-in's work.
        /// </summary>
        void Stop();
        #endregion
    }
}
