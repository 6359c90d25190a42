/*
 * Keeps a duplex WCF connection to the notification service and turns the events it pushes into
 * notifications. SetupCallbackClient builds the channel factory with this object as callback
 * target and subscribes. A timer pings the service every 10 seconds, and a failed ping or a
 * faulted factory rebuilds the connection. syncroot keeps Ping, Channel_Faulted and Dispose from
 * running a setup or teardown at the same time. OnNotification maps four event types to categories
 * and hands the result to VelroTorNotify.SendNotification.
 */
using System;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Text.RegularExpressions;
using System.Security.Principal;
using System.Threading;
using VelroTorDataContracts;
using VelroTorDataContracts.Notification;
using WDLog;
using WDNotifyVelroTor.VelroTorNotificationService;

namespace WDNotifyVelroTor
{
    public class WDVelroTor : INotificationCallback, IDisposable
    {
        private Timer Timer;
        private readonly System.Windows.Threading.Dispatcher Dispatcher;
        /// <summary>
        /// Guards setup and teardown of Channel and Client; Ping only tries to take it, the other
        /// users wait for it.
        /// </summary>
        private Object syncroot = new Object();

        public WDVelroTor(System.Windows.Threading.Dispatcher dispatcher)
        {
            Dispatcher = dispatcher;

            // Allow only 10 second to setup.  Ping and retry if not yet setup.
            this.Timer = new Timer((x) =>
            {
                Ping();
            });
            // Started before the first setup, so a setup that fails here is retried by the ping 10
            // seconds later.
            Timer.Change(new TimeSpan(0, 0, 10), new TimeSpan(0, 0, 10));

            SetupCallbackClient();
        }

        /// <summary>
        /// Replaced by each successful setup. It is null until the first CreateChannel succeeds;
        /// until then a ping throws and triggers a new setup.
        /// </summary>
        public INotification Client { get; private set; }

        private DuplexChannelFactory<INotification> Channel { get; set; }

        /// <summary>
        /// Detaches Channel_Faulted first, so closing or aborting the old factory does not start
        /// another rebuild. A faulted factory is aborted because Close throws on it, and any other
        /// failure of Close also ends in Abort.
        /// </summary>
        private void TearDown()
        {
            try
            {
                if (Channel != null)
                {
                    try
                    {
                        Channel.Faulted -= Channel_Faulted;
                        if (Channel.State != CommunicationState.Faulted)
                        {
                            Channel.Close(VelroTorCommunicationEndpoint.CloseTimeout);
                        }
                        else
                        {
                            Channel.Abort();
                        }
                    }
                    catch
                    {
                        Channel.Abort();
                    }
                }
            }
            catch(Exception ex)
            {
                var source = this.GetType().Name + ": " + MethodBase.GetCurrentMethod();
                Logger.LogError(ex.Message, source, ex);
            }
        }

        /// <summary>
        /// Always tears down the previous factory first. If a later step throws, the error is
        /// logged and Client may still be the old proxy or null, so the next ping fails and calls
        /// this again.
        /// </summary>
        private void SetupCallbackClient()
        {
            try
            {
                TearDown();

                var serviceUri = VelroTorDataContracts.ServiceEndpoint.GetAddress("notificationservice");
                Channel = new DuplexChannelFactory<INotification>(this, VelroTorDataContracts.ServiceEndpoint.CreateBinding(true), new EndpointAddress(serviceUri));
                Channel.Faulted += Channel_Faulted;
                Client = Channel.CreateChannel();
                // Registers with the service for OnNotification callbacks on this object.
                Client.Subscribe(new SubscribeRequest("OnNotification"));

                Logger.Log("Set up callback client.", "");
            }
            catch (Exception ex)
            {
                var source = this.GetType().Name + ": " + MethodBase.GetCurrentMethod();
                Logger.LogError(ex.Message, source, ex);
            }
        }

