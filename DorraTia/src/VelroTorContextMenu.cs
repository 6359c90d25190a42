/*
 * Builds and maintains a context menu for a sync service: a fixed set of action items plus ten
 * device slots whose text, visibility and recent-change lists follow the service's state. Two
 * duplex WCF links, one to the notification service and one to the sync-events service, are kept
 * alive by ten-second timers that ping them and rebuild them on failure or on a Faulted event,
 * each guarded by its own lock object. Service callbacks arrive on those links and are handed to
 * the thread pool, where UpdateMenu reads user settings through a short-lived endpoint and
 * reassigns device slots under a lock on the slot list. A background loop queued by the
 * constructor retries the first full menu build every five seconds until it succeeds and refreshes
 * the update item, stopping when Dispose sets the shutdown event. Menu commands either call the
 * endpoint (pause, resume), open paths through the shell, or start a helper UI executable beside
 * this assembly with a mode argument.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using VelroTorDataContracts;
using VelroTorDataContracts.DeviceInfo;
using VelroTorDataContracts.Notification;
using VelroTorDataContracts.SyncInfo;
using MVVM;
using WDAppPlugin;
using WDMenu.Factories;
using WDMenu.Functions;
using DorraTia.VelroTorNotificationService;
using DorraTia.VelroTorService;

namespace DorraTia
{
    /// <summary>
    /// Serves both as the callback object of the two duplex links and as the menu source read
    /// through IWDMenu, so the same slot objects are changed from timer, pool and dispatcher
    /// threads.
    /// </summary>
    public class VelroTorContextMenu : INotificationCallback, IVelroTorCallback, IWDMenu, IPropertyBag, IDisposable
    {
        #region Fields
        /// <summary>
        /// Fires first after ten seconds and then every ten, pinging the notification link and
        /// creating it when absent; Dispose disposes it and sets the field to null.
        /// </summary>
        private Timer NotificationTimer;
        /// <summary>
        /// Same schedule as the notification timer; its pings also queue a menu refresh after each
        /// success.
        /// </summary>
        private Timer SyncEventsTimer;
        /// <summary>
        /// Non-null only while the modal window opened by OnStatusViewer is showing, so a second
        /// request reuses that window.
        /// </summary>
        StatusViewer statusViewer = null;
        /// <summary>
        /// Created in the constructor and disposed in Dispose; update availability itself is read
        /// through the static SoftwareUpdate.IsUpdateAvailable.
        /// </summary>
        SoftwareUpdate softwareUpdate;
        /// <summary>
        /// Guards building and tearing down the notification link; the ping skips its tick when
        /// this is held, while the Faulted handler and Dispose wait for it.
        /// </summary>
        private readonly object notificationSyncRoot = new object();
        /// <summary>
        /// Guards the sync-events link in the same way as notificationSyncRoot guards the
        /// notification link.
        /// </summary>
        private readonly object syncEventsSyncRoot = new object();
        /// <summary>
        /// Used as both MinWidth and MaxWidth of every item made in the constructor, fixing them at
        /// 336; a null here would leave both unset.
        /// </summary>
        private Int32? width = 336;
        /// <summary>
        /// Becomes true once UpdateMenuItems finishes reading from the service; until then the
        /// polling loop keeps retrying that build. Nothing here sets it back to false.
        /// </summary>
        private bool ServiceAvailable;
        #endregion

        /// <summary>
        /// Proxy used for Subscribe and Ping; each setup replaces it with a proxy from the new
        /// factory.
        /// </summary>
        public INotification NotificationClient { get; private set; }
        /// <summary>
        /// Its Faulted event triggers a rebuild; teardown removes that handler before closing so
        /// closing cannot start another rebuild.
        /// </summary>
        private DuplexChannelFactory<INotification> NotificationChannel { get; set; }
		/// <summary>
		/// Manual-reset, so once Dispose sets it, every later wait in the polling loop returns at
		/// once and the loop ends.
		/// </summary>
		private readonly ManualResetEvent Shutdown;

        /// <summary>
        /// The timers are started before the menu items exist, but their first ticks come ten
        /// seconds later. Any exception while building is logged rather than thrown, so the object
        /// is still returned, possibly with some items unset.
        /// </summary>
        public VelroTorContextMenu()
        {
            try
            {
                NotificationTimer = new Timer((x) =>
                {
                    this.NotificationPing();
                });
                // Due time and period are both ten seconds.
                NotificationTimer.Change(new TimeSpan(0, 0, 10), new TimeSpan(0, 0, 10));
                SyncEventsTimer = new Timer((x) =>
                {
                    this.SyncEventsPing();
                });
                SyncEventsTimer.Change(new TimeSpan(0, 0, 10), new TimeSpan(0, 0, 10));
                
                string localPath = this.GetType().Assembly.Location;
                // Stores this assembly's own file location in a shared static setting before the
                // localized lookups that follow.
                DllAppSettings.dllPath = localPath;

                this.AppName = LocaleMgr.Instance.LookupString("MAIN_win", "VelroTor");
                // Exactly ten device slots are made here and the list is never grown; a device
                // beyond the tenth gets no slot in UpdateMenu. Slots start hidden with a null Tag,
                // which is what marks a slot as free.
                this.DeviceStatusMenus = new List<IMenuStatus>(10);
                for (int i = 0; i < 10; i++)
                {
                    this.DeviceStatusMenus.Add(new SyncMenuStatus(string.Format("Device {0}", i), null) { IsVisible = false, IsEnabled = false, IsExpanded = true, Tag = null, MinWidth = width == null ? (double?)null : (double?)width, MaxWidth = width == null ? (double?)null : (double?)width, });
                }
                // Created before the finally block queues the loop that waits on it.
                Shutdown = new ManualResetEvent(false);
				softwareUpdate = new SoftwareUpdate();
                this.ConfigureDeviceMenu = new MenuOption(LookupString("CONFIGURE_VELROTOR_mnu"), null, null) { IsVisible = false, Command = this.ConfigureDeviceCommand, MinWidth = width == null ? (double?)null : (double?)width, MaxWidth = width == null ? (double?)null : (double?)width, };
                this.OpenLocalFolderMenu = new MenuOption(LookupString("WDSYNCVIEW_MENU_OPENSYNCFOLDER_mnu"), null, null) { IsVisible = false, Command = this.OpenLocalFolderCommand, MinWidth = width == null ? (double?)null : (double?)width, MaxWidth = width == null ? (double?)null : (double?)width, };
                this.PauseMenu = new MenuOption(LookupString("WDSYNCVIEW_MENU_PAUSE"), null, null) { IsVisible = false, Command = this.PauseCommand, MinWidth = width == null ? (double?)null : (double?)width, MaxWidth = width == null ? (double?)null : (double?)width, };
                this.ResumeMenu = new MenuOption(LookupString("WDSYNCVIEW_MENU_RESUME"), null, null) { IsVisible = false, Command = this.ResumeCommand, MinWidth = width == null ? (double?)null : (double?)width, MaxWidth = width == null ? (double?)null : (double?)width, };
                // Starts with "0" as its count text; UpdateConflictMenu later writes the real
                // conflict count into Text.
                this.ResolveConflictsMenu = new MenuStringFormattedOption("0", LookupString("GENERIC_MENU_RESOLVE_MULTI"), null) { IsVisible = false, Command = this.ResolveConflictsCommand, MinWidth = width == null ? (double?)null : (double?)width, MaxWidth = width == null ? (double?)null : (double?)width, };
                this.SettingsMenu = new MenuOption(LookupString("WDSYNCVIEW_MENU_PREFERENCES"), null, null) { IsVisible = false, Command = this.SettingsCommand, MinWidth = width == null ? (double?)null : (double?)width, MaxWidth = width == null ? (double?)null : (double?)width, };
                // The only item whose visibility comes from a static flag, which the polling loop
                // re-reads every five seconds.
                this.SoftwareUpdateMenu = new MenuOption(LookupString("UPDATE_VELROTOR_mnu"), null, null) { IsVisible = SoftwareUpdate.IsUpdateAvailable, Command = this.UpdatePluginCommand, MinWidth = width == null ? (double?)null : (double?)width, MaxWidth = width == null ? (double?)null : (double?)width, };
                this.HelpMenu = new MenuOption(LookupString("WDSYNCVIEW_MENU_LEARNINGCENTER"), null, null) { Command = this.ViewHelpCommand, MinWidth = width == null ? (double?)null : (double?)width, MaxWidth = width == null ? (double?)null : (double?)width, };
                this.DeviceStatusSeparator = new MenuSeparator() { IsVisible = false, MinWidth = width == null ? (double?)null : (double?)width, MaxWidth = width == null ? (double?)null : (double?)width, };
                // First attempt at the full build; if the service cannot be reached it logs and
                // leaves ServiceAvailable false for the loop to retry.
                this.UpdateMenuItems();

            }
            catch (Exception e)
            {
                WDLog.Logger.LogError(e.Message, this.GetType().Name + ": " + System.Reflection.MethodBase.GetCurrentMethod().ToString(), e, 0);
            }
            finally
            {
                // Runs even when construction throws, so the retry-and-update loop always starts;
                // it occupies a pool thread until Dispose sets Shutdown.
                ThreadPool.QueueUserWorkItem(UpdateMenuItemsCallback);
            }
        }

        #region Notification Service Client
        /// <summary>
        /// Called by the notification service over the duplex link. The event's runtime type picks
        /// the branch, and EventID is matched against slot Tags, which UpdateMenu sets to device
        /// serial numbers. The outer empty catch swallows every exception, so nothing thrown here
        /// reaches the caller.
        /// </summary>
        public void OnNotification(NotificationEvent notifyEvent, bool showDesktopNotifications)
        {
            try
            {
				if (notifyEvent is SyncStatusNotificationEvent)
				{
					Console.WriteLine(notifyEvent.EventID);
					try
					{
						// An empty or null description leaves the slot text unchanged.
						if (!string.IsNullOrEmpty(notifyEvent.EventDescription))
						{
							lock (this.DeviceStatusMenus)
							{
								// If no slot carries this id, Find returns null and the assignment
								// throws, which the inner catch logs.
								var menuOption = this.DeviceStatusMenus.Find(x => object.Equals(notifyEvent.EventID, x.Tag));
								menuOption.Text = notifyEvent.EventDescription;
							}
						}
					}
					catch (Exception e)
					{
						var location = this.GetType().Name + ": " + System.Reflection.MethodBase.GetCurrentMethod().ToString();
						WDLog.Logger.LogError(e.Message, location, e, 0);
					}
					
				}
				else if ( notifyEvent is FileCopyNotificationEvent )
				{
					// The slot is looked up while holding the list lock, and the push runs after
					// the lock is released.
					IMenuStatus recentlyChangedDeviceMenu = null;
                    lock (this.DeviceStatusMenus)
                    {
                        recentlyChangedDeviceMenu = this.DeviceStatusMenus.FirstOrDefault(x => object.Equals(notifyEvent.EventID, x.Tag));
                        
                    }
                    if (recentlyChangedDeviceMenu != null)
                    {
                        // EventTitle is the path handed to both the open and the share command;
                        // EventDescription is the text shown.
                        recentlyChangedDeviceMenu.PushRecentlyChanged(new RecentlyChanged
                        {
                            Text = notifyEvent.EventDescription,
                            CommandOpen = this.OpenCommand,
                            CommandOpenParameter = notifyEvent.EventTitle,
                            CommandShare = this.ShareCommand,
                            CommandShareParameter = notifyEvent.EventTitle,
                            IsShareVisible = true,
                        });
                    }
                }
				else if ( notifyEvent is FileDeleteNotificationEvent )
				{
					SyncMenuStatus recentlyChangedDeviceMenu = null;
                    lock (this.DeviceStatusMenus)
                    {
                        // The cast yields null for slots that are not SyncMenuStatus, and those
                        // are left alone; unlike the copy branch, the removal runs inside the
                        // lock.
                        recentlyChangedDeviceMenu = this.DeviceStatusMenus.FirstOrDefault(x => object.Equals(notifyEvent.EventID, x.Tag)) as SyncMenuStatus;
                        
                        if (recentlyChangedDeviceMenu != null)
                        {
                            recentlyChangedDeviceMenu.RemoveRecentlyDeleted();
                        }
                    }
                }

            }
            catch
            {
            }
        }

        /// <summary>
        /// Closes the notification factory gracefully when healthy and aborts it when faulted or
        /// when Close throws. The factory and client properties keep their old references; the next
        /// setup overwrites them.
        /// </summary>
        void NotificationTearDown()
        {
            try
            {
                if (this.NotificationChannel != null)
                {
                    try
                    {
                        this.NotificationChannel.Faulted -= Notification_Channel_Faulted;
                        if (this.NotificationChannel.State != System.ServiceModel.CommunicationState.Faulted)
                        {
                            // Close waits at most the shared CloseTimeout before throwing into the
                            // catch that aborts.
                            this.NotificationChannel.Close(VelroTorCommunicationEndpoint.CloseTimeout);
                        }
                        else
                        {
                            this.NotificationChannel.Abort();
                        }
                    }
                    catch
                    {
                        this.NotificationChannel.Abort();
                    }
                }
            }
            catch (Exception e)
            {
                var location = this.GetType().Name + ": " + System.Reflection.MethodBase.GetCurrentMethod().ToString();
                WDLog.Logger.LogError(e.Message, location, e, 0);
            }
        }

        /// <summary>
        /// Tears the previous factory down, then builds a duplex factory with this object as the
        /// callback, creates the proxy and subscribes. Failures are logged and the next ping
        /// retries the whole setup.
        /// </summary>
        void NotificationSetupCallbackClient()
        {
            try
            {
                this.NotificationTearDown();
                // The address holds the current user's id, so each user reaches only their own
                // service instance.
                Uri baseNotificationServiceAddress = ServiceEndpoint.GetAddress("notificationservice");
                this.NotificationChannel = new DuplexChannelFactory<INotification>(this, ServiceEndpoint.CreateBinding(true), new EndpointAddress(baseNotificationServiceAddress));
                this.NotificationChannel.Faulted += Notification_Channel_Faulted;
                this.NotificationClient = this.NotificationChannel.CreateChannel();
                // The request carries the string "OnNotification", the name of this class's
                // notification handler.
                this.NotificationClient.Subscribe(new SubscribeRequest("OnNotification"));
                WDLog.Logger.Log("Set up callback client.", "", null, 0);
            }
            catch (Exception e)
            {
                var location = this.GetType().Name + ": " + System.Reflection.MethodBase.GetCurrentMethod().ToString();
                WDLog.Logger.LogError(e.Message, location, e, 0);
            }
        }

        /// <summary>
        /// Handle error event to recreate channel.  After
        /// the channel has faulted, you need to close the 
        /// channel (.Abort()) and create a new channel to
        /// connect to the server.  This method will handle the 
        /// connection for you.  
        /// </summary>
        public void Notification_Channel_Faulted(object sender, EventArgs e)
        {
            Console.WriteLine("{0}: {1}", 
                DateTime.Now, "Channel_Faulted");
            // Rebuilds the link at once, under the ping's lock; the setup method tears the old
            // factory down first.
            lock (notificationSyncRoot)
            {
                // Runs whether or not the faulted factory is still the current one, since setup
                // always tears down first.
                this.NotificationSetupCallbackClient();
            }
        }

        /// <summary>
        /// Timer callback. TryEnter makes a tick that overlaps another tick or a rebuild return at
        /// once instead of queuing. A null client is set up on demand; any failure, including a
        /// ping on a client that setup could not create, is logged and followed by a full rebuild
        /// before the lock is released.
        /// </summary>
        private void NotificationPing()
        {
            if (Monitor.TryEnter(notificationSyncRoot))
            {
                try
                {
                    if (this.NotificationClient == null)
                    {
                        this.NotificationSetupCallbackClient();
                    }
                    Console.WriteLine("{0}: {1}", 
                        DateTime.Now, "Pinging");
                    this.NotificationClient.Ping(new PingRequest());
                }
                catch (Exception e)
                {
                    var location = this.GetType().Name + ": " + System.Reflection.MethodBase.GetCurrentMethod().ToString();
                    WDLog.Logger.LogError(e.Message, location, null, 0);
                    this.NotificationSetupCallbackClient();
                }
                finally
                {
                    Monitor.Exit(notificationSyncRoot);
                }
            }
        }
        #endregion

        #region IPropertyBag Members
        public Dictionary<string, string> PropertyBag { get; protected set; }
        #endregion

        #region IVelroTorCallback Members
        /// <summary>
        /// Proxy for the sync-events service, replaced by each SyncEventsSetupCallbackClient.
        /// </summary>
        public IVelroTor SyncEventsClient { get; private set; }
        /// <summary>
        /// Factory for the sync-events link; its Faulted event is wired to
        /// SyncEvents_Channel_Faulted while it is current.
        /// </summary>
        private DuplexChannelFactory<IVelroTor> SyncEventsChannel { get; set; }

        /// <summary>
        /// Refreshes menu state from the service's user settings on a pool thread. TryEnter on the
        /// slot list makes a call return without doing anything while another refresh or a
        /// notification holds the list. Stale slots are freed before new devices claim free ones,
        /// so a device leaving the list frees its slot for another in the same pass.
        /// </summary>
        void UpdateMenu(object state)
        {
            try
            {
                if ( Monitor.TryEnter(DeviceStatusMenus))
                {
                    try
                    {
                        using (VelroTorCommunicationEndpoint endPoint = VelroTorCommunicationEndpoint.GetInstance(this))
                        {
                            UserPreferences preferences = endPoint.UserSettings;
                            var syncDevices = preferences.SyncDevices;
                            var subItems = new List<IMenuItem>();

                            // Counts pairs across all devices, e.g. devices with 2 and 0 pairs
                            // give 2, which builds a two-entry submenu; exactly 1 sets the item's
                            // own parameter instead.
                            int totalSyncPairs = syncDevices.Sum(x => x.SyncPairs.Count());
                            if ( totalSyncPairs == 1)
                            {
                                OpenLocalFolderMenu.CommandParameter = syncDevices.First().SyncPairs.First().LocalDisplayPath;
                            }
                            else if ( totalSyncPairs > 1)
                            {
                                foreach ( var device in syncDevices)
                                {
                                    foreach ( var syncPair in device.SyncPairs.Select(x => x.LocalDisplayPath))
                                    {
                                        subItems.Add(new MenuOption( syncPair, null, null) { Command = OpenLocalFolderCommand, CommandParameter = syncPair});
                                    }
                                }
                            }
                            // Replaced wholesale each run; with zero or one pair the list is
                            // empty, so the item opens its CommandParameter instead of a submenu.
                            OpenLocalFolderMenu.Children = subItems;

                            // SkipWhile keeps slots only while they match, in order: with slots
                            // tagged A, B, C and devices A, C, slot A is kept, then B fails and
                            // both B and C are freed. A free slot also ends the skip, and every
                            // slot after it is reset too.
                            var lastDevices = DeviceStatusMenus.SkipWhile(x => syncDevices.FirstOrDefault(y => object.Equals(y.SerialNumber, x.Tag)) != null);
                            foreach (var last in lastDevices)
                            {
                                last.Tag = null;
                                last.IsVisible = false;
                                var s = last as IMenuStatus;
                                if ( s != null)
                                {
                                    // With the limit set to zero, a placeholder entry whose open
                                    // parameter is "@" is pushed, then the original limit is put
                                    // back; the effect on the slot's list is decided by
                                    // PushRecentlyChanged.
                                    Int16 originalChangedMax = s.RecentlyChangedMax;
                                    s.RecentlyChangedMax = 0;
                                    s.PushRecentlyChanged(new RecentlyChanged { CommandOpenParameter = "@" });
                                    s.RecentlyChangedMax = originalChangedMax;
                                }
                            }


                            // Only the devices without a matching slot take a free one.
                            var newDevices = syncDevices.Where(x => DeviceStatusMenus.FirstOrDefault(y => object.Equals(x.SerialNumber, y.Tag)) == null);
                            // Where is lazy and rereads slot Tags as each device is handled, so in
                            // the example C now takes the first free slot, B's old position, and a
                            // serial listed twice claims only one slot. When no slot is free the
                            // device is skipped.
                            foreach (var newly in newDevices)
                            {
                                var deviceMenuPlaceholder = DeviceStatusMenus.FirstOrDefault(x => x.Tag == null);
                                if (deviceMenuPlaceholder != null)
                                {
                                    deviceMenuPlaceholder.Text = newly.Name;
                                    deviceMenuPlaceholder.Tag = newly.SerialNumber;
                                    deviceMenuPlaceholder.IsVisible = true;

                                    var s = deviceMenuPlaceholder as IMenuStatus;
                                    if (s != null)
                                    {
                                        Int16 originalChangedMax = s.RecentlyChangedMax;
                                        s.RecentlyChangedMax = 0;
                                        s.PushRecentlyChanged(new RecentlyChanged { CommandOpenParameter = "@" });
                                        s.RecentlyChangedMax = originalChangedMax;
                                    }
                                }
                            }

                            bool isPaused = endPoint.IsPaused;
                            // Configure shows only with no devices; the device separator and
                            // open-folder item show with any device; pause and resume need at
                            // least one pair and follow the paused flag, so at most one of them is
                            // visible.
                            this.ConfigureDeviceMenu.IsVisible = syncDevices.Count() == 0;
                            this.DeviceStatusSeparator.IsVisible = syncDevices.Count() > 0;
                            this.OpenLocalFolderMenu.IsVisible = syncDevices.Count() > 0;
                            this.PauseMenu.IsVisible = totalSyncPairs > 0 && !isPaused;
                            this.ResumeMenu.IsVisible = totalSyncPairs > 0 && isPaused;
                        }
                    }
                    finally
                    {
                        Monitor.Exit(DeviceStatusMenus);
                    }
                }
            }
            catch (Exception e)
            {
                var location = this.GetType().Name + ": " + System.Reflection.MethodBase.GetCurrentMethod().ToString();
                WDLog.Logger.LogError(e.Message, location, e, 0);
            }
        }

        /// <summary>
        /// Returns at once to the service; the refresh runs on the thread pool, where UpdateMenu's
        /// TryEnter drops it if another refresh holds the list.
        /// </summary>
        public void OnDevicesChanged()
        {
            ThreadPool.QueueUserWorkItem(UpdateMenu);
        }

        public void OnSyncPairsChanged()
        {
            ThreadPool.QueueUserWorkItem(UpdateMenu);
        }

        /// <summary>
        /// state is the boxed uint from OnConflicts. Example: a count of 3 with automatic
        /// resolution off shows the item with text "3"; a count of 0, or automatic resolution on,
        /// hides it.
        /// </summary>
        void UpdateConflictMenu(object state)
        {
            try
            {
                uint newValue = (uint)state;
                using (VelroTorCommunicationEndpoint endPoint = VelroTorCommunicationEndpoint.GetInstance(this))
                {
                    UserPreferences preferences = endPoint.UserSettings;
                    this.ResolveConflictsMenu.Text = newValue.ToString();
                    this.ResolveConflictsMenu.IsVisible = !preferences.UseAutomaticConflictResolution && newValue > 0;
                }
            }
            catch (Exception e)
            {
                var location = this.GetType().Name + ": " + System.Reflection.MethodBase.GetCurrentMethod().ToString();
                WDLog.Logger.LogError(e.Message, location, e, 0);
            }        
        }

        public void OnConflicts(uint count)
        {
            ThreadPool.QueueUserWorkItem(UpdateConflictMenu, count);
        }

        /// <summary>
        /// Keep-alive callback from the service; no menu state depends on it.
        /// </summary>
        public void OnPing()
        {
        }

        /// <summary>
        /// Same shape as NotificationTearDown, but on a healthy channel it first unsubscribes
        /// through the current client before Close.
        /// </summary>
        void SyncEventsTearDown()
        {
            try
            {
                if (this.SyncEventsChannel != null)
                {
                    try
                    {
                        this.SyncEventsChannel.Faulted -= SyncEvents_Channel_Faulted;
                        if (this.SyncEventsChannel.State != System.ServiceModel.CommunicationState.Faulted)
                        {
                            if (this.SyncEventsClient != null)
                            {
                                this.SyncEventsClient.Unsubscribe(new UnsubscribeRequest());
                            }
                            this.SyncEventsChannel.Close(VelroTorCommunicationEndpoint.CloseTimeout);
                        }
                        else
                        {
                            this.SyncEventsChannel.Abort();
                        }
                    }
                    catch
                    {
                        this.SyncEventsChannel.Abort();
                    }
                }
            }
            catch (Exception e)
            {
                var location = this.GetType().Name + ": " + System.Reflection.MethodBase.GetCurrentMethod().ToString();
                WDLog.Logger.LogError(e.Message, location, e, 0);
            }        
        }


        /// <summary>
        /// Mirrors NotificationSetupCallbackClient for the sync-events service, subscribing with a
        /// plain SubscribeRequest.
        /// </summary>
        void SyncEventsSetupCallbackClient()
        {
            try
            {
                this.SyncEventsTearDown();
                Uri baseServiceAddress = ServiceEndpoint.GetAddress("velrotorservice");
                this.SyncEventsChannel = new DuplexChannelFactory<IVelroTor>(this, ServiceEndpoint.CreateBinding(true), new EndpointAddress(baseServiceAddress));
                this.SyncEventsChannel.Faulted += SyncEvents_Channel_Faulted;
                this.SyncEventsClient = this.SyncEventsChannel.CreateChannel();
                this.SyncEventsClient.Subscribe(new SubscribeRequest());
            }
            catch (Exception e)
            {
                var location = this.GetType().Name + ": " + System.Reflection.MethodBase.GetCurrentMethod().ToString();
                WDLog.Logger.LogError(e.Message, location, e, 0);
            }
        }

        /// <summary>
        /// Handle error event to recreate channel.  After
        /// the channel has faulted, you need to close the 
        /// channel (.Abort()) and create a new channel to
        /// connect to the server.  This method will handle the 
        /// connection for you.  
        /// </summary>
        public void SyncEvents_Channel_Faulted(object sender, EventArgs e)
        {
            Console.WriteLine("{0}: {1}", 
                DateTime.Now, "Channel_Faulted");
            // Blocks for the lock, unlike the ping, so a fault raised during a ping waits for that
            // ping to finish and then rebuilds.
            lock (syncEventsSyncRoot)
            {
                this.SyncEventsSetupCallbackClient();
            }
        }

        /// <summary>
        /// Like NotificationPing, but a successful ping also queues UpdateMenu, so the menu is
        /// refreshed from settings about every ten seconds while the link is up.
        /// </summary>
        private void SyncEventsPing()
        {
            if (Monitor.TryEnter(syncEventsSyncRoot))
            {
                try
                {
                    if (this.SyncEventsClient == null)
                    {
                        this.SyncEventsSetupCallbackClient();
                    }
                    Console.WriteLine("{0}: {1}", 
                        DateTime.Now, "Pinging");
                    this.SyncEventsClient.Ping(new PingRequest());
                    ThreadPool.QueueUserWorkItem(UpdateMenu);
                }
                catch (Exception e)
                {
                    var location = this.GetType().Name + ": " + System.Reflection.MethodBase.GetCurrentMethod().ToString();
                    WDLog.Logger.LogError(e.Message, location, null, 0);
                    this.SyncEventsSetupCallbackClient();
                }
                finally
                {
                    Monitor.Exit(syncEventsSyncRoot);
                }
            }
        }

        #endregion

        /// <summary>
        /// First full build, retried by UpdateMenuItemsCallback until it completes. Unlike
        /// UpdateMenu it adds open-folder children to the existing list instead of replacing it,
        /// and it turns the settings item on. ServiceAvailable is set only after the endpoint block
        /// finishes without throwing.
        /// </summary>
        private void UpdateMenuItems()
        {
            try
            {
                using (VelroTorCommunicationEndpoint endPoint = VelroTorCommunicationEndpoint.GetInstance(this))
                {
                    bool isPaused = endPoint.IsPaused;
                    UserPreferences preferences = endPoint.UserSettings;
                    var syncDevices = preferences.SyncDevices;
                    this.ConfigureDeviceMenu.IsVisible =
                        syncDevices.Count() == 0;
                    int totalSyncPairs = syncDevices.Sum(x => x.SyncPairs.Count());
                    this.OpenLocalFolderMenu.IsVisible = syncDevices.Count() > 0;
                    if (totalSyncPairs == 1)
                    {
                        OpenLocalFolderMenu.CommandParameter = syncDevices.First().SyncPairs.First().LocalDisplayPath;
                    }
                    else if (totalSyncPairs > 1)
                    {
                        foreach (var device in syncDevices)
                        {
                            foreach (var syncPair in device.SyncPairs.Select(x => x.LocalDisplayPath))
                            {
                                this.OpenLocalFolderMenu.Children.Add(new MenuOption(syncPair, null, null) { Command = OpenLocalFolderCommand, CommandParameter = syncPair});
                            }
                        }
                    }
                    this.SettingsMenu.IsVisible = true; 
                    this.PauseMenu.IsVisible = totalSyncPairs > 0 && !isPaused;
                    this.ResumeMenu.IsVisible = totalSyncPairs > 0 && isPaused;
                    // Slot assignment is left to UpdateMenu on a pool thread, which skips the work
                    // if another refresh holds the list.
                    ThreadPool.QueueUserWorkItem(UpdateMenu);

                    this.DeviceStatusSeparator.IsVisible = syncDevices.Count() > 0;
                    
                }
                ServiceAvailable = true;
            }
            catch (FaultException<VelroTorFault> faultException)
            {
                var location = this.GetType().Name + ": " + System.Reflection.MethodBase.GetCurrentMethod().ToString();
                WDLog.Logger.LogError(faultException.Message, location, faultException, 0);
            }
            catch (Exception e)
            {
                var location = this.GetType().Name + ": " + System.Reflection.MethodBase.GetCurrentMethod().ToString();
                WDLog.Logger.LogError(e.Message, location, e, 0);
            }        
        }

        /// <summary>
        /// WaitOne returns false on each five-second timeout and true once Shutdown is set, which
        /// ends the loop. Each pass retries the first build while the service has not been reached,
        /// and copies the static update flag onto the update item.
        /// </summary>
        private void UpdateMenuItemsCallback(object state)
        {
            try
            {
                while (!Shutdown.WaitOne(5000))
                {
                    if (!ServiceAvailable)
                    {
                        UpdateMenuItems();
                    }
                    SoftwareUpdateMenu.IsVisible = SoftwareUpdate.IsUpdateAvailable;
                }
            }
            catch (Exception e)
            {
                var location = this.GetType().Name + ": " + System.Reflection.MethodBase.GetCurrentMethod().ToString();
                WDLog.Logger.LogError(e.Message, location, e, 0);
            }
        }

        #region Menu Worker Functions 
        string LookupString(string key)
        {
            // Uses the same second argument as the constructor's AppName lookup.
            return LocaleMgr.Instance.LookupString(key, "VelroTor");
        }

        protected RelayCommand<string> openCommand;
        /// <summary>
        /// Created on first read and cached. The action runs on the UI dispatcher and tries the
        /// open verb first, then openas if that throws; a second failure is only written to
        /// standard error.
        /// </summary>
        public RelayCommand<string> OpenCommand
        {
            get
            {
                if (this.openCommand == null)
                {
                    this.openCommand = new RelayCommand<string>((param) =>
                      ObservableObject.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                      {
                          try
                          {
                              StartShell(param, "open");
                          }
                          catch
                          {
                              try
                              {
                                  StartShell(param, "openas");
                              }
                              catch (Exception e)
                              {
                                  Console.Error.WriteLine(e.Message);
                              }
                          }

                      })));
                }
                return this.openCommand;
            }
        }

        protected RelayCommand<string> shareCommand;
        /// <summary>
        /// Starts the helper UI from the App folder beside this assembly with -share and the quoted
        /// path; e.g. C:\Sync\a.txt gives arguments -share "C:\Sync\a.txt". Runs on the invoking
        /// thread and logs failures.
        /// </summary>
        public RelayCommand<string> ShareCommand
        {
            get
            {
                if (this.shareCommand == null)
                {
                    this.shareCommand = new RelayCommand<string>((param) =>
                    {
                        try
                        {
                            Assembly thisExe = Assembly.GetExecutingAssembly();
                            string workingDirectoryPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(thisExe.Location), "App");
                            ProcessStartInfo procStartInfo =
                                new ProcessStartInfo(System.IO.Path.Combine(workingDirectoryPath, "WDSyncUI.exe"), @"-share """ + param + '\"') { UseShellExecute = true, WorkingDirectory = workingDirectoryPath, CreateNoWindow = true };
                            Process.Start(procStartInfo);
                        }
                        catch (Exception e)
                        {
                            WDLog.Logger.LogError(e.Message, this.GetType().Name + ": ShareCommand", e, 0);
                        }
                    });            
                }

                return shareCommand;
            }
        }

        /// <summary>
        /// Each command from here on is created on first read and cached in its protected field.
        /// The configure, settings and status-viewer actions are posted to the UI dispatcher; the
        /// rest run on the invoking thread.
        /// </summary>
        protected ICommand resolveConflictsCommand;
        public virtual ICommand ResolveConflictsCommand
        {
            get
            {
                if (this.resolveConflictsCommand == null)
                {
                    this.resolveConflictsCommand = new RelayCommand<string>((param) =>
                       {
                           this.OnResolveConflicts();
                       });
                }
                return this.resolveConflictsCommand;
            }
        }

        protected ICommand configureDeviceCommand;
        public virtual ICommand ConfigureDeviceCommand
        {
            get
            {
                if (this.configureDeviceCommand == null)
                {
                    this.configureDeviceCommand = new RelayCommand<string>((param) =>
                       {
                           ObservableObject.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                           {
                               this.OnConfigure();
                           }));
                       });
                }
                return this.configureDeviceCommand;
            }
        }

        protected ICommand pauseCommand;
        public virtual ICommand PauseCommand
        {
            get
            {
                if (this.pauseCommand == null)
                {
                    this.pauseCommand = new RelayCommand<string>((param) =>
                       {
                           this.OnPauseSyncing();
                       });
                }
                return this.pauseCommand;
            }
        }

        protected ICommand resumeCommand;
        public virtual ICommand ResumeCommand
        {
            get
            {
                if (this.resumeCommand == null)
                {
                    this.resumeCommand = new RelayCommand<string>((param) =>
                       {
                           this.OnResumeSyncing();
                       });
                }
                return this.resumeCommand;
            }
        }

        protected ICommand viewHelpCommand;
        public virtual ICommand ViewHelpCommand
        {
            get
            {
                if (this.viewHelpCommand == null)
                {
                    this.viewHelpCommand = new RelayCommand<string>((param) =>
                       {
                           this.OnViewOnlineLearningCenter();
                       });
                }
                return this.viewHelpCommand;
            }
        }

        protected ICommand updatePluginCommand;
        public virtual ICommand UpdatePluginCommand
        {
            get
            {
                if (this.updatePluginCommand == null)
                {
                    this.updatePluginCommand = new RelayCommand<string>((param) =>
                       {
                           this.OnUpdateSoftware();
                       });
                }
                return this.updatePluginCommand;
            }
        }

        protected RelayCommand<string> openLocalFolderCommand;
        public virtual RelayCommand<string> OpenLocalFolderCommand
        {
            get
            {
                if (this.openLocalFolderCommand == null)
                {
                    this.openLocalFolderCommand = new RelayCommand<string>((param) =>
                       {
                           this.OnOpenFolder(param);
                       });
                }
                return this.openLocalFolderCommand;
            }
        }

        protected ICommand settingsCommand;
        public virtual ICommand SettingsCommand
        {
            get
            {
                if (this.settingsCommand == null)
                {
                    // Uses the non-generic RelayCommand, unlike the other commands here.
                    this.settingsCommand = new RelayCommand((param) =>
                       {
                           ObservableObject.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() => 
                           {
                               this.OnChangeSettings();
                           }));
                       });
                }

                return this.settingsCommand;
            }
        }

        protected ICommand statusViewerCommand;
        public virtual ICommand StatusViewerCommand
        {
            get
            {
                if (this.statusViewerCommand == null)
                {
                    this.statusViewerCommand = new RelayCommand((param) =>
                        {
                            ObservableObject.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                            {
                                // Dispatched because OnStatusViewer shows a modal window, which
                                // has to be created on the UI thread.
                                this.OnStatusViewer();
                            }));
                        });
                }

                return this.statusViewerCommand;
            }
        }
        #endregion

        #region IWDMenu
        public string AppName { get; private set; }

        /// <summary>
        /// Made once in the constructor; afterwards only their properties change.
        /// </summary>
        readonly IMenuOption ConfigureDeviceMenu, OpenLocalFolderMenu, PauseMenu, ResumeMenu, ResolveConflictsMenu, SettingsMenu, SoftwareUpdateMenu, HelpMenu;
        /// <summary>
        /// Also serves as the lock object for UpdateMenu and the notification handler.
        /// </summary>
        readonly List<IMenuStatus> DeviceStatusMenus;
        readonly IMenuItem DeviceStatusSeparator;
        /// <summary>
        /// Built anew on each read, in display order: configure, open folder, pause, resume,
        /// resolve conflicts, a new separator instance, the ten device slots, the device separator,
        /// settings, update and help. Hidden items are returned too.
        /// </summary>
        public IEnumerable<IMenuItem> MenuItems
        {
            get
            {
                IEnumerable<IMenuItem> menus = Enumerable.Empty<IMenuItem>();
                IEnumerable<IMenuItem> newMenus = menus.Concat(new IMenuItem[]{
                                                            this.ConfigureDeviceMenu, this.OpenLocalFolderMenu, this.PauseMenu, this.ResumeMenu, this.ResolveConflictsMenu, new MenuSeparator()
                                                    }).Concat(this.DeviceStatusMenus);
                return newMenus.Concat(new IMenuItem[]
                                            { 
                                                 this.DeviceStatusSeparator, 
                                                 this.SettingsMenu, 
                                                 this.SoftwareUpdateMenu,
                                                 this.HelpMenu 
                                            });
            }
        }

        /// <summary>
        /// Opens the first sync pair of the first device that the shell accepts. The inner break
        /// stops after one successful open, and a failing pair is logged before the next is tried;
        /// the outer break then ends the device loop. Example: first device with pairs P1 (fails)
        /// and P2 opens P2; a first device with no pairs opens nothing. Later devices are reached
        /// only if reading a device's pairs throws.
        /// </summary>
        public void DoDefaultAction()
        {
            try
            {
                using (VelroTorCommunicationEndpoint endPoint = VelroTorCommunicationEndpoint.GetInstance(this))
                {
                    try
                    {
                        UserPreferences preferences = endPoint.UserSettings;
                        var syncDevices = preferences.SyncDevices;

                        foreach (VelroTorDevice device in syncDevices)
                        {
                            try
                            {
                                var syncPairs = device.SyncPairs;
                                foreach (SyncPair pair in syncPairs)
                                {
                                    try
                                    {
                                        StartShell(pair.LocalDisplayPath, "open");
                                        break;
                                    }
                                    catch(Exception e)
                                    {
                                        WDLog.Logger.LogError(e.Message, "FenbeNex.VelroTorContextMenu.DoDefaultAction - Start sync pair", null, 0);
                                    }
                                }
                                break;
                            }
                            catch (Exception e)
                            {
                                WDLog.Logger.LogError(e.Message, "FenbeNex.VelroTorContextMenu.DoDefaultAction - foreach syncDevices", null, 0);
                            }
                        }
                    }
                    catch (FaultException<VelroTorFault> faultException)
                    {
                        WDLog.Logger.LogError(faultException.Message, "FenbeNex.VelroTorContextMenu.DoDefaultAction - FaultException", null, 0);
                    }
                    catch (Exception e)
                    {
                        WDLog.Logger.LogError(e.Message, "FenbeNex.VelroTorContextMenu.DoDefaultAction - Get settings and sync devices", null, 0);
                    }
                }
            }
            catch (Exception e)
            {
                WDLog.Logger.LogError(e.Message, "FenbeNex.VelroTorContextMenu.DoDefaultAction", null, 0);
            }
        }

        public AutoResetEvent MenuChanged
        {
            // Always null.
            get { return null; }
        }

        public string LaunchCommandArgument
        {
            // Fixed argument string exposed through IWDMenu.
            get { return "-launchsyncdefault"; }
        }

		/// <summary>
		/// Opens the given path through the shell; failures are logged.
		/// </summary>
		private void OnOpenFolder(string folderPath)
		{
			try
			{
				StartShell(folderPath, "open");
			}
			catch (Exception e)
			{
				var location = this.GetType().Name + ": " + System.Reflection.MethodBase.GetCurrentMethod().ToString();
				WDLog.Logger.LogError(e.Message, location, e, 0);
			}
		}

		/// <summary>
		/// The finally re-reads the paused flag even when Pause throws, so the two items follow the
		/// service's actual state; if that read throws as well, the outer catches log it.
		/// </summary>
		private void OnPauseSyncing()
		{
			try
			{
				using (VelroTorCommunicationEndpoint endPoint = VelroTorCommunicationEndpoint.GetInstance(this))
				{
					try
					{
						endPoint.Pause();
						WDLog.Logger.Log("Paused Sync.", "", null, 0);
					}
					finally
					{
						bool isPaused = endPoint.IsPaused;
						this.PauseMenu.IsVisible = !isPaused;
						this.ResumeMenu.IsVisible = isPaused;
					}
				}
			}
			catch (FaultException<VelroTorFault> faultException)
			{
				var location = this.GetType().Name + ": " + System.Reflection.MethodBase.GetCurrentMethod().ToString();
				WDLog.Logger.LogError(faultException.Message, location, faultException, 0);
			}
			catch (Exception e)
			{
				var location = this.GetType().Name + ": " + System.Reflection.MethodBase.GetCurrentMethod().ToString();
				WDLog.Logger.LogError(e.Message, location, e, 0);
			}
		}

		/// <summary>
		/// Mirror of OnPauseSyncing, calling Resume and setting the same two items.
		/// </summary>
		private void OnResumeSyncing()
		{
			try
			{
				using (VelroTorCommunicationEndpoint endPoint = VelroTorCommunicationEndpoint.GetInstance(this))
				{
					try
					{
						endPoint.Resume();
						WDLog.Logger.Log("Resumed Sync.", "", null, 0);
					}
					finally
					{
						bool isPaused = endPoint.IsPaused;
						this.PauseMenu.IsVisible = !isPaused;
						this.ResumeMenu.IsVisible = isPaused;
					}
				}
			}
			catch (FaultException<VelroTorFault> faultException)
			{
				var location = this.GetType().Name + ": " + System.Reflection.MethodBase.GetCurrentMethod().ToString();
				WDLog.Logger.LogError(faultException.Message, location, faultException, 0);
			}
			catch (Exception e)
			{
				var location = this.GetType().Name + ": " + System.Reflection.MethodBase.GetCurrentMethod().ToString();
				WDLog.Logger.LogError(e.Message, location, e, 0);
			}
		}

		/// <summary>
		/// Starts the helper UI with -conflicts from the App folder beside this assembly; the
		/// process is not waited on.
		/// </summary>
		private void OnResolveConflicts()
		{
			try
			{
                Assembly thisExe = Assembly.GetExecutingAssembly();
                string workingDirectoryPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(thisExe.Location), "App");
                ProcessStartInfo procStartInfo =
                    new ProcessStartInfo(System.IO.Path.Combine(workingDirectoryPath, "WDSyncUI.exe"), "-conflicts") { UseShellExecute = true, WorkingDirectory = workingDirectoryPath, CreateNoWindow = true };
                Process p = new Process() { StartInfo = procStartInfo };
                p.Start();
				
			}
			catch (Exception e)
			{
				var location = this.GetType().Name + ": " + System.Reflection.MethodBase.GetCurrentMethod().ToString();
				WDLog.Logger.LogError(e.Message, location, e, 0);
			}
		}

        /// <summary>
        /// Clears the static flag before showing the dialog, so the polling loop hides the update
        /// item on its next pass.
        /// </summary>
        private void OnUpdateSoftware()
        {
            SoftwareUpdate.IsUpdateAvailable = false;
            UpdateMgr.Instance.PresentUpdateDialog(LocaleMgr.Instance.LookupString("MAIN_win", "VelroTor"), SoftwareUpdate.SoftwareID, SoftwareUpdate.ProductVersion);
        }

        /// <summary>
        /// Starts the helper UI with -configure, in the same way as OnResolveConflicts.
        /// </summary>
        private void OnConfigure()
        {
            try
            {
                Assembly thisExe = Assembly.GetExecutingAssembly();
                string workingDirectoryPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(thisExe.Location), "App");
                ProcessStartInfo procStartInfo =
                    new ProcessStartInfo(System.IO.Path.Combine(workingDirectoryPath, "WDSyncUI.exe"), "-configure") { UseShellExecute = true, WorkingDirectory = workingDirectoryPath, CreateNoWindow = true };
                Process p = new Process() { StartInfo = procStartInfo };
                p.Start();
            }
            catch (Exception e)
            {
                var location = this.GetType().Name + ": " + System.Reflection.MethodBase.GetCurrentMethod().ToString();
                WDLog.Logger.LogError(e.Message, location, e, 0);
            }
        }

        /// <summary>
        /// Starts the helper UI with -preferences, in the same way as OnResolveConflicts.
        /// </summary>
        private void OnChangeSettings()
        {
            try
            {
                Assembly thisExe = Assembly.GetExecutingAssembly();
                string workingDirectoryPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(thisExe.Location), "App");
                ProcessStartInfo procStartInfo =
                    new ProcessStartInfo(System.IO.Path.Combine(workingDirectoryPath, "WDSyncUI.exe"), "-preferences") { UseShellExecute = true, WorkingDirectory = workingDirectoryPath, CreateNoWindow = true };
                Process p = new Process() { StartInfo = procStartInfo };
                p.Start();
            }
            catch (Exception e)
            {
                var location = this.GetType().Name + ": " + System.Reflection.MethodBase.GetCurrentMethod().ToString();
                WDLog.Logger.LogError(e.Message, location, e, 0);
            }
        }

        private void OnViewOnlineLearningCenter()
        {
            // Builds a local HTML path from the common locale folder, a fixed subfolder and the
            // current culture folder, so the page is opened as a file.
            var onlinelearningCenter = System.IO.Path.Combine(LocaleMgr.Instance.CommonLocaleFolder, "WD Sync", LocaleMgr.Instance.CultureFolder, "WDSyncLearningCenter.html");

            LaunchBrowser(onlinelearningCenter, null);
        }

        /// <summary>
        /// ShowDialog blocks until the window closes, and statusViewer is non-null only during that
        /// time; a call that arrives meanwhile through the dispatcher activates and focuses the
        /// open window instead of making another.
        /// </summary>
        public void OnStatusViewer()
        {
            if (this.statusViewer == null)
            {
                statusViewer = new StatusViewer();
                statusViewer.ShowDialog();
                statusViewer = null;
            }
            else
            {
                statusViewer.Activate();
                statusViewer.Focus();
            }
        }

        #region Web Helpers
        /// <summary>
        /// Opens a folder, file or URL with the shell verb on Windows; elsewhere with xdg-open,
        /// since Mono's shell execute hands none of these to the desktop's program.
        /// </summary>
        private static void StartShell(string path, string verb)
        {
            // Only the NT-family platform uses shell execute with a verb; every other platform
            // goes through xdg-open, where the verb is ignored.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                Process.Start(new ProcessStartInfo(path) { UseShellExecute = true, Verb = verb });
            }
            else
            {
                // The path is quoted so spaces stay within one argument.
                Process.Start(new ProcessStartInfo("xdg-open", "\"" + path + "\"") { UseShellExecute = false });
            }
        }

        /// <summary>
        /// Reads the default value of HKCR\HTTP\shell\open\command and returns the text between its
        /// first pair of quotes. Example: "C:\B\b.exe" -1 "%1" splits on quotes into "",
        /// C:\B\b.exe, -1, %1, "", and parts[1] is the program. A missing key or value, or a
        /// command with no quotes, gives the empty string.
        /// </summary>
        private static string GetDefaultBrowser()
        {
            string browser = string.Empty;
            string key = @"HTTP\shell\open\command";
            using (Microsoft.Win32.RegistryKey registry = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(key, false))
            {
                string command = registry == null ? null : registry.GetValue(null, null) as string;
                string[] parts = command == null ? new string[0] : command.Split('"');
                if (parts.Length > 1)
                {
                    browser = parts[1];
                }
            }
            return browser;
        }

        private static void LaunchBrowser(string url, string tag)
        {
            string browser = GetDefaultBrowser();
            if (!string.IsNullOrEmpty(browser))
            {
                url += tag;
                url = url.Replace(@"\", @"/");
                if (!url.ToLower().StartsWith(@"http"))
                {
                    url = @"file:///" + url;
                }
                url = string.Format("\"{0}\"", url);
                try
                {
                    Process p = new Process();
                    p.StartInfo.FileName = browser;
                    p.StartInfo.Arguments = url;
                    p.Start();
                }
                catch
                {
                }
            }
        }
        #endregion

		#endregion
		#region IDisposable Members
		/// <summary>
		/// Perform cleanup operations on timers,
		/// shutdown handles, and anything else
		/// required when the context menu
		/// is no longer needed.
		/// </summary>
		public void Dispose()
		{
			string identifier = string.Format("shutdown-{0}", ServiceEndpoint.UserId);
			// Example: a user id of 1-2_3 gives shutdown-1-2_3, and removing non-word characters
			// and underscores leaves shutdown123 as the per-user event name.
			string eventId = Regex.Replace(identifier, @"\W|_", "");
			// Opens or creates the named system event and sets it; being auto-reset, it releases
			// one waiting thread, or stays signaled until one waits.
			EventWaitHandle shutdown = new EventWaitHandle(false, EventResetMode.AutoReset, eventId);
			shutdown.Set();
			// Ends the polling loop queued by the constructor on its next wait.
			this.Shutdown.Set();
			if (NotificationTimer != null)
			{
				// The empty using block only disposes the timer, so no further ticks are
				// scheduled; a tick already running may still be in progress.
				using (NotificationTimer)
				{
				}
				NotificationTimer = null;
			}
			// Each link is torn down after its timer is disposed and under its ping's lock, so a
			// running ping does not reconnect it after the teardown.
			lock (notificationSyncRoot)
			{
				NotificationTearDown();
			}
			if (SyncEventsTimer != null)
			{
				using (SyncEventsTimer)
				{
				}
				SyncEventsTimer = null;
			}

			lock (syncEventsSyncRoot)
			{
				SyncEventsTearDown();
			}
			if ( this.softwareUpdate != null)
			{
				// Disposed last, after both links are torn down.
				this.softwareUpdate.Dispose();
			}
		}
		#endregion
	}
}
