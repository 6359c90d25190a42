namespace VelroTor.SyncService
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.ServiceModel;

    using VelroTor.SyncOps;

    /// <summary>
    /// Publish and subscribe for a callback contract T. Clients subscribe per event operation
    /// (the callback method's name, or null/empty for all of them); the service fires an
    /// operation to each of its subscribers, and a subscriber whose channel has failed is
    /// dropped. A subscriber is known by its channel's session (Mono gives a new callback
    /// object on each call). The subscribers are kept per T for the whole process.
    /// </summary>
    public abstract class SubscriptionManager<T> : ISubscriptionService where T : class
    {
        #region private vars
        private static readonly object SyncRoot = new object();
        private static readonly Dictionary<String, List<T>> Subscribers = typeof(T).GetMethods().ToDictionary(x => x.Name, x => new List<T>());
        #endregion

        #region ISubscriptionService Members
        public void Subscribe(String eventOperation)
        {
            T callback = OperationContext.Current.GetCallbackChannel<T>();
            lock (SyncRoot)
            {
                foreach (String operation in GetOperations(eventOperation))
                {
                    if (!Subscribers[operation].Any(x => ((IContextChannel)x).SessionId == ((IContextChannel)callback).SessionId))
                    {
                        Subscribers[operation].Add(callback);
                    }
                }
            }
        }

        public void Unsubscribe(String eventOperation)
        {
            T callback = OperationContext.Current.GetCallbackChannel<T>();
            lock (SyncRoot)
            {
                foreach (String operation in GetOperations(eventOperation))
                {
                    Subscribers[operation].RemoveAll(x => ((IContextChannel)x).SessionId == ((IContextChannel)callback).SessionId);
                }
            }
        }

        /// <summary>
        /// Calls the caller's OnPing back when the callback contract has one.
        /// </summary>
        public void Ping()
        {
            MethodInfo onPing = typeof(T).GetMethod("OnPing");
            if (onPing != null)
            {
                onPing.Invoke(OperationContext.Current.GetCallbackChannel<T>(), null);
            }
        }
        #endregion

        #region public methods
        /// <summary>
        /// Calls an event operation on every subscriber of it.
        /// </summary>
        /// <param name="eventOperation">The callback method's name</param>
        /// <param name="args">Its arguments</param>
        public static void FireEvent(String eventOperation, params Object[] args)
        {
            T[] subscribers;
            lock (SyncRoot)
            {
                subscribers = Subscribers[eventOperation].ToArray();
            }
            MethodInfo method = typeof(T).GetMethod(eventOperation);
            foreach (T subscriber in subscribers)
            {
                try
                {
                    method.Invoke(subscriber, args);
                }
                catch (Exception ex)
                {
                    SyncLog.LogDebug(String.Format("Dropped {0} subscriber.", eventOperation), ex);
                    lock (SyncRoot)
                    {
                        foreach (List<T> list in Subscribers.Values)
                        {
                            list.Remove(subscriber);
                        }
                    }
                }
            }
        }
        #endregion

        #region private methods
        private static IEnumerable<String> GetOperations(String eventOperation)
        {
            if (String.IsNullOrEmpty(eventOperation))
            {
                return Subscribers.Keys.ToArray();
            }
            if (!Subscribers.ContainsKey(eventOperation))
            {
                throw new ArgumentException(eventOperation);
            }
            return new String[] { eventOperation };
        }
        #endregion
    }
}
