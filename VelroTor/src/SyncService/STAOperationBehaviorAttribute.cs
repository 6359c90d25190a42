namespace VelroTor.SyncService
{
    using System;
    using System.Runtime.ExceptionServices;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Description;
    using System.ServiceModel.Dispatcher;
    using System.Threading;

    /// <summary>
    /// Runs a service operation on a single-threaded apartment thread, with the caller's
    /// operation context.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class STAOperationBehaviorAttribute : Attribute, IOperationBehavior
    {
        #region IOperationBehavior Members
        public void AddBindingParameters(OperationDescription operationDescription, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyClientBehavior(OperationDescription operationDescription, ClientOperation clientOperation)
        {
        }

        public void ApplyDispatchBehavior(OperationDescription operationDescription, DispatchOperation dispatchOperation)
        {
            // The original invoker still runs the call, only on another thread.
            dispatchOperation.Invoker = new STAInvoker(dispatchOperation.Invoker);
        }

        public void Validate(OperationDescription operationDescription)
        {
        }
        #endregion

        /// <summary>
        /// Hands each call to a new STA thread and waits for it; an exception is rethrown on the
        /// dispatcher's thread.
        /// </summary>
        private class STAInvoker : IOperationInvoker
        {
            private readonly IOperationInvoker _invoker;

            public STAInvoker(IOperationInvoker invoker)
            {
                _invoker = invoker;
            }

            public bool IsSynchronous
            {
                // True makes the dispatcher call Invoke; InvokeBegin and InvokeEnd only throw.
                get { return true; }
            }

            public object[] AllocateInputs()
            {
                return _invoker.AllocateInputs();
            }

            public object Invoke(object instance, object[] inputs, out object[] outputs)
            {
                object result = null;
                object[] staOutputs = null;
                Exception exception = null;
                // OperationContext.Current belongs to its thread, so it is read here and set on
                // the new thread.
                OperationContext context = OperationContext.Current;
                Thread thread = new Thread(() =>
                {
                    try
                    {
                        OperationContext.Current = context;
                        result = _invoker.Invoke(instance, inputs, out staOutputs);
                    }
                    catch (Exception ex)
                    {
                        exception = ex;
                    }
                });
                // The apartment must be set before Start.
                thread.SetApartmentState(ApartmentState.STA);
                // A background thread does not keep the process alive if a call never returns.
                thread.IsBackground = true;
                thread.Start();
                // The dispatcher thread waits for the whole call; every call starts a thread of
                // its own.
                thread.Join();
                if (exception != null)
                {
                    // ExceptionDispatchInfo keeps the exception's original stack trace when
                    // rethrowing.
                    ExceptionDispatchInfo.Capture(exception).Throw();
                }
                // Outputs are set only after the call returned without an exception.
                outputs = staOutputs;
                return result;
            }

            public IAsyncResult InvokeBegin(object instance, object[] inputs, AsyncCallback callback, object state)
            {
                throw new NotSupportedException();
            }

            public object InvokeEnd(object instance, out object[] outputs, IAsyncResult result)
            {
                throw new NotSupportedException();
            }
        }
    }
}
