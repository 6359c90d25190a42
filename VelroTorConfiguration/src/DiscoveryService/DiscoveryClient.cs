namespace VelroTorConfiguration.DiscoveryService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class DiscoveryClient : System.ServiceModel.DuplexClientBase<IDiscovery>, IDiscovery {
        
        private System.ServiceModel.ClientBase<IDiscovery>.BeginOperationDelegate onBeginSubscribeDelegate;
        
        private System.ServiceModel.ClientBase<IDiscovery>.EndOperationDelegate onEndSubscribeDelegate;
        
        private System.Threading.SendOrPostCallback onSubscribeCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IDiscovery>.BeginOperationDelegate onBeginUnsubscribeDelegate;
        
        private System.ServiceModel.ClientBase<IDiscovery>.EndOperationDelegate onEndUnsubscribeDelegate;
        
        private System.Threading.SendOrPostCallback onUnsubscribeCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IDiscovery>.BeginOperationDelegate onBeginset_UserNameDelegate;
        
        private System.ServiceModel.ClientBase<IDiscovery>.EndOperationDelegate onEndset_UserNameDelegate;
        
        private System.Threading.SendOrPostCallback onset_UserNameCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IDiscovery>.BeginOperationDelegate onBeginset_PasswordDelegate;
        
        private System.ServiceModel.ClientBase<IDiscovery>.EndOperationDelegate onEndset_PasswordDelegate;
        
        private System.Threading.SendOrPostCallback onset_PasswordCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IDiscovery>.BeginOperationDelegate onBeginGetDeviceTypesDelegate;
        
        private System.ServiceModel.ClientBase<IDiscovery>.EndOperationDelegate onEndGetDeviceTypesDelegate;
        
        private System.Threading.SendOrPostCallback onGetDeviceTypesCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IDiscovery>.BeginOperationDelegate onBeginLocalDiscoveryDelegate;
        
        private System.ServiceModel.ClientBase<IDiscovery>.EndOperationDelegate onEndLocalDiscoveryDelegate;
        
        private System.Threading.SendOrPostCallback onLocalDiscoveryCompletedDelegate;
        
        private System.ServiceModel.ClientBase<IDiscovery>.BeginOperationDelegate onBeginRemoteDiscoveryDelegate;
        
        private System.ServiceModel.ClientBase<IDiscovery>.EndOperationDelegate onEndRemoteDiscoveryDelegate;
        
        private System.Threading.SendOrPostCallback onRemoteDiscoveryCompletedDelegate;
        
        public DiscoveryClient(System.ServiceModel.InstanceContext callbackInstance) : 
                base(callbackInstance) {
        }
        
        public DiscoveryClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName) : 
                base(callbackInstance, endpointConfigurationName) {
        }
        
        public DiscoveryClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName, string remoteAddress) : 
                base(callbackInstance, endpointConfigurationName, remoteAddress) {
        }
        
        public DiscoveryClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(callbackInstance, endpointConfigurationName, remoteAddress) {
        }
        
        public DiscoveryClient(System.ServiceModel.InstanceContext callbackInstance, System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(callbackInstance, binding, remoteAddress) {
        }
        
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> SubscribeCompleted;
        
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> UnsubscribeCompleted;
        
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> set_UserNameCompleted;
        
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> set_PasswordCompleted;
        
        public event System.EventHandler<GetDeviceTypesCompletedEventArgs> GetDeviceTypesCompleted;
        
        public event System.EventHandler<LocalDiscoveryCompletedEventArgs> LocalDiscoveryCompleted;
        
        public event System.EventHandler<RemoteDiscoveryCompletedEventArgs> RemoteDiscoveryCompleted;
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        VelroTorConfiguration.DiscoveryService.SubscribeResponse VelroTorConfiguration.DiscoveryService.IDiscovery.Subscribe(VelroTorConfiguration.DiscoveryService.SubscribeRequest request) {
            return base.Channel.Subscribe(request);
        }
        
        public void Subscribe(string eventOperation) {
            VelroTorConfiguration.DiscoveryService.SubscribeRequest inValue = new VelroTorConfiguration.DiscoveryService.SubscribeRequest();
            inValue.eventOperation = eventOperation;
            VelroTorConfiguration.DiscoveryService.SubscribeResponse retVal = ((VelroTorConfiguration.DiscoveryService.IDiscovery)(this)).Subscribe(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult VelroTorConfiguration.DiscoveryService.IDiscovery.BeginSubscribe(VelroTorConfiguration.DiscoveryService.SubscribeRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginSubscribe(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginSubscribe(string eventOperation, System.AsyncCallback callback, object asyncState) {
            VelroTorConfiguration.DiscoveryService.SubscribeRequest inValue = new VelroTorConfiguration.DiscoveryService.SubscribeRequest();
            inValue.eventOperation = eventOperation;
            return ((VelroTorConfiguration.DiscoveryService.IDiscovery)(this)).BeginSubscribe(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        VelroTorConfiguration.DiscoveryService.SubscribeResponse VelroTorConfiguration.DiscoveryService.IDiscovery.EndSubscribe(System.IAsyncResult result) {
            return base.Channel.EndSubscribe(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public void EndSubscribe(System.IAsyncResult result) {
            ((VelroTorConfiguration.DiscoveryService.IDiscovery)(this)).EndSubscribe(result);
        }
        
        private System.IAsyncResult OnBeginSubscribe(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string eventOperation = ((string)(inValues[0]));
            return this.BeginSubscribe(eventOperation, callback, asyncState);
        }
        
        private object[] OnEndSubscribe(System.IAsyncResult result) {
            this.EndSubscribe(result);
            return null;
        }
        
        private void OnSubscribeCompleted(object state) {
            if ((this.SubscribeCompleted != null)) {
                System.ServiceModel.ClientBase<VelroTorConfiguration.DiscoveryService.IDiscovery>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<VelroTorConfiguration.DiscoveryService.IDiscovery>.InvokeAsyncCompletedEventArgs)(state));
                this.SubscribeCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void SubscribeAsync(string eventOperation) {
            this.SubscribeAsync(eventOperation, null);
        }
        
        public void SubscribeAsync(string eventOperation, object userState) {
            if ((this.onBeginSubscribeDelegate == null)) {
                this.onBeginSubscribeDelegate = new System.ServiceModel.ClientBase<VelroTorConfiguration.DiscoveryService.IDiscovery>.BeginOperationDelegate(this.OnBeginSubscribe);
            }
            if ((this.onEndSubscribeDelegate == null)) {
                this.onEndSubscribeDelegate = new System.ServiceModel.ClientBase<VelroTorConfiguration.DiscoveryService.IDiscovery>.EndOperationDelegate(this.OnEndSubscribe);
            }
            if ((this.onSubscribeCompletedDelegate == null)) {
                this.onSubscribeCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnSubscribeCompleted);
            }
            base.InvokeAsync(this.onBeginSubscribeDelegate, new object[] {
                        eventOperation}, this.onEndSubscribeDelegate, this.onSubscribeCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        VelroTorConfiguration.DiscoveryService.UnsubscribeResponse VelroTorConfiguration.DiscoveryService.IDiscovery.Unsubscribe(VelroTorConfiguration.DiscoveryService.UnsubscribeRequest request) {
            return base.Channel.Unsubscribe(request);
        }
        
        public void Unsubscribe(string eventOperation) {
            VelroTorConfiguration.DiscoveryService.UnsubscribeRequest inValue = new VelroTorConfiguration.DiscoveryService.UnsubscribeRequest();
            inValue.eventOperation = eventOperation;
            VelroTorConfiguration.DiscoveryService.UnsubscribeResponse retVal = ((VelroTorConfiguration.DiscoveryService.IDiscovery)(this)).Unsubscribe(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult VelroTorConfiguration.DiscoveryService.IDiscovery.BeginUnsubscribe(VelroTorConfiguration.DiscoveryService.UnsubscribeRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginUnsubscribe(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginUnsubscribe(string eventOperation, System.AsyncCallback callback, object asyncState) {
            VelroTorConfiguration.DiscoveryService.UnsubscribeRequest inValue = new VelroTorConfiguration.DiscoveryService.UnsubscribeRequest();
            inValue.eventOperation = eventOperation;
            return ((VelroTorConfiguration.DiscoveryService.IDiscovery)(this)).BeginUnsubscribe(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        VelroTorConfiguration.DiscoveryService.UnsubscribeResponse VelroTorConfiguration.DiscoveryService.IDiscovery.EndUnsubscribe(System.IAsyncResult result) {
            return base.Channel.EndUnsubscribe(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public void EndUnsubscribe(System.IAsyncResult result) {
            ((VelroTorConfiguration.DiscoveryService.IDiscovery)(this)).EndUnsubscribe(result);
        }
        
        private System.IAsyncResult OnBeginUnsubscribe(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string eventOperation = ((string)(inValues[0]));
            return this.BeginUnsubscribe(eventOperation, callback, asyncState);
        }
        
        private object[] OnEndUnsubscribe(System.IAsyncResult result) {
            this.EndUnsubscribe(result);
            return null;
        }
        
        private void OnUnsubscribeCompleted(object state) {
            if ((this.UnsubscribeCompleted != null)) {
                System.ServiceModel.ClientBase<VelroTorConfiguration.DiscoveryService.IDiscovery>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<VelroTorConfiguration.DiscoveryService.IDiscovery>.InvokeAsyncCompletedEventArgs)(state));
                this.UnsubscribeCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void UnsubscribeAsync(string eventOperation) {
            this.UnsubscribeAsync(eventOperation, null);
        }
        
        public void UnsubscribeAsync(string eventOperation, object userState) {
            if ((this.onBeginUnsubscribeDelegate == null)) {
                this.onBeginUnsubscribeDelegate = new System.ServiceModel.ClientBase<VelroTorConfiguration.DiscoveryService.IDiscovery>.BeginOperationDelegate(this.OnBeginUnsubscribe);
            }
            if ((this.onEndUnsubscribeDelegate == null)) {
                this.onEndUnsubscribeDelegate = new System.ServiceModel.ClientBase<VelroTorConfiguration.DiscoveryService.IDiscovery>.EndOperationDelegate(this.OnEndUnsubscribe);
            }
            if ((this.onUnsubscribeCompletedDelegate == null)) {
                this.onUnsubscribeCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnUnsubscribeCompleted);
            }
            base.InvokeAsync(this.onBeginUnsubscribeDelegate, new object[] {
                        eventOperation}, this.onEndUnsubscribeDelegate, this.onUnsubscribeCompletedDelegate, userState);
        }
        
        public void set_UserName(string value) {
            base.Channel.set_UserName(value);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult Beginset_UserName(string value, System.AsyncCallback callback, object asyncState) {
            return base.Channel.Beginset_UserName(value, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public void Endset_UserName(System.IAsyncResult result) {
            base.Channel.Endset_UserName(result);
        }
        
        private System.IAsyncResult OnBeginset_UserName(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string value = ((string)(inValues[0]));
            return this.Beginset_UserName(value, callback, asyncState);
        }
        
        private object[] OnEndset_UserName(System.IAsyncResult result) {
            this.Endset_UserName(result);
            return null;
        }
        
        private void Onset_UserNameCompleted(object state) {
            if ((this.set_UserNameCompleted != null)) {
                System.ServiceModel.ClientBase<VelroTorConfiguration.DiscoveryService.IDiscovery>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<VelroTorConfiguration.DiscoveryService.IDiscovery>.InvokeAsyncCompletedEventArgs)(state));
                this.set_UserNameCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void set_UserNameAsync(string value) {
            this.set_UserNameAsync(value, null);
        }
        
        public void set_UserNameAsync(string value, object userState) {
            if ((this.onBeginset_UserNameDelegate == null)) {
                this.onBeginset_UserNameDelegate = new System.ServiceModel.ClientBase<VelroTorConfiguration.DiscoveryService.IDiscovery>.BeginOperationDelegate(this.OnBeginset_UserName);
            }
            if ((this.onEndset_UserNameDelegate == null)) {
                this.onEndset_UserNameDelegate = new System.ServiceModel.ClientBase<VelroTorConfiguration.DiscoveryService.IDiscovery>.EndOperationDelegate(this.OnEndset_UserName);
            }
            if ((this.onset_UserNameCompletedDelegate == null)) {
                this.onset_UserNameCompletedDelegate = new System.Threading.SendOrPostCallback(this.Onset_UserNameCompleted);
            }
            base.InvokeAsync(this.onBeginset_UserNameDelegate, new object[] {
                        value}, this.onEndset_UserNameDelegate, this.onset_UserNameCompletedDelegate, userState);
        }
        
        public void set_Password(string value) {
            base.Channel.set_Password(value);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult Beginset_Password(string value, System.AsyncCallback callback, object asyncState) {
            return base.Channel.Beginset_Password(value, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public void Endset_Password(System.IAsyncResult result) {
            base.Channel.Endset_Password(result);
        }
        
        private System.IAsyncResult OnBeginset_Password(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string value = ((string)(inValues[0]));
            return this.Beginset_Password(value, callback, asyncState);
        }
        
        private object[] OnEndset_Password(System.IAsyncResult result) {
            this.Endset_Password(result);
            return null;
        }
        
        private void Onset_PasswordCompleted(object state) {
            if ((this.set_PasswordCompleted != null)) {
                System.ServiceModel.ClientBase<VelroTorConfiguration.DiscoveryService.IDiscovery>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<VelroTorConfiguration.DiscoveryService.IDiscovery>.InvokeAsyncCompletedEventArgs)(state));
                this.set_PasswordCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void set_PasswordAsync(string value) {
            this.set_PasswordAsync(value, null);
        }
        
        public void set_PasswordAsync(string value, object userState) {
            if ((this.onBeginset_PasswordDelegate == null)) {
                this.onBeginset_PasswordDelegate = new System.ServiceModel.ClientBase<VelroTorConfiguration.DiscoveryService.IDiscovery>.BeginOperationDelegate(this.OnBeginset_Password);
            }
            if ((this.onEndset_PasswordDelegate == null)) {
                this.onEndset_PasswordDelegate = new System.ServiceModel.ClientBase<VelroTorConfiguration.DiscoveryService.IDiscovery>.EndOperationDelegate(this.OnEndset_Password);
            }
            if ((this.onset_PasswordCompletedDelegate == null)) {
                this.onset_PasswordCompletedDelegate = new System.Threading.SendOrPostCallback(this.Onset_PasswordCompleted);
            }
            base.InvokeAsync(this.onBeginset_PasswordDelegate, new object[] {
                        value}, this.onEndset_PasswordDelegate, this.onset_PasswordCompletedDelegate, userState);
        }
        
        public System.Collections.Generic.List<VelroTorDataContracts.DeviceInfo.DeviceType> GetDeviceTypes() {
            return base.Channel.GetDeviceTypes();
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetDeviceTypes(System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetDeviceTypes(callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.Collections.Generic.List<VelroTorDataContracts.DeviceInfo.DeviceType> EndGetDeviceTypes(System.IAsyncResult result) {
            return base.Channel.EndGetDeviceTypes(result);
        }
        
        private System.IAsyncResult OnBeginGetDeviceTypes(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return this.BeginGetDeviceTypes(callback, asyncState);
        }
        
        private object[] OnEndGetDeviceTypes(System.IAsyncResult result) {
            System.Collections.Generic.List<VelroTorDataContracts.DeviceInfo.DeviceType> retVal = this.EndGetDeviceTypes(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetDeviceTypesCompleted(object state) {
            if ((this.GetDeviceTypesCompleted != null)) {
                System.ServiceModel.ClientBase<VelroTorConfiguration.DiscoveryService.IDiscovery>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<VelroTorConfiguration.DiscoveryService.IDiscovery>.InvokeAsyncCompletedEventArgs)(state));
                this.GetDeviceTypesCompleted(this, new GetDeviceTypesCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetDeviceTypesAsync() {
            this.GetDeviceTypesAsync(null);
        }
        
        public void GetDeviceTypesAsync(object userState) {
            if ((this.onBeginGetDeviceTypesDelegate == null)) {
                this.onBeginGetDeviceTypesDelegate = new System.ServiceModel.ClientBase<VelroTorConfiguration.DiscoveryService.IDiscovery>.BeginOperationDelegate(this.OnBeginGetDeviceTypes);
            }
            if ((this.onEndGetDeviceTypesDelegate == null)) {
                this.onEndGetDeviceTypesDelegate = new System.ServiceModel.ClientBase<VelroTorConfiguration.DiscoveryService.IDiscovery>.EndOperationDelegate(this.OnEndGetDeviceTypes);
            }
            if ((this.onGetDeviceTypesCompletedDelegate == null)) {
                this.onGetDeviceTypesCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetDeviceTypesCompleted);
            }
            base.InvokeAsync(this.onBeginGetDeviceTypesDelegate, null, this.onEndGetDeviceTypesDelegate, this.onGetDeviceTypesCompletedDelegate, userState);
        }
        
        public int LocalDiscovery(System.Collections.Generic.List<VelroTorDataContracts.DeviceInfo.DeviceType> filterBy) {
            return base.Channel.LocalDiscovery(filterBy);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginLocalDiscovery(System.Collections.Generic.List<VelroTorDataContracts.DeviceInfo.DeviceType> filterBy, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginLocalDiscovery(filterBy, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public int EndLocalDiscovery(System.IAsyncResult result) {
            return base.Channel.EndLocalDiscovery(result);
        }
        
        private System.IAsyncResult OnBeginLocalDiscovery(object[] inValues, System.AsyncCallback callback, object asyncState) {
            System.Collections.Generic.List<VelroTorDataContracts.DeviceInfo.DeviceType> filterBy = ((System.Collections.Generic.List<VelroTorDataContracts.DeviceInfo.DeviceType>)(inValues[0]));
            return this.BeginLocalDiscovery(filterBy, callback, asyncState);
        }
        
        private object[] OnEndLocalDiscovery(System.IAsyncResult result) {
            int retVal = this.EndLocalDiscovery(result);
            return new object[] {
                    retVal};
        }
        
        private void OnLocalDiscoveryCompleted(object state) {
            if ((this.LocalDiscoveryCompleted != null)) {
                System.ServiceModel.ClientBase<VelroTorConfiguration.DiscoveryService.IDiscovery>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<VelroTorConfiguration.DiscoveryService.IDiscovery>.InvokeAsyncCompletedEventArgs)(state));
                this.LocalDiscoveryCompleted(this, new LocalDiscoveryCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void LocalDiscoveryAsync(System.Collections.Generic.List<VelroTorDataContracts.DeviceInfo.DeviceType> filterBy) {
            this.LocalDiscoveryAsync(filterBy, null);
        }
        
        public void LocalDiscoveryAsync(System.Collections.Generic.List<VelroTorDataContracts.DeviceInfo.DeviceType> filterBy, object userState) {
            if ((this.onBeginLocalDiscoveryDelegate == null)) {
                this.onBeginLocalDiscoveryDelegate = new System.ServiceModel.ClientBase<VelroTorConfiguration.DiscoveryService.IDiscovery>.BeginOperationDelegate(this.OnBeginLocalDiscovery);
            }
            if ((this.onEndLocalDiscoveryDelegate == null)) {
                this.onEndLocalDiscoveryDelegate = new System.ServiceModel.ClientBase<VelroTorConfiguration.DiscoveryService.IDiscovery>.EndOperationDelegate(this.OnEndLocalDiscovery);
            }
            if ((this.onLocalDiscoveryCompletedDelegate == null)) {
                this.onLocalDiscoveryCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnLocalDiscoveryCompleted);
            }
            base.InvokeAsync(this.onBeginLocalDiscoveryDelegate, new object[] {
                        filterBy}, this.onEndLocalDiscoveryDelegate, this.onLocalDiscoveryCompletedDelegate, userState);
        }
        
        public int RemoteDiscovery(System.Collections.Generic.List<VelroTorDataContracts.DeviceInfo.DeviceType> filterBy) {
            return base.Channel.RemoteDiscovery(filterBy);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginRemoteDiscovery(System.Collections.Generic.List<VelroTorDataContracts.DeviceInfo.DeviceType> filterBy, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginRemoteDiscovery(filterBy, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public int EndRemoteDiscovery(System.IAsyncResult result) {
            return base.Channel.EndRemoteDiscovery(result);
        }
        
        private System.IAsyncResult OnBeginRemoteDiscovery(object[] inValues, System.AsyncCallback callback, object asyncState) {
            System.Collections.Generic.List<VelroTorDataContracts.DeviceInfo.DeviceType> filterBy = ((System.Collections.Generic.List<VelroTorDataContracts.DeviceInfo.DeviceType>)(inValues[0]));
            return this.BeginRemoteDiscovery(filterBy, callback, asyncState);
        }
        
        private object[] OnEndRemoteDiscovery(System.IAsyncResult result) {
            int retVal = this.EndRemoteDiscovery(result);
            return new object[] {
                    retVal};
        }
        
        private void OnRemoteDiscoveryCompleted(object state) {
            if ((this.RemoteDiscoveryCompleted != null)) {
                System.ServiceModel.ClientBase<VelroTorConfiguration.DiscoveryService.IDiscovery>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<VelroTorConfiguration.DiscoveryService.IDiscovery>.InvokeAsyncCompletedEventArgs)(state));
                this.RemoteDiscoveryCompleted(this, new RemoteDiscoveryCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void RemoteDiscoveryAsync(System.Collections.Generic.List<VelroTorDataContracts.DeviceInfo.DeviceType> filterBy) {
            this.RemoteDiscoveryAsync(filterBy, null);
        }
        
        public void RemoteDiscoveryAsync(System.Collections.Generic.List<VelroTorDataContracts.DeviceInfo.DeviceType> filterBy, object userState) {
            if ((this.onBeginRemoteDiscoveryDelegate == null)) {
                this.onBeginRemoteDiscoveryDelegate = new System.ServiceModel.ClientBase<VelroTorConfiguration.DiscoveryService.IDiscovery>.BeginOperationDelegate(this.OnBeginRemoteDiscovery);
            }
            if ((this.onEndRemoteDiscoveryDelegate == null)) {
                this.onEndRemoteDiscoveryDelegate = new System.ServiceModel.ClientBase<VelroTorConfiguration.DiscoveryService.IDiscovery>.EndOperationDelegate(this.OnEndRemoteDiscovery);
            }
            if ((this.onRemoteDiscoveryCompletedDelegate == null)) {
                this.onRemoteDiscoveryCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnRemoteDiscoveryCompleted);
            }
            base.InvokeAsync(this.onBeginRemoteDiscoveryDelegate, new object[] {
                        filterBy}, this.onEndRemoteDiscoveryDelegate, this.onRemoteDiscoveryCompletedDelegate, userState);
        }
    }
}
