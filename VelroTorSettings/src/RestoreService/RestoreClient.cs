namespace VelroTorSettings.RestoreService
{
    using VelroTorDataContracts;

    /// <summary>
    /// Duplex client of the service's restoreservice: Subscribe to its callbacks (OnRestore,
    /// OnRestoreComplete, OnRestoreFailed, handled by the callback instance), then
    /// BeginRestoreFile/BeginRestoreFolder.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class RestoreClient : System.ServiceModel.DuplexClientBase<IRestore>
    {
        public RestoreClient(System.ServiceModel.InstanceContext callbackInstance, System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) :
                base(callbackInstance, binding, remoteAddress)
        {
        }

        public void Subscribe(string eventOperation)
        {
            SubscribeRequest inValue = new SubscribeRequest();
            inValue.eventOperation = eventOperation;
            base.Channel.Subscribe(inValue);
        }

        public System.IAsyncResult BeginRestoreFile(TupleOfstringstringNullableOfguidxJG7nVzP fileFromTo, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginRestoreFile(fileFromTo, callback, asyncState);
        }

        public bool EndRestoreFile(System.IAsyncResult result)
        {
            return base.Channel.EndRestoreFile(result);
        }

        public System.IAsyncResult BeginRestoreFolder(TupleOfstringstringNullableOfguidxJG7nVzP folderFromTo, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginRestoreFolder(folderFromTo, callback, asyncState);
        }

        public bool EndRestoreFolder(System.IAsyncResult result)
        {
            return base.Channel.EndRestoreFolder(result);
        }
    }
}
