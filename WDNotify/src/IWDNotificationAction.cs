namespace WDNotify.Functions
{
    /// <summary>
    /// The action of a notification; the host shows Name on its button and calls DoAction.
    /// </summary>
    public interface IWDNotificationAction
    {
        #region Properties

        string ID { get; set; }
        string Name { get; set; }
        string Description { get; set; }

        #endregion

        #region Methods

        void DoAction();

        #endregion
    }
}