        public void Channel_Faulted(object sender, EventArgs e)
        {
            Logger.LogError(String.Format("{0}: {1}", DateTime.Now, "WDNotifyVelroTor Channel_Faulted"), "");
            // Runs on whatever thread raised the fault, under Ping's lock so that it does not
            // overlap a setup started by Ping.
            lock (syncroot)
            {
                SetupCallbackClient();
            }
        }

        /// <summary>
        /// A tick that finds the lock held returns at once, so slow pings or a rebuild in progress
        /// never stack up ticks. Any failure, including a null Client, is logged and followed by a
        /// full rebuild while the lock is still held.
        /// </summary>
        private void Ping()
        {
            // If Ping is already in progress, skip
            if (System.Threading.Monitor.TryEnter(syncroot))
            {
                try
                {
                    // Use this to see the timer tick.
                    Console.WriteLine("{0}: {1}", DateTime.Now, "WDNotifyVelroTor Pinging");
                    Client.Ping(new PingRequest());
                }
                catch (Exception ex)
                {
                    var source = this.GetType().Name + ": " + MethodBase.GetCurrentMethod();
                    Logger.LogError(ex.Message, source);
                    SetupCallbackClient();
                }
                finally { System.Threading.Monitor.Exit(syncroot); }
            }
        }

        public void Dispose()
        {
            if (Timer != null)
            {
                // Disposing the timer stops new ticks; a tick already queued may still run.
                using (Timer) { }
                Timer = null;
            }
            // Under Ping's lock, so a running ping does not rebuild the channel after teardown.
            lock (syncroot)
            {
                TearDown();
            }

        }

        /// <summary>
        /// INotificationCallback
        /// </summary>
        /// <param name="notifyEvent"></param>
        #region INotificationCallback

        public void OnNotification(NotificationEvent notifyEvent, bool showDesktopNotifications)
        {
            try
            {
                if (null == notifyEvent)
                    return;

                // Only these four event types become notifications; SyncStatusNotificationEvent,
                // FileConflictNotificationEvent and any other type are dropped.
                if( notifyEvent is FileErrorsNotificationEvent ||
                    notifyEvent is FileErrorNotificationEvent ||
                    notifyEvent is InfoNotificationEvent ||
                    notifyEvent is FileConflictsNotificationEvent )
                {
                    VelroTorNotification notification = new VelroTorNotification();
                    notification.Type = notifyEvent.EventType;

                    notification.ID = notifyEvent.EventID;
                    notification.Name = notifyEvent.EventTitle;
                    notification.Description = notifyEvent.EventDescription;
                    notification.Time = DateTime.Now;
                    // When this is false, SendNotification asks the service for the preference
                    // again before deciding.
                    notification.IsVisible = showDesktopNotifications;
                    notification.Persist = notifyEvent.Persist;
                    notification.IsEnabled = true;

                    // Make sure the event has a time, title and description.
                    if (String.IsNullOrEmpty(notifyEvent.EventTitle) && String.IsNullOrEmpty(notifyEvent.EventDescription))
                    {
                        // Do not show in OobNotificationPanel
                        notification.IsVisible = false;
                        // Do not show in Notification Enumeration
                        notification.IsEnabled = false;
                    }

                    // Category decides the icon and button text in SendNotification and the
                    // behaviour of DoAction.
                    if (notifyEvent is FileErrorsNotificationEvent || notifyEvent is FileErrorNotificationEvent)
                        notification.Category = "ERROR";

                    if (notifyEvent is InfoNotificationEvent)
                        notification.Category = "INFO";

                    if (notifyEvent is FileConflictsNotificationEvent)
                    {
                        notification.Category = "CONFLICT";
                        notification.Type = "CONFLICT";
                    }

                    VelroTorNotify.SendNotification(notification);
                }
            }
            catch (Exception ex)
            {
                // Any failure while building or sending is logged with its full text, including
                // the stack trace, and is not passed back to the service.
                Logger.LogError(ex.ToString(), "WDNotifyVelroTor.WDVelroTor.OnNotification");
            }
        }

        #endregion  //INotificationCallback
    }
}
