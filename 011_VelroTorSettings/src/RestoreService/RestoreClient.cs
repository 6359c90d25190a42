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
    public partial class RestoreClient : System.ServiceModel.DuplexClientBase<IRestore>, IRestore
    {
        public RestoreClient(System.ServiceModel.InstanceContext callbackInstance, System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) :
                base(callbackInstance, binding, remoteAddress)
        {
        }

        SubscribeResponse IRestore.Subscribe(SubscribeRequest request)
        {
            return base.Channel.Subscribe(request);
        }

        public void Subscribe(string eventOperation)
        {
            SubscribeRequest inValue = new SubscribeRequest();
            inValue.eventOperation = eventOperation;
            ((IRestore)(this)).Subscribe(inValue);
        }

        System.IAsyncResult IRestore.BeginSubscribe(SubscribeRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginSubscribe(request, callback, asyncState);
        }

        SubscribeResponse IRestore.EndSubscribe(System.IAsyncResult result)
        {
            return base.Channel.EndSubscribe(result);
        }

        UnsubscribeResponse IRestore.Unsubscribe(UnsubscribeRequest request)
        {
            return base.Channel.Unsubscribe(request);
        }

        public void Unsubscribe(string eventOperation)
        {
            UnsubscribeRequest inValue = new UnsubscribeRequest();
            inValue.eventOperation = eventOperation;
            ((IRestore)(this)).Unsubscribe(inValue);
        }

        System.IAsyncResult IRestore.BeginUnsubscribe(UnsubscribeRequest request, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginUnsubscribe(request, callback, asyncState);
        }

        UnsubscribeResponse IRestore.EndUnsubscribe(System.IAsyncResult result)
        {
            return base.Channel.EndUnsubscribe(result);
        }

        public bool RestoreFile(TupleOfstringstringNullableOfguidxJG7nVzP fileFromTo)
        {
            return base.Channel.RestoreFile(fileFromTo);
        }

        public System.IAsyncResult BeginRestoreFile(TupleOfstringstringNullableOfguidxJG7nVzP fileFromTo, System.AsyncCallback callback, object asyncState)
        {
            return base.Channel.BeginRestoreFile(fileFromTo, callback, asyncState);
        }

        public bool EndRestoreFile(System.IAsyncResult result)
        {
            return base.Channel.EndRestoreFile(result);
        }

        public bool RestoreFolder(TupleOfstringstringNullableOfguidxJG7nVzP folderFromTo)
        {
            return base.Channel.RestoreFolder(folderFromTo);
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
