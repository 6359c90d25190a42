namespace VelroTor
{
    using System;
    using System.ServiceModel;
    using System.Threading;

    using VelroTor.Notification;
    using VelroTor.Restore;
    using VelroTor.SyncOps;
    using VelroTor.SyncOps.Sync;
    using VelroTor.SyncService;

    using VelroTorDataContracts;

    /// <summary>
    /// The host program WDSyncService.exe: opens the sync service (IVelroTor), the notification
    /// service (INotification) and the restore service (IRestore) at the current user's
    /// addresses, starts the syncs and the device monitor, and runs until the plug-in's Stop event
    /// is set or Ctrl+C is pressed. The plug-in's named events (SyncPlugin-&lt;user id&gt;-Started,
    /// -Stop, -Stopped) tell it the service's state.
    /// </summary>
    public static class WDSyncService
    {
        #region private vars
        private static readonly ManualResetEvent Quit = new ManualResetEvent(false);
        #endregion

        #region public methods
        public static int Main(string[] args)
        {
            string userId = ServiceEndpoint.UserId;
            using (EventWaitHandle started = new EventWaitHandle(false, EventResetMode.ManualReset, string.Format("SyncPlugin-{0}-Started", userId)))
            using (EventWaitHandle stop = new EventWaitHandle(false, EventResetMode.ManualReset, string.Format("SyncPlugin-{0}-Stop", userId)))
            using (EventWaitHandle stopped = new EventWaitHandle(true, EventResetMode.ManualReset, string.Format("SyncPlugin-{0}-Stopped", userId)))
            {
                ServiceHost[] hosts = null;
                try
                {
                    stopped.Reset();
                    // Mono parks a pool thread in each registered wait (every sync holds several)
                    // and adds threads slowly, so queued work (pair updates, removals) waited long.
                    ThreadPool.SetMinThreads(64, 64);
                    Console.CancelKeyPress += (s, e) =>
                    {
                        e.Cancel = true;
                        Quit.Set();
                    };
                    hosts = new ServiceHost[]
                    {
                        OpenHost(typeof(VelroTorService), typeof(IVelroTor), "velrotorservice"),
                        OpenHost(typeof(NotificationService), typeof(INotification), "notificationservice"),
                        OpenHost(typeof(RestoreService), typeof(IRestore), "restoreservice"),
                    };
                    SyncController.Instance.Start();
                    DeviceChangeMonitor.Init();
                    started.Set();
                    SyncLog.LogMessage("Sync service started.", null, SyncLog.LogType.Service);
                    Console.WriteLine("WDSyncService started: {0}", ServiceEndpoint.GetAddress("velrotorservice"));

                    WaitHandle.WaitAny(new WaitHandle[] { stop, Quit });
                    return 0;
                }
                catch (Exception ex)
                {
                    SyncLog.LogError("Sync service failed.", ex, null, SyncLog.LogType.Service);
                    Console.Error.WriteLine(ex);
                    return 1;
                }
                finally
                {
                    SyncController.Instance.StopSync();
                    foreach (ServiceHost host in hosts ?? new ServiceHost[0])
                    {
                        try
                        {
                            host.Close(TimeSpan.FromSeconds(5));
                        }
                        catch (Exception)
                        {
                            host.Abort();
                        }
                    }
                    started.Reset();
                    stopped.Set();
                    SyncLog.LogMessage("Sync service stopped.", null, SyncLog.LogType.Service);
                }
            }
        }
        #endregion

        #region private methods
        private static ServiceHost OpenHost(Type serviceType, Type contract, string serviceName)
        {
            ServiceHost host = new ServiceHost(serviceType);
            if (!ServiceEndpoint.UseNamedPipes)
            {
                host.Description.Behaviors.Add(new FaultReplyBehavior());
            }
            host.AddServiceEndpoint(contract, ServiceEndpoint.CreateBinding(), ServiceEndpoint.GetAddress(serviceName));
            host.Open();
            return host;
        }
        #endregion
    }
}
