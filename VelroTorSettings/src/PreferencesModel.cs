/*
 * Runs the settings window: it loads the user's sync devices and their folder pairs from the
 * background sync service, lets the user add or remove devices and pairs, browse a device's shares
 * for remote folders, and list and restore deleted or earlier versions of files and folders. Most
 * service calls open a short-lived endpoint. The static NoService flag is cleared when an endpoint
 * opens and set when EndpointNotFoundException is caught, which makes UIVisibility Collapsed and
 * makes the 30-second timer retry SetUp. Devices holds the real devices first, then a null entry
 * and the add and remove menu entries, and ConfiguredDevices depends on that layout. Restores go
 * through a duplex RestoreClient whose callbacks update the progress properties and close a modal
 * progress window, while command handlers run under a lock on this instance.
 */
namespace VelroTorSettings
{
    using VelroTorConfiguration;
    using VelroTorConfiguration.VelroTorService;
    using VelroTorDataContracts.DeviceInfo;
    using VelroTorDataContracts.SyncInfo;
    using VelroTorSettings.RestoreService;
    using Microsoft.Win32;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Security.Principal;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media.Imaging;
    using System.Windows.Threading;
    using WDLocale;
    using WDLog;
    using WDSyncDataContracts;
    using WDUtilities;
    using WDUtilities.Converters;

    /// <summary>
    /// View model for the settings window. Most members reach the sync service through a
    /// short-lived VelroTorCommunicationEndpoint per call, and they run on both the UI thread and
    /// thread-pool threads. UI-bound collections are only changed inside Dispatcher.Invoke.
    /// </summary>
    internal class PreferencesModel : INotifyPropertyChanged, IRestoreCallback, IDisposable
    {
        /// <summary>
        /// Order matters here: the logging delegates are assigned before the exception handler that
        /// calls LogError, and the four collections exist before SetUp adds to Devices. NoService
        /// starts true, so SetUp returns before adding the menu entries unless GetUserPreferences
        /// manages to open an endpoint, which clears it. The static Dispatcher must already be
        /// assigned, because SetUp calls Dispatcher.Invoke without a null check.
        /// </summary>
        public PreferencesModel()
        {
            // LogMessage and LogError are settable delegates, and every catch block in the class
            // logs through them; these defaults forward to Log with MainWindow.
            LogMessage = DoLogMessage;
            LogError = DoLogError;

            // Faulted tasks that nobody waits on are marked observed here, and each inner
            // exception is logged. The restore calls started with FromAsync are never awaited, so
            // their faults surface only through this handler, which Dispose removes.
            _unobservedTaskException = (sender, eventArgs) =>
            {
                eventArgs.SetObserved();
                eventArgs.Exception.Handle((ex) =>
                {
                    LogError(ex.Message, "PreferencesModel.UnobservedTaskException", ex);
                    // Returning true for every inner exception keeps AggregateException.Handle
                    // from throwing a new AggregateException with the ones left unhandled.
                    return true;
                });
            };
            // TaskScheduler.UnobservedTaskException is a static event, so this subscription keeps
            // the model reachable until Dispose removes the handler.
            TaskScheduler.UnobservedTaskException += _unobservedTaskException;

            // These collections are created once and filled or cleared in place by SetUp,
            // AddSyncDevice, SetSyncPairs and the history code, so bindings keep seeing the same
            // objects.
            Devices = new SortableObservableCollection<SyncPairDevice>();
            SyncPairs = new SortableObservableCollection<SyncPair>();
            VersionHistoryList = new SortableObservableCollection<HistoryInfo>();
            DeleteHistoryList = new SortableObservableCollection<HistoryInfo>();
            
            NoService = true;
            SetUp();
        }

        /// <summary>
        /// Wraps a single device and stores it straight into _selectedDevice, which bypasses the
        /// SelectedDevice setter, so no sync pairs are fetched. The collections, logging delegates,
        /// exception handler and timer that the parameterless constructor sets up are not created
        /// here.
        /// </summary>
        public PreferencesModel(VelroTorDevice device)
        {
            var device4Sync = new SyncPairDevice();
            device4Sync.Device = device;

            _selectedDevice = device4Sync;
        }

        #region IDisposable
        /// <summary>
        /// Created by SetUp on its first run and fired every 30 seconds to run OnTimer on a
        /// thread-pool thread. Null means no timer has been created yet or Dispose has released it.
        /// </summary>
        protected System.Threading.Timer _updateTimer;
        private EventHandler<UnobservedTaskExceptionEventArgs> _unobservedTaskException;

        /// <summary>
        /// Unhooks the static exception handler and disposes the timer. The using block with an
        /// empty body is what calls Dispose on the timer. Nulling the field lets SetUp's null check
        /// create a new timer if SetUp runs again.
        /// </summary>
        public void Dispose()
        {
            TaskScheduler.UnobservedTaskException -= _unobservedTaskException;
            if (null != _updateTimer)
            {
                using (_updateTimer) { }
                _updateTimer = null;
            }
        }
        #endregion

        #region SetUp
        /// <summary>
        /// Pseudo-entries appended to Devices after the real devices; they carry only Text and a
        /// command and no Device. OnAddDevice and OnRemoveDevice recognise a selection of them by
        /// comparing Command with AddDeviceCommand or RemoveDeviceCommand.
        /// </summary>
        private SyncPairDevice AddDeviceMenu;
        private SyncPairDevice RemoveDeviceMenu;

        /// <summary>
        /// Builds the device list on the UI thread through Dispatcher.Invoke, which runs the
        /// delegate inline when already on that thread and otherwise blocks the calling timer
        /// thread until it finishes. It is called by the constructor and by CheckService while
        /// NoService is true, so it can run more than once; the timer null check keeps that to one
        /// timer. A failure to load preferences is logged and does not stop the timer from being
        /// created, so the retry loop still starts.
        /// </summary>
        private void SetUp()
        {
            Dispatcher.Invoke(new Action(() =>
            {
                try
                {
                    // GetUserPreferences sets the static NoService flag as a side effect, and the
                    // early return further down depends on the value it leaves.
                    UserPreferences = GetUserPreferences();
                    if (null != UserPreferences)
                    {
                        WD2goAccount = UserPreferences.WD2goEmail;
                        WD2goAccessed = UserPreferences.WD2goAccessed;

                        // Each user device becomes an entry whose command is ShowSyncPairsCommand.
                        // A failure for one device is logged and the remaining devices are still
                        // added.
                        foreach (var userDevice in UserPreferences.SyncDevices)
                        {
                            try
                            {
                                var device = new SyncPairDevice();
                                device.Device = userDevice;
                                device.Text = device.Device.Name;
                                device.Command = ShowSyncPairsCommand;
                                Devices.Add(device);
                            }
                            catch (Exception ex)
                            {
                                string location = string.Format("{0}: {1}", GetType().Name, MethodInfo.GetCurrentMethod());
                                LogError(ex.Message, location, ex);
                            }
                        }
                    }
                }
                catch (FaultException<VelroTorFault> ex)
                {
                    string location = string.Format("{0}: {1}", GetType().Name, MethodInfo.GetCurrentMethod());
                    LogError(ex.Message, location, ex);
                }
                catch (Exception ex)
                {
                    string location = string.Format("{0}: {1}", GetType().Name, MethodInfo.GetCurrentMethod());
                    LogError(ex.Message, location, ex);
                }

                try
                {
                    if (null == _updateTimer)
                    {
                        // The Timer(TimerCallback) constructor leaves both the due time and the
                        // period infinite, so nothing fires until Change arms it. The first tick
                        // comes 30 seconds after SetUp and then every 30 seconds after that.
                        _updateTimer = new System.Threading.Timer((x) =>
                        {
                            OnTimer();
                        });

                        _updateTimer.Change(new TimeSpan(0, 0, 30), new TimeSpan(0, 0, 30));
                    }
                }
                catch { }

                // Without a service the list gets no trailing entries and no device is selected;
                // CheckService calls SetUp again on later ticks until a connection succeeds.
                if (NoService)
                {
                    return;
                }

                // At this point Devices holds only real devices. A non-empty list selects the
                // first one, and the SelectedDevice setter then loads and shows its sync pairs. An
                // empty list switches the window to the add-device prompt instead.
                var showAddDevice = true;
                if (0 < Devices.Count)
                {
                    showAddDevice = false;
                    SelectedDevice = Devices[0];
                }
                ShowAddDeviceOption(showAddDevice);

                // The null entry and the two menu entries must stay the last three items.
                // ConfiguredDevices subtracts 3 from Count, AddSyncDevice inserts new devices at
                // index 0 to keep them ahead of these entries, and DoRemoveDevice takes Devices[0]
                // as a real device.
                Devices.Add(null);
                AddDeviceMenu = new SyncPairDevice();
                AddDeviceMenu.Command = AddDeviceCommand;
                AddDeviceMenu.Text = LocaleMgr.Instance.LookupString("SYNC_PAIRS_ADD_DEVICE_mnu", "VelroTor");
                Devices.Add(AddDeviceMenu);

                RemoveDeviceMenu = new SyncPairDevice();
                RemoveDeviceMenu.Command = RemoveDeviceCommand;
                RemoveDeviceMenu.Text = LocaleMgr.Instance.LookupString("SYNC_PAIRS_REMOVE_DEVICE_mnu", "VelroTor");
                Devices.Add(RemoveDeviceMenu);
            }));
        }

        /// <summary>
        /// Runs on each timer tick. When the previous state was NoService it retries SetUp. If the
        /// flag differs from its value at entry, a UIVisibility change is raised on the UI thread
        /// so that bindings re-read the static property. An exception from SetUp is swallowed, and
        /// the comparison still runs.
        /// </summary>
        private void CheckService()
        {
            bool prevService = NoService;
            try
            {
                if (NoService)
                {
                    SetUp();
                }
            }
            catch { }

            if (prevService != NoService)
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    OnPropertyChanged("UIVisibility");
                }));
            }
        }
        #endregion

        #region PropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copies the delegate to a local before the null check, so a handler removed on another
        /// thread between the check and the call cannot cause a null invocation. Handlers run on
        /// the calling thread, which for some calls in this class is a thread-pool thread.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #region Main Window
        /// <summary>
        /// Static and assigned from outside. SetUp, AddSyncDevice, SetSyncPairs, DoRemoveDevice and
        /// CheckService marshal through it without a null check; ShowWaitCursor skips its work when
        /// it is null.
        /// </summary>
        internal static Dispatcher Dispatcher { get; set; }

        /// <summary>
        /// Owner passed to the message boxes and dialogs this model opens, and the window handed to
        /// Log with every message. It is assigned from outside.
        /// </summary>
        internal Window MainWindow
        {
            get
            {
                return _window;
            }
            set
            {
                _window = value;
            }
        }
        private Window _window;

        /// <summary>
        /// Shows the wait cursor and disables the window's content while work runs, and undoes both
        /// when wait is false. It marshals to the UI thread, so worker threads can call it. Content
        /// is cast to UIElement. Each caller pairs a true call with a false call placed in a
        /// finally block.
        /// </summary>
        private void ShowWaitCursor(bool wait)
        {
            if (null != Dispatcher)
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    if (null != MainWindow)
                    {
                        if (wait)
                        {
                            MainWindow.Cursor = Cursors.Wait;
                            ((UIElement)MainWindow.Content).IsEnabled = false;
                        }
                        else
                        {
                            MainWindow.Cursor = null;
                            ((UIElement)MainWindow.Content).IsEnabled = true;
                        }
                    }
                }));
            }
        }
        #endregion

        #region UI
        /// <summary>
        /// Static and derived only from NoService. It has no setter, so CheckService raises its
        /// change notification by name when the flag flips.
        /// </summary>
        public static Visibility UIVisibility
        {
            get
            {
                if (NoService)
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }
        #endregion

        #region Service Connection
        /// <summary>
        /// Shared by all instances through the static field. Most service calls set it false right
        /// after GetInstance returns an endpoint, and set it true on EndpointNotFoundException;
        /// other exceptions leave it unchanged.
        /// </summary>
        public static bool NoService
        {
            get
            {
                return _noService;
            }
            private set
            {
                _noService = value;
            }
        }
        private static bool _noService = false;

        /// <summary>
        /// Reads GlobalSettings through a fresh endpoint. It returns null and sets NoService when
        /// no endpoint is found, and lets any other exception propagate. IsFolderValid uses it to
        /// see the sync pairs of every device.
        /// </summary>
        private static GlobalPreferences GetGlobalPreferences()
        {
            GlobalPreferences globalPreferences = null;

            try
            {
                using (var comm = VelroTorCommunicationEndpoint.GetInstance())
                {
                    NoService = false;
                    globalPreferences = comm.GlobalSettings;
                }
            }
            catch (EndpointNotFoundException)
            {
                NoService = true;
            }

            return globalPreferences;
        }
        #endregion

        #region UserPreferences
        /// <summary>
        /// The working copy that the bound settings properties read and write. Edits stay local
        /// until OnApply sends the whole object. GetConfiguredFolders and DoAddDevice's worker
        /// replace it with a fresh copy from the service, which drops edits that have not been
        /// applied.
        /// </summary>
        protected UserPreferences UserPreferences { get; private set; }

        /// <summary>
        /// Same pattern as GetGlobalPreferences: on EndpointNotFoundException it returns null and
        /// sets NoService true, and any other exception reaches the caller.
        /// </summary>
        private static UserPreferences GetUserPreferences()
        {
            UserPreferences userPreferences = null;

            try
            {
                using (var comm = VelroTorCommunicationEndpoint.GetInstance())
                {
                    NoService = false;
                    userPreferences = comm.UserSettings;
                }
            }
            catch (EndpointNotFoundException)
            {
                NoService = true;
            }

            return userPreferences;
        }

        /// <summary>
        /// This setting and the next two read and write UserPreferences in memory only. Each setter
        /// also raises a notification named ApplyChanges. A value reaches the service only when
        /// ApplyCommand runs OnApply.
        /// </summary>
        public bool IncludeVelroTorInContextMenu
        {
            get
            {
                return UserPreferences.IncludeVelroTorInContextMenu;
            }
            set
            {
                UserPreferences.IncludeVelroTorInContextMenu = value;
                OnPropertyChanged("ApplyChanges");
                OnPropertyChanged("IncludeVelroTorInContextMenu");
            }
        }

        public bool UseLanSecure 
        {
            get
            {
                return UserPreferences.UseLanSecure;
            }
            set
            {
                UserPreferences.UseLanSecure = value;
                OnPropertyChanged("ApplyChanges");
                OnPropertyChanged("UseLanSecure");
            }
        }

        public bool ShowDesktopNotifications
        {
            get
            {
                return UserPreferences.ShowDesktopNotifications; 
            }
            set
            {
                UserPreferences.ShowDesktopNotifications = value;
                OnPropertyChanged("ApplyChanges");
                OnPropertyChanged("ShowDesktopNotifications");
            }
        }

        /// <summary>
        /// Sends the whole UserPreferences object through the UserSettings setter, including the
        /// WD2go fields and any toggled settings. Failures are logged; only
        /// EndpointNotFoundException also sets NoService.
        /// </summary>
        private void OnApply()
        {
            try
            {
                using (var comm = VelroTorCommunicationEndpoint.GetInstance())
                {
                    NoService = false;
                    comm.UserSettings = UserPreferences;
                }
            }
            catch (FaultException<VelroTorFault> ex)
            {
                string location = string.Format("{0}: {1}", GetType().Name, MethodInfo.GetCurrentMethod());
                LogError(ex.Message, location, ex);
            }
            catch (Exception ex)
            {
                string location = string.Format("{0}: {1}", GetType().Name, MethodInfo.GetCurrentMethod());
                LogError(ex.Message, location, ex);

                if (ex is EndpointNotFoundException)
                {
                    NoService = true;
                }
            }
        }
        #endregion

        #region WD2go
        /// <summary>
        /// Kept in a field and copied into UserPreferences on every set, so it goes out with the
        /// next OnApply. The getter reads the field, which SetUp and DoAddDevice's worker reload
        /// from fresh preferences.
        /// </summary>
        public bool WD2goAccessed 
        {
            get
            {
                return _wd2goAccessed;
            }
            set
            {
                _wd2goAccessed = value;
                UserPreferences.WD2goAccessed = _wd2goAccessed;
            }
        }
        private bool _wd2goAccessed;

        /// <summary>
        /// The getter reads UserPreferences directly. Setting an address that passes
        /// StringUtils.IsValidEmailAddress stores it and marks WD2go as accessed. A non-empty
        /// invalid value shows an error box and stores nothing. Null or empty is ignored and leaves
        /// the stored address unchanged.
        /// </summary>
        public string WD2goAccount
        {
            get
            {
                return UserPreferences.WD2goEmail;
            }
            set
            {
                if (StringUtils.IsValidEmailAddress(value))
                {
                    UserPreferences.WD2goEmail = value;
                    WD2goAccessed = true;
                }
                else if (!string.IsNullOrEmpty(value))
                {
                    MessageBox.Show(MainWindow, LocaleMgr.Instance.LookupString("ASSIST_WD2GO_INVALIDEMAIL_inf", "VelroTor"), LocaleMgr.Instance.LookupString("MAIN_win", "VelroTor"), MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Picks between two MirrormanHelper texts: the first only when WD2go has not been accessed
        /// and no account is stored, the second in every other case.
        /// </summary>
        public string WD2goRegistrationText
        {
            get
            {
                if (!WD2goAccessed && string.IsNullOrEmpty(WD2goAccount))
                {
                    return MirrormanHelper.CREATE_WD2GO_ACCT_BRIEF1_VAR_inf;
                }

                return MirrormanHelper.CREATE_WD2GO_ACCT_SUCCESS_02_VAR_inf;
            }
        }

        /// <summary>
        /// Collapsed when no device is configured or WD2go has already been accessed. OnCreateWD2go
        /// raises its change notification after every attempt.
        /// </summary>
        public Visibility CreateWD2goVisibility
        {
            get
            {
                return (0 == ConfiguredDevices || WD2goAccessed) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        /// <summary>
        /// Subscribes the configured devices to the stored WD2go account, using one endpoint for
        /// the whole loop. Entries without a Device or a User are skipped, which also passes over
        /// the null entry and the two menu entries. A device whose user has no UserID gets its user
        /// info fetched before subscribing.
        /// </summary>
        private void OnCreateWD2go()
        {
            if (string.IsNullOrEmpty(WD2goAccount) || 0 == ConfiguredDevices)
            {
                return;
            }

            // failures starts at ConfiguredDevices and grows by one per caught exception, so the
            // check at the end trips on the first failure of any kind. Example: with 2 configured
            // devices and one failed subscribe, failures becomes 3 and 2 < 3 resets the state;
            // with no failures it stays 2 and nothing is reset.
            var failures = ConfiguredDevices;

            try
            {
                using (var comm = VelroTorCommunicationEndpoint.GetInstance())
                {
                    NoService = false;

                    foreach (var device in Devices)
                    {
                        try
                        {
                            if (null == device || null == device.Device || null == device.Device.User)
                            {
                                continue;
                            }

                            if (null == device.Device.User || string.IsNullOrEmpty(device.Device.User.UserID))
                            {
                                device.Device.User = comm.GetUserInfo(device.Device);
                            }

                            comm.WD2goSubscribe(device.Device, WD2goAccount);
                        }
                        catch (FaultException<VelroTorFault> ex)
                        {
                            ++failures;
                            string location = string.Format("{0}: {1}", GetType().Name, MethodInfo.GetCurrentMethod());
                            LogError(ex.Message, location, ex);
                        }
                        catch (Exception ex)
                        {
                            ++failures;
                            string location = string.Format("{0}: {1}", GetType().Name, MethodInfo.GetCurrentMethod());
                            LogError(ex.Message, location, ex);
                        }
                    }
                }
            }
            catch (FaultException<VelroTorFault> ex)
            {
                ++failures;
                string location = string.Format("{0}: {1}", GetType().Name, MethodInfo.GetCurrentMethod());
                LogError(ex.Message, location, ex);
            }
            catch (Exception ex)
            {
                ++failures;
                string location = string.Format("{0}: {1}", GetType().Name, MethodInfo.GetCurrentMethod());
                LogError(ex.Message, location, ex);

                if (ex is EndpointNotFoundException)
                {
                    NoService = true;
                }
            }

            // Any failure, whether for one device or for the endpoint as a whole, sets
            // WD2goAccessed back to false, and CreateWD2goVisibility then shows the create option
            // again.
            if (ConfiguredDevices < failures)
            {
                //Something failed, but I don't know what
                WD2goAccount = string.Empty;
                WD2goAccessed = false;
            }

            OnPropertyChanged("CreateWD2goVisibility");
        }
        #endregion

        #region Devices
        /// <summary>
        /// Static list of serial numbers of devices reported as changed. It is shared by all
        /// instances, filled from outside through AddChangedDevice, and read and cleared by the
        /// timer's CheckChangedDevices.
        /// </summary>
        private static List<string> _changedDevices = new List<string>();

        /// <summary>
        /// Adds the serial number if it is not already listed; the add itself is made under a lock
        /// on the list. Any exception, such as one from a null device, is swallowed.
        /// </summary>
        public static void AddChangedDevice(VelroTorDevice device)
        {
            try
            {
                if (_changedDevices.Contains(device.SerialNumber))
                {
                    return;
                }

                lock (_changedDevices)
                {
                    _changedDevices.Add(device.SerialNumber);
                }
            }
            catch { }
        }

        /// <summary>
        /// Runs on each timer tick after UpdateDeviceInfo. If the selected device's serial is
        /// listed, its pairs are fetched again and the UI list is rebuilt. Then the whole list is
        /// cleared, including serials of devices that are not selected. When no real device is
        /// selected, the list is left untouched.
        /// </summary>
        private void CheckChangedDevices()
        {
            try
            {
                if (null != SelectedDevice && null != SelectedDevice.Device)
                {
                    foreach (var sn in _changedDevices)
                    {
                        if (sn == SelectedDevice.Device.SerialNumber)
                        {
                            GetSyncPairs();
                            SetSyncPairs();
                            LogMessage("Updated sync pairs for " + SelectedDevice.Device.Name, null);
                            break;
                        }
                    }

                    lock (_changedDevices)
                    {
                        _changedDevices.Clear();
                    }
                }
            }
            catch(Exception ex)
            {
                string location = string.Format("{0}: {1}", GetType().Name, MethodInfo.GetCurrentMethod());
                LogError(ex.Message, location, ex);
            }
        }

        /// <summary>
        /// DevicesVisibility and AddDeviceVisibility are set together, always opposite to each
        /// other, by ShowAddDeviceOption.
        /// </summary>
        public Visibility DevicesVisibility
        {
            get
            {
                return _devicesVisibility;
            }
            set
            {
                _devicesVisibility = value;
                OnPropertyChanged("DevicesVisibility");
            }
        }
        private Visibility _devicesVisibility;

        public Visibility AddDeviceVisibility
        {
            get
            {
                return _addDeviceVisibility;
            }
            set
            {
                _addDeviceVisibility = value;
                OnPropertyChanged("AddDeviceVisibility");
            }
        }
        private Visibility _addDeviceVisibility;

        public SortableObservableCollection<SyncPairDevice> Devices { get; private set; }
        /// <summary>
        /// Counts real devices by subtracting the null entry and the two menu entries that SetUp
        /// appends. Example: 2 devices give a Count of 5 and a result of 2, and the three trailing
        /// entries alone give 0. When those entries have not been added, as after SetUp returned
        /// early, 3 is still subtracted, with a floor of 0.
        /// </summary>
        public int ConfiguredDevices
        {
            get
            {
                if (null == Devices || Devices.Count <= 3)
                {
                    return 0;
                }

                return Devices.Count - 3;
            }
        }

        /// <summary>
        /// Setting a different reference raises the change, fetches the pairs from the service when
        /// the entry holds a real device, and always rebuilds SyncPairs, so selecting null or a
        /// menu entry empties the pair list. Setting the same reference does nothing. The setter is
        /// called from both the UI thread and worker threads.
        /// </summary>
        public SyncPairDevice SelectedDevice
        {
            get
            {
                return _selectedDevice;
            }

            set
            {
                if (value != _selectedDevice)
                {
                    _selectedDevice = value;
                    OnPropertyChanged("SelectedDevice");

                    if (null != _selectedDevice && null != _selectedDevice.Device)
                    {
                        GetSyncPairs();
                    }

                    SetSyncPairs();
                }
            }
        }
        private SyncPairDevice _selectedDevice;

        /// <summary>
        /// Refreshes each device's display text from the service on every timer tick.
        /// Monitor.TryEnter on Devices skips the whole refresh instead of waiting when another
        /// thread holds that lock, as AddSyncDevice and DoRemoveDevice do while changing the list,
        /// or when an earlier tick is still running. A paused service also skips it; that return
        /// passes through the finally, which releases the lock. Per-device errors are swallowed.
        /// </summary>
        protected void UpdateDeviceInfo()
        {
            try
            {
                if (Monitor.TryEnter(Devices))
                {
                    try
                    {
                        using (var comm = VelroTorCommunicationEndpoint.GetInstance())
                        {
                            if (comm.IsPaused)
                            {
                                return;
                            }

                            foreach (var device in Devices)
                            {
                                try
                                {
                                    if (device == null || device.Device == null || device.Device.User == null)
                                    {
                                        continue;
                                    }

                                    device.Text = comm.GetDeviceName(device.Device);
                                }
                                catch { }
                            }
                        }
                    }
                    finally
                    {
                        Monitor.Exit(Devices);
                    }
                }
            }
            catch (FaultException<VelroTorFault> ex)
            {
                string location = string.Format("{0}: {1}", GetType().Name, MethodInfo.GetCurrentMethod());
                LogError(ex.Message, location, ex);
            }
            catch (Exception ex)
            {
                string location = string.Format("{0}: {1}", GetType().Name, MethodInfo.GetCurrentMethod());
                LogError(ex.Message, location, ex);

                if (ex is EndpointNotFoundException)
                {
                    NoService = true;
                }
            }
        }

        /// <summary>
        /// Switches between the add-device prompt and the device list. true shows the prompt and
        /// hides the list, and SyncPairsDesc gets the matching localized text.
        /// </summary>
        private void ShowAddDeviceOption(bool show)
        {
            AddDeviceVisibility = (show ? Visibility.Visible : Visibility.Collapsed);
            DevicesVisibility = (show ? Visibility.Collapsed : Visibility.Visible);
            SyncPairsDesc = (show ? LocaleMgr.Instance.LookupString("SYNC_PAIR_ADD_DEVICE_inf", "VelroTor") : LocaleMgr.Instance.LookupString("SYNC_PAIR_inf", "VelroTor"));
        }

        /// <summary>
        /// Has two entry points. With null args or no AddedItems it launches the wizard directly.
        /// With selection args it acts only when an added item is the add-device menu entry.
        /// DoAddDevice's return stays null because the worker callback selects the new device
        /// later, so the selection path falls back to the last previously selected entry that has a
        /// Device, or to null if none has one.
        /// </summary>
        public void OnAddDevice(SelectionChangedEventArgs args)
        {
            try
            {
                SyncPairDevice device2Select = null;

                if (null == args || args.AddedItems == null)
                {
                    device2Select = DoAddDevice();
                    if(null != device2Select)
                    {
                        ShowAddDeviceOption(false);
                        SelectedDevice = device2Select;
                        OnPropertyChanged("CanExecuteRemoveDevice");
                    }
                    return;
                }

                foreach (SyncPairDevice device in args.AddedItems)
                {
                    if (device != null && device.Command == AddDeviceCommand)
                    {
                        device2Select = DoAddDevice();
                        if (null == device2Select)
                        {
                            foreach (SyncPairDevice removedDevice in args.RemovedItems)
                            {
                                if (removedDevice.Device != null)
                                {
                                    device2Select = removedDevice;
                                }
                            }
                        }
                        SelectedDevice = device2Select;
                    }

                    OnPropertyChanged("CanExecuteRemoveDevice");
                }
            }
            catch (FaultException<VelroTorFault> ex)
            {
                string location = string.Format("{0}: {1}", GetType().Name, MethodInfo.GetCurrentMethod());
                LogError(ex.Message, location, ex);
            }
            catch (Exception ex)
            {
                string location = string.Format("{0}: {1}", GetType().Name, MethodInfo.GetCurrentMethod());
                LogError(ex.Message, location, ex);
            }
        }

        /// <summary>
        /// Lets the configuration wizard run only once at a time per Windows user. The mutex name
        /// is made from the user's SID with every non-word character and underscore removed; for
        /// example, SID S-1-5-21-7 gives configureS15217. createdNew is false when that named mutex
        /// already exists, and then nothing is shown. After the modal wizard closes, preferences
        /// are reloaded on a thread-pool thread, and the wait cursor stays on until that work ends.
        /// </summary>
        private SyncPairDevice DoAddDevice()
        {
            SyncPairDevice device2Select = null;
            var user = WindowsIdentity.GetCurrent();
            var mutexName = Regex.Replace(string.Format("configure-{0}", user.User.ToString()), "\\W|_", "");
            bool createdNew = false;
            using (var mutex = new Mutex(true, mutexName, out createdNew))
            {
                if (createdNew)
                {
                    LogMessage("Launching Configuration wizard", null);
                    VelroTorBA.View = new AssistantView();

                    if (null != MainWindow)
                    {
                        VelroTorBA.View.Owner = MainWindow;
                    }

                    VelroTorBA.View.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                    var model = new OnBoardModel();
                    VelroTorBA.View.DataContext = model;
                    VelroTorBA.View.ShowDialog();

                    WaitCallback threadCallback = new WaitCallback((state) =>
                    {
                        try
                        {
                            try
                            {
                                UserPreferences = GetUserPreferences();
                                WD2goAccount = UserPreferences.WD2goEmail;
                                WD2goAccessed = UserPreferences.WD2goAccessed;

                                // state carries model.NewDeviceConfigured, captured when the work
                                // item was queued, so only a finished configuration adds and
                                // selects a device. The preferences and WD2go fields are reloaded
                                // either way.
                                var created = (bool)state;
                                if (created)
                                {
                                    ShowAddDeviceOption(false);
                                    // AddSyncDevice returns the last device it inserted, which
                                    // sits at index 0. A null return leaves the selection as it
                                    // was.
                                    var addedDevice = AddSyncDevice();
                                    if (null != addedDevice)
                                    {
                                        SelectedDevice = addedDevice;
                                    }

                                    OnPropertyChanged("CanExecuteRemoveDevice");
                                }
                            }
                            catch (Exception ex)
                            {
                                string location = string.Format("{0}: {1}", GetType().Name, MethodInfo.GetCurrentMethod());
                                LogError(ex.Message, location, ex);
                            }
                        }
                        finally
                        {
                            ShowWaitCursor(false);
                        }
                    });

                    ShowWaitCursor(true);
                    ThreadPool.QueueUserWorkItem(threadCallback, model.NewDeviceConfigured);
                }
            }

            return device2Select;
        }

        /// <summary>
        /// Adds, on the UI thread, each device in UserPreferences.SyncDevices that Devices does not
        /// show yet, and returns the last one added, or null. OfType drops the null entry and the
        /// menu entries contribute null devices, so current holds the shown real devices plus
        /// nulls. Each insert goes to index 0 under the Devices lock, which keeps the three
        /// trailing entries last and makes UpdateDeviceInfo skip a concurrent refresh.
        /// </summary>
        protected SyncPairDevice AddSyncDevice()
        {
            SyncPairDevice select = null;
            Dispatcher.Invoke(new Action(() =>
            {
                try
                {
                    var current = Devices.OfType<SyncPairDevice>().Select(x => x.Device);
                    // Except compares VelroTorDevice values by their own equality, so a device
                    // only counts as shown when Equals says so.
                    var diff = UserPreferences.SyncDevices.Except(current);

                    foreach (var userDevice in diff)
                    {
                        try
                        {
                            var device = new SyncPairDevice();
                            device.Device = userDevice;
                            device.Text = device.Device.Name;
                            device.Command = ShowSyncPairsCommand;
                            lock (Devices)
                            {
                                Devices.Insert(0, device);
                            }
                            LogMessage("Added " + device.Device.Name, null);
                            select = device;
                        }
                        catch (Exception ex)
                        {
                            string location = string.Format("{0}: {1}", GetType().Name, MethodInfo.GetCurrentMethod());
                            LogError(ex.Message, location, ex);
                        }
                    }
                }
                catch (Exception ex)
                {
                    string location = string.Format("{0}: {1}", GetType().Name, MethodInfo.GetCurrentMethod());
                    LogError(ex.Message, location, ex);
                }
            }));

            return select;
        }

        /// <summary>
        /// Handles a selection change that landed on the remove-device menu entry. RemovedItems
        /// then holds the entry that was selected before, and only a real device there is offered
        /// for removal. The confirmation defaults to No, and declining puts the selection back on
        /// that device. The routed event is marked handled first, and errors are swallowed.
        /// </summary>
        private void OnRemoveDevice(SelectionChangedEventArgs args)
        {
            args.Handled = true;

            foreach (SyncPairDevice device in args.AddedItems)
            {
                try
                {
                    if (device == null || device.Command != RemoveDeviceCommand)
                    {
                        continue;
                    }

                    foreach (SyncPairDevice oldDevice in args.RemovedItems)
                    {
                        try
                        {
                            if (oldDevice == null || oldDevice.Device == null)
                            {
                                continue;
                            }

                            var msg = string.Join(" ", MirrormanHelper.SYNC_PAIRS_ALERT_CONFIRM_REMOVE_VAR_inf, LocaleMgr.Instance.LookupString("NO_DATA_LOSS_inf", "VelroTor"));
                            var answer = MessageBox.Show(MainWindow, msg, LocaleMgr.Instance.LookupString("MAIN_win", "VelroTor"), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);

                            if(answer == MessageBoxResult.Yes)
                            {
                                DoRemoveDevice(oldDevice);
                            }
                            else
                            {
                                SelectedDevice = oldDevice;
                            }
                        }
                        catch { }
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Removes the device on a thread-pool thread. The service call comes first, and only if it
        /// succeeds is the entry taken out of Devices, on the UI thread under the Devices lock.
        /// Then the first entry is selected when real devices remain; when none remain, the
        /// selection is cleared and the add-device prompt is shown. The wait cursor set before
        /// queuing is cleared in the worker's finally.
        /// </summary>
        private void DoRemoveDevice(SyncPairDevice device2Remove)
        {
            //Try to remove the device
            WaitCallback threadCallback = new WaitCallback((state) =>
            {
                try
                {
                    try
                    {
                        var removeDevice = state as SyncPairDevice;

                        using (var comm = VelroTorCommunicationEndpoint.GetInstance())
                        {
                            NoService = false;
                            comm.RemoveSyncDevice(removeDevice.Device);
                        }

                        Dispatcher.Invoke(new Action(() =>
                        {
                            lock (Devices)
                            {
                                Devices.Remove(removeDevice);
                            }
                        }));

                        LogMessage("Removed " + removeDevice.Device.Name, null);

                        bool showAddDevice = true;
                        if (0 == ConfiguredDevices)
                        {
                            SelectedDevice = null;
                        }
                        else
                        {
                            showAddDevice = false;
                            // Devices[0] is a real device whenever ConfiguredDevices is above 0,
                            // because real devices always come before the three trailing entries.
                            SelectedDevice = Devices[0];
                            OnPropertyChanged("CanExecuteRemoveDevice");
                        }
                        ShowAddDeviceOption(showAddDevice);
                    }
                    catch (FaultException<VelroTorFault> ex)
                    {
                        string location = string.Format("{0}: {1}", GetType().Name, MethodInfo.GetCurrentMethod());
                        LogError(ex.Message, location, ex);
                    }
                    catch (Exception ex)
                    {
                        string location = string.Format("{0}: {1}", GetType().Name, MethodInfo.GetCurrentMethod());
                        LogError(ex.Message, location, ex);

                        if (ex is EndpointNotFoundException)
                        {
                            NoService = true;
                        }
                    }
                }
                finally
                {
                    ShowWaitCursor(false);
                }
            });

            ShowWaitCursor(true);
            ThreadPool.QueueUserWorkItem(threadCallback, device2Remove);
        }
        #endregion

        #region Sync Pairs
        public string SyncPairsDesc
        {
            get
            {
                return _syncPairsDesc;
            }
            set
            {
                _syncPairsDesc = value;
                OnPropertyChanged("SyncPairsDesc");
            }
        }
        private string _syncPairsDesc;

        /// <summary>
        /// UI list for the selected device, rebuilt only by SetSyncPairs on the UI thread.
        /// SelectedSyncPair is the item that OnRemoveSyncPair removes.
        /// </summary>
        public SortableObservableCollection<SyncPair> SyncPairs { get; set; }
        public SyncPair SelectedSyncPair { get; set; }

        /// <summary>
        /// Sends the selected device's SyncPairs list, already edited in memory by DoAddSyncPair or
        /// OnRemoveSyncPair, to the service, then rebuilds the UI list from that same list. If the
        /// service call throws, SetSyncPairs is skipped and the edit stays in memory only.
        /// </summary>
        private void UpdateSyncPairs()
        {
            try
            {
                using (var comm = VelroTorCommunicationEndpoint.GetInstance())
                {
                    NoService = false;
                    comm.UpdateDeviceSyncPairs(SelectedDevice.Device);
                }
                SetSyncPairs();
            }
            catch (FaultException<VelroTorFault> ex)
            {
                string location = string.Format("{0}: {1}", GetType().Name, MethodInfo.GetCurrentMethod());
                LogError(ex.Message, location, ex);
            }
            catch (Exception ex)
            {
                string location = string.Format("{0}: {1}", GetType().Name, MethodInfo.GetCurrentMethod());
                LogError(ex.Message, location, ex);

                if (ex is EndpointNotFoundException)
                {
                    NoService = true;
                }
            }
        }

        /// <summary>
        /// Replaces the selected device's SyncPairs with a fresh copy from the service, swapping
        /// the list under a lock on the selected entry. A null reply keeps the old list. Only the
        /// model changes, so callers follow this with SetSyncPairs to refresh the UI. Every
        /// exception is logged, and EndpointNotFoundException also sets NoService.
        /// </summary>
        public void GetSyncPairs()
        {
            try
            {
                if (null != SelectedDevice && null != SelectedDevice.Device)
                {
                    using (var comm = VelroTorCommunicationEndpoint.GetInstance())
                    {
                        NoService = false;
                        var pairs = comm.GetSyncPairs(SelectedDevice.Device);
                        if (null != pairs)
                        {
                            lock (SelectedDevice)
                            {
                                SelectedDevice.Device.SyncPairs = pairs.ToList();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                string location = string.Format("{0}: {1}", GetType().Name, MethodInfo.GetCurrentMethod());
                LogError(ex.Message, location, ex);

                if (ex is EndpointNotFoundException)
                {
                    NoService = true;
                }
            }
        }

        /// <summary>
        /// Clears and refills SyncPairs on the UI thread from the selected device's list, with an
        /// empty SyncPair placed first. When no real device is selected, the list ends up empty.
        /// </summary>
        private void SetSyncPairs()
        {
            Dispatcher.Invoke(new Action(() =>
            {
                SyncPairs.Clear();
                if (null != SelectedDevice && null != SelectedDevice.Device)
                {
                    SyncPairs.Add(new SyncPair());
                    foreach (var pair in SelectedDevice.Device.SyncPairs)
                    {
                        SyncPairs.Add(pair);
                    }
                }
            }));
        }

        /// <summary>
        /// Selects the newly selected entry that holds a Device. Menu entries have no Device and
        /// leave the selection alone here.
        /// </summary>
        private void OnShowSyncPairs(SelectionChangedEventArgs args)
        {
            foreach (SyncPairDevice newDevice in args.AddedItems)
            {
                if (null != newDevice.Device)
                {
                    SelectedDevice = newDevice;
                }
            }
        }

        /// <summary>
        /// Either folder can be passed in; an empty argument opens the matching browser, and an
        /// empty result, meaning the user cancelled, ends the method with no change. A local folder
        /// passed in gets the same nesting and blacklist checks as a browsed one. A remote folder
        /// passed in is used as given, while a browsed one has already been checked inside
        /// GetRemoteFolder.
        /// </summary>
        public void OnAddSyncPair(string localFolder = "", string remoteFolder = "")
        {
            try
            {
                if (string.IsNullOrEmpty(localFolder))
                {
                    localFolder = GetLocalFolder();
                }

                if (string.IsNullOrEmpty(localFolder))
                {
                    return;
                }

                if (!IsFolderValid(MainWindow, localFolder) || IsBlacklisted(localFolder))
                {
                    return;
                }

                if (string.IsNullOrEmpty(remoteFolder))
                {
                    remoteFolder = GetRemoteFolder();
                }

                if (string.IsNullOrEmpty(remoteFolder))
                {
                    return;
                }

                DoAddSyncPair(localFolder, remoteFolder);
            }
            catch (FaultException<VelroTorFault> ex)
            {
                string location = string.Format("{0}: {1}", GetType().Name, MethodInfo.GetCurrentMethod());
                LogError(ex.Message, location, ex);
            }
            catch (Exception ex)
            {
                string location = string.Format("{0}: {1}", GetType().Name, MethodInfo.GetCurrentMethod());
                LogError(ex.Message, location, ex);
            }
        }

        /// <summary>
        /// Both paths are stored with a trailing separator, the form IsFolderValid also normalizes
        /// to before comparing. The display path keeps the folder as picked, while LocalPath gets
        /// WinApi.GetVolumeName's form of it. The pair is added to the in-memory list first and
        /// then sent by UpdateSyncPairs.
        /// </summary>
        private void DoAddSyncPair(string localFolder, string remoteFolder)
        {
            try
            {
                var pair = new SyncPair();

                localFolder = StringUtils.AddDirectorySeparatorChar(localFolder);
                pair.LocalDisplayPath = localFolder;
                pair.LocalPath = WinApi.GetVolumeName(localFolder);

                remoteFolder = StringUtils.AddDirectorySeparatorChar(remoteFolder);
                pair.RemotePath = remoteFolder;
                pair.CanDelete = true;

                SelectedDevice.Device.SyncPairs.Add(pair);
                LogMessage(string.Format("Added sync pair for {0} - Local = {1}, Remote = {2}", SelectedDevice.Device.Name, pair.LocalDisplayPath, pair.RemotePath), null);
                UpdateSyncPairs();
            }
            catch (FaultException<VelroTorFault> ex)
            {
                string location = string.Format("{0}: {1}", GetType().Name, MethodInfo.GetCurrentMethod());
                LogError(ex.Message, location, ex);
            }
            catch (Exception ex)
            {
                string location = string.Format("{0}: {1}", GetType().Name, MethodInfo.GetCurrentMethod());
                LogError(ex.Message, location, ex);
            }
        }

        /// <summary>
        /// Asks for confirmation, then removes SelectedSyncPair from the device's in-memory list
        /// and sends the list through UpdateSyncPairs. The log line reads SelectedSyncPair after
        /// the removal, and it still refers to the removed object.
        /// </summary>
        private void OnRemoveSyncPair()
        {
            var msg = string.Join(" ", LocaleMgr.Instance.LookupString("SYNC_PAIRS_FOLDER_CONFIRM_REMOVE_inf", "VelroTor"), LocaleMgr.Instance.LookupString("NO_DATA_LOSS_inf", "VelroTor"));
            var answer = MessageBox.Show(MainWindow, msg, LocaleMgr.Instance.LookupString("MAIN_win", "VelroTor"), MessageBoxButton.YesNo);

            if (answer == MessageBoxResult.Yes)
            {
                try
                {
                    SelectedDevice.Device.SyncPairs.Remove(SelectedSyncPair);
                    LogMessage(string.Format("Removed sync pair for {0} - Local = {1}, Remote = {2}", SelectedDevice.Device.Name, SelectedSyncPair.LocalDisplayPath, SelectedSyncPair.RemotePath), null);
                    UpdateSyncPairs();
                }
                catch (FaultException<VelroTorFault> ex)
                {
                    string location = string.Format("{0}: {1}", GetType().Name, MethodInfo.GetCurrentMethod());
                    LogError(ex.Message, location, ex);
                }
                catch (Exception ex)
                {
                    string location = string.Format("{0}: {1}", GetType().Name, MethodInfo.GetCurrentMethod());
                    LogError(ex.Message, location, ex);
                }
            }
        }
        #endregion

        #region Browse

        /// <summary>
        /// Static count of queries in progress, changed only through Interlocked; IsQuerying is
        /// true while it is above 0.
        /// </summary>
        private static int _queryCount = 0;

        /// <summary>
        /// reset zeroes the count before incrementing, so after BeginQuery(true) the count is 1
        /// however many earlier calls were left unmatched; the Shares getter relies on that. Each
        /// BeginQuery needs a matching EndQuery, and both raise IsQuerying.
        /// </summary>
        public void BeginQuery(bool reset = false)
        {
            if (reset)
            {
                Interlocked.Exchange(ref _queryCount, 0);
            }

            Interlocked.Increment(ref _queryCount);
            OnPropertyChanged("IsQuerying");
        }

        public void EndQuery()
        {
            Interlocked.Decrement(ref _queryCount);
            OnPropertyChanged("IsQuerying");
        }

        public bool IsQuerying 
        {
            get 
            {
                return 0 < _queryCount;
            }
        }

        /// <summary>
        /// Every read asks the service for the selected device's shares, with the wait cursor and
        /// the query count around the call, and returns null on failure. The getter also clears
        /// _selectedShare without raising a notification, so a binding that re-reads Shares starts
        /// with no share selected.
        /// </summary>
        public Share[] Shares
        {
            get
            {
                _selectedShare = null;
                Share[] shares = null;

                try
                {
                    ShowWaitCursor(true);
                    BeginQuery(true);
                    using (var comm = VelroTorCommunicationEndpoint.GetInstance())
                    {
                        NoService = false;
                        shares = comm.GetShares(SelectedDevice.Device);
                    }
                }
                catch (FaultException<VelroTorFault> ex)
                {
                    string location = string.Format("{0}: {1}", GetType().Name, MethodInfo.GetCurrentMethod());
                    LogError(ex.Message, location, ex);
                }
                catch (Exception ex)
                {
                    string location = string.Format("{0}: {1}", GetType().Name, MethodInfo.GetCurrentMethod());
                    LogError(ex.Message, location, ex);

                    if (ex is EndpointNotFoundException)
                    {
                        NoService = true;
                    }
                }
                finally
                {
                    ShowWaitCursor(false);
                    EndQuery();
                }

                return shares;
            }
        }

        /// <summary>
        /// Selecting a share builds a NasFolder rooted at the share name between forward slashes
        /// and passes this model along; for example, share Public gives /Public/. Clearing the
        /// selection clears FoldersOnShare.
        /// </summary>
        public Share SelectedShare
        {
            get
            {
                return _selectedShare;
            }
            set
            {
                _selectedShare = value;

                if (null != _selectedShare)
                {
                    string searchPattern = Path.AltDirectorySeparatorChar + _selectedShare.ShareName + Path.AltDirectorySeparatorChar;
                    FoldersOnShare = new NasFolder(SelectedDevice.Device, searchPattern, this);
                }
                else
                {
                    FoldersOnShare = null;
                }
            }
        }
        protected Share _selectedShare;

        public NasFolder FoldersOnShare
        {
            get
            {
                return _foldersOnShare;
            }
            set
            {
                _foldersOnShare = value;
                OnPropertyChanged("FoldersOnShare");
            }
        }
        protected NasFolder _foldersOnShare;

        /// <summary>
        /// Returns true only when CreateDirectory completed without an exception; errors are logged
        /// and give false.
        /// </summary>
        public bool CreateNewFolder(string path)
        {
            bool created = false;

            try
            {
                using (var comm = VelroTorCommunicationEndpoint.GetInstance())
                {
                    NoService = false;
                    comm.CreateDirectory(SelectedDevice.Device, path);
                }
                created = true;
            }
            catch (FaultException<VelroTorFault> ex)
            {
                string location = string.Format("{0}: {1}", GetType().Name, MethodInfo.GetCurrentMethod());
                LogError(ex.Message, location, ex);
            }
            catch (Exception ex)
            {
                string location = string.Format("{0}: {1}", GetType().Name, MethodInfo.GetCurrentMethod());
                LogError(ex.Message, location, ex);

                if (ex is EndpointNotFoundException)
                {
                    NoService = true;
                }
            }

            return created;
        }

        /// <summary>
        /// Opens the local folder picker starting in the user's Documents folder, with every
        /// configured local pair listed as a favorite and shown with the sync-folder icon. It
        /// returns the chosen path, or an empty string when the dialog is cancelled.
        /// GetConfiguredFolders reloads UserPreferences from the service as a side effect.
        /// </summary>
        public string ShowLocalFolderBrowser()
        {
            string path = string.Empty;

            var favorites = GetConfiguredFolders();
            var iconUri = new Uri(@"pack://application:,,,/WDSyncSettings;component/Images/Icon_SyncFolder_Table@2x.png", UriKind.Absolute);
            var sharedIcon = new BitmapImage();
            sharedIcon.BeginInit();
            sharedIcon.UriSource = iconUri;
            sharedIcon.EndInit();

            var browser = new FolderBrowser(string.Empty, favorites, sharedIcon);

            // If assigning Owner throws, the browser still opens, without an owner.
            try
            {
                browser.Owner = MainWindow;
            }
            catch { }

            browser.SelectedFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            browser.Title = LocaleMgr.Instance.LookupString("LOCALFOLDERBROWSER_win", "VelroTor");
            browser.ShowNewFolder = true;
            var result = browser.ShowDialog();

            if (result.HasValue && result.Value)
            {
                path = browser.SelectedFolder;
            }

            return path;
        }

        /// <summary>
        /// The browser uses this model as its DataContext, so it works through Shares,
        /// SelectedShare and FoldersOnShare. The old folder tree is dropped through the field
        /// first, without a change notification. A cancelled dialog gives an empty string.
        /// </summary>
        public string ShowRemoteFolderBrowser()
        {
            string path = string.Empty;
            _foldersOnShare = null;
            var browser = new NasBrowseForFolder();

            try
            {
                browser.Owner = MainWindow;
            }
            catch { }

            browser.DataContext = this;

            if (browser.ShowDialog().Value)
            {
                path = browser.FullPath;
            }

            return path;
        }

        /// <summary>
        /// Loops until the user cancels, which gives an empty string, or picks a folder that is
        /// neither nested with a configured local pair nor blacklisted. Each rejection shows its
        /// message and opens the browser again.
        /// </summary>
        public string GetLocalFolder()
        {
            string path = string.Empty;

            bool goodFolder = false;
            while (!goodFolder)
            {
                path = ShowLocalFolderBrowser();
                goodFolder = string.IsNullOrEmpty(path) || (IsFolderValid(MainWindow, path) && !IsBlacklisted(path));
            }

            return path;
        }

        /// <summary>
        /// Same loop for remote folders. They are checked only against the selected device's remote
        /// paths, and there is no blacklist check.
        /// </summary>
        public string GetRemoteFolder()
        {
            string path = string.Empty;

            bool goodFolder = false;
            while (!goodFolder)
            {
                path = ShowRemoteFolderBrowser();
                goodFolder = string.IsNullOrEmpty(path) || (IsFolderValid(MainWindow, path, SelectedDevice.Device, false));
            }

            return path;
        }

        /// <summary>
        /// Reloads UserPreferences from the service, replacing the working copy, then collects the
        /// local display paths of every pair on every device, or the remote paths when local is
        /// false. Duplicates are kept.
        /// </summary>
        public string[] GetConfiguredFolders(bool local = true)
        {
            var configuredFolders = new List<string>();
            UserPreferences = GetUserPreferences();
            foreach (var device in UserPreferences.SyncDevices)
            {
                if (null != device && null != device.SyncPairs)
                {
                    string folder = string.Empty;
                    foreach (var pair in device.SyncPairs)
                    {
                        folder = local ? pair.LocalDisplayPath : pair.RemotePath;
                        configuredFolders.Add(folder);
                    }
                }
            }

            return configuredFolders.ToArray();
        }

        /// <summary>
        /// Rejects a folder that overlaps an existing pair. After both sides get a trailing
        /// separator, the folder is bad when it lies inside a pair's folder or, with checkParent,
        /// contains one. Example: with C:\Docs\ configured, C:\Docs\Sub and C:\ are rejected but
        /// C:\Doc passes, because neither C:\Doc\ nor C:\Docs\ is a prefix of the other. device
        /// limits the check to that serial's pairs, and the StartsWith calls are case-sensitive.
        /// </summary>
        public static bool IsFolderValid(Window owner, string folder, VelroTorDevice device = null, bool local = true, bool checkParent = true, bool showMessage = true)
        {
            bool bad = false;
            folder = StringUtils.AddDirectorySeparatorChar(folder);
            GlobalPreferences prefs = GetGlobalPreferences();

            foreach (var check in prefs.SyncDevices)
            {
                if (null != check && null != check.SyncPairs)
                {
                    if (null == device || device.SerialNumber == check.SerialNumber)
                    {
                        string syncPath = string.Empty;
                        foreach (var pair in check.SyncPairs)
                        {
                            syncPath = local ? pair.LocalDisplayPath : pair.RemotePath;
                            syncPath = StringUtils.AddDirectorySeparatorChar(syncPath);

                            if (folder.StartsWith(syncPath) || (checkParent && syncPath.StartsWith(folder)))
                            {
                                bad = true;
                                break;
                            }
                        }
                    }
                }
            }

            if (bad)
            {
                if (showMessage)
                {
                    ShowInvalidFolderMessage(folder, owner);
                }
            }

            return !bad;
        }

        /// <summary>
        /// Asks the service about the volume-name form of the path and shows a message when the
        /// path is blacklisted. Any exception also makes the result true, so a folder is refused
        /// whenever the check itself fails; that failure is logged and no blacklist message is
        /// shown.
        /// </summary>
        public bool IsBlacklisted(string path, bool showMessage = true)
        {
            bool blacklisted = false;

            try
            {
                using (var comm = VelroTorCommunicationEndpoint.GetInstance())
                {
                    NoService = false;
                    blacklisted = comm.IsBlacklisted(WinApi.GetVolumeName(path));
                }

                if (blacklisted)
                {
                    if (showMessage)
                    {
                        ShowBlacklistedMessage(path);
                    }
                }
            }
            catch (FaultException<VelroTorFault> ex)
            {
                string location = string.Format("{0}: {1}", GetType().Name, MethodInfo.GetCurrentMethod());
                LogError(ex.Message, location, ex);
                blacklisted = true;
            }
            catch (Exception ex)
            {
                string location = string.Format("{0}: {1}", GetType().Name, MethodInfo.GetCurrentMethod());
                LogError(ex.Message, location, ex);
                blacklisted = true;

                if (ex is EndpointNotFoundException)
                {
                    NoService = true;
                }
            }

            return blacklisted;
        }

        /// <summary>
        /// Static so the static IsFolderValid can call it; the owner window is used only when one
        /// is given. The folder fills argument 0 of the localized format string.
        /// </summary>
        private static void ShowInvalidFolderMessage(string folder, Window owner)
        {
            if(null != owner)
            {
                MessageBox.Show(owner, string.Format(LocaleMgr.Instance.LookupString("SYNC_PAIRS_ALERT_NESTED_SYNCPAIR_inf", "VelroTor"), folder), LocaleMgr.Instance.LookupString("MAIN_win", "VelroTor"), MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else
            {
                MessageBox.Show(string.Format(LocaleMgr.Instance.LookupString("SYNC_PAIRS_ALERT_NESTED_SYNCPAIR_inf", "VelroTor"), folder), LocaleMgr.Instance.LookupString("MAIN_win", "VelroTor"), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void ShowBlacklistedMessage(string folder)
        {
            if(null != MainWindow)
            {
                MessageBox.Show(MainWindow, string.Format(LocaleMgr.Instance.LookupString("SYNC_PAIRS_ALERT_BLACKLISTED_inf", "VelroTor"), folder), LocaleMgr.Instance.LookupString("MAIN_win", "VelroTor"), MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else
            {
                MessageBox.Show(string.Format(LocaleMgr.Instance.LookupString("SYNC_PAIRS_ALERT_BLACKLISTED_inf", "VelroTor"), folder), LocaleMgr.Instance.LookupString("MAIN_win", "VelroTor"), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        #endregion

        #region Deleted History
        /// <summary>
        /// Visible only when a file has been chosen and its version list has at least one entry.
        /// </summary>
        public Visibility VersionHistoryVisibility
        {
            get
            {
                return ((null == VersionHistoryFile) || (null == VersionHistoryList) || (0 == VersionHistoryList.Count)) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        /// <summary>
        /// Hidden, unlike Collapsed, keeps its layout space. In every state exactly one of the
        /// three version-panel properties is Visible: the drop tip before a file is chosen, the
        /// list when versions exist, and this message when the list is empty or null.
        /// </summary>
        public Visibility NoVersionHistoryVisibility
        {
            get
            {
                return ((null == VersionHistoryFile) || ((null != VersionHistoryFile) && (null != VersionHistoryList) && (0 < VersionHistoryList.Count))) ? Visibility.Hidden : Visibility.Visible;
            }
        }

        public Visibility VersionHistoryDropTipVisibility
        {
            get
            {
                return (null == VersionHistoryFile) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The deleted-history trio follows the same rules, using DeleteHistoryFolder and
        /// DeleteHistoryList.
        /// </summary>
        public Visibility DeleteHistoryVisibility
        {
            get
            {
                return ((null == DeleteHistoryFolder) || (null == DeleteHistoryList) || (0 == DeleteHistoryList.Count)) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public Visibility NoDeleteHistoryVisibility
        {
            get
            {
                return ((null == DeleteHistoryFolder) || ((null != DeleteHistoryFolder) &&(null != DeleteHistoryList) && (0 < DeleteHistoryList.Count))) ? Visibility.Hidden : Visibility.Visible;
            }
        }

        public Visibility DeleteHistoryDropTipVisibility
        {
            get
            {
                return (null == DeleteHistoryFolder) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Localized format strings, looked up on first use and cached; an empty lookup result is
        /// looked up again on the next read. VersionLabel is used for a count of 1 and
        /// VersionsLabel for every higher count, each with the count as argument 0.
        /// </summary>
        protected string _versionLabel = string.Empty;
        protected string VersionLabel
        {
            get
            {
                if (string.IsNullOrEmpty(_versionLabel))
                {
                    _versionLabel = LocaleMgr.Instance.LookupString("HISTORY_TABLE_VERSION_AGO_lbl", "VelroTor");
                }

                return _versionLabel;
            }
        }

        protected string _versionsLabel = string.Empty;
        protected string VersionsLabel
        {
            get
            {
                if(string.IsNullOrEmpty(_versionsLabel))
                {
                    _versionsLabel = LocaleMgr.Instance.LookupString("HISTORY_TABLE_VERSIONS_AGO_lbl", "VelroTor");
                }

                return _versionsLabel;
            }
        }


        /// <summary>
        /// Writes only while the LogVersionHistory toggle is on; callers still build the message
        /// string either way.
        /// </summary>
        protected void LogHistory(string msg)
        {
            if(LogVersionHistory)
            {
                LogMessage(msg, null);
            }
        }

        /// <summary>
        /// Strips a prefix that ends at a colon. When the path has more than one colon-separated
        /// part, it keeps the second part from its first separator onward, using the separator
        /// StringUtils picks for the whole path. Example: abc:def/g/h becomes /g/h when that
        /// separator is '/'. A path without a colon is returned unchanged, and text after a second
        /// colon is dropped.
        /// </summary>
        protected string GetRemoteDisplayPath(string path)
        {
            var displayPath = path;

            char sep = StringUtils.DirectorySeparatorChar(displayPath);
            var splits = displayPath.Split(new char[] { ':' });
            if (1 < splits.Length)
            {
                displayPath = splits[1];
                int i = displayPath.IndexOf(sep);
                if (-1 < i)
                {
                    displayPath = displayPath.Substring(i);
                }
            }

            LogHistory(string.Format("GetRemoveDisplayPath - Path = {0}, Remote display path = {1}", path, displayPath));
            return displayPath;
        }

        /// <summary>
        /// Maps a local file or folder path to its device and remote path through the configured
        /// pairs. A path under a pair's local display path has that prefix replaced by the remote
        /// path; otherwise a UNC path of the form \\devicename plus the remote path is matched
        /// ignoring case. Example: a pair from C:\Docs\ to /Share/Docs/ maps C:\Docs\a.txt to
        /// /Share/Docs/a.txt, and \\NAS\Share\Docs\a.txt on device nas gives the same result. The
        /// first device with a match wins, though within that device a later matching pair
        /// overrides an earlier one.
        /// </summary>
        protected HistoryInfo GetHistoryInfo(string path)
        {
            HistoryInfo info = null;
            bool found = false;
            string adjustedPath = string.Empty;
            VelroTorDevice device = null;

            foreach (var syncDevice in Devices)
            {
                try
                {
                    if(null != syncDevice && null != syncDevice.Device)
                    {
                        foreach (var pair in syncDevice.Device.SyncPairs)
                        {
                            try
                            {
                                bool isMatch = false;

                                if (path.StartsWith(pair.LocalDisplayPath))
                                {
                                    isMatch = true;
                                    adjustedPath = path.Replace(pair.LocalDisplayPath, pair.RemotePath);
                                }
                                else
                                {
                                    var unc = string.Format(@"\\{0}{1}", syncDevice.Device.Name, pair.RemotePath).ToLower();
                                    unc = unc.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
                                    if (path.ToLower().StartsWith(unc))
                                    {
                                        isMatch = true;
                                        adjustedPath = path.ToLower();
                                        var nameIndex = adjustedPath.IndexOf(syncDevice.Device.Name.ToLower());
                                        adjustedPath = path.Substring(nameIndex + syncDevice.Device.Name.Length);
                                    }
                                }

                                if (isMatch)
                                {
                                    device = syncDevice.Device;
                                    adjustedPath = adjustedPath.Replace(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                                    found = true;
                                }
                            }
                            catch (Exception ex)
                            {
                                string location = string.Format("{0}: {1}", GetType().Name, MethodInfo.GetCurrentMethod());
                                LogError(ex.Message, location, ex);
                            }
                        }
                    }

                    if (null != device)
                    {
                        break;
                    }
                }
                catch (Exception ex)
                {
                    string location = string.Format("{0}: {1}", GetType().Name, MethodInfo.GetCurrentMethod());
                    LogError(ex.Message, location, ex);
                }
            }

            if (found)
            {
                info = new HistoryInfo();
                info.Device = device;
                info.FullPath = adjustedPath;
            }

            return info;
        }

        /// <summary>
        /// Refills a bound list in place, so bindings keep the same collection object. A failed add
        /// is logged and the remaining items still go in.
        /// </summary>
        protected void SetHistoryList(SortableObservableCollection<HistoryInfo> list, List<HistoryInfo> newList)
        {
            list.Clear();

            foreach (var history in newList)
            {
                try
                {
                    list.Add(history);
                }
                catch (Exception ex)
                {
                    string location = string.Format("{0}: {1}", GetType().Name, MethodInfo.GetCurrentMethod());
                    LogError(ex.Message, location, ex);
                }
            }
        }

        /// <summary>
        /// Sorts by name through InsertSorted with the name comparer, then reverses the result, so
        /// names come out in descending order. Names in one group share the text before the
        /// fixed-width stamp digits, so within a group the order is decided by those digits,
        /// compared left to right. Returns null if the sort or the reverse throws.
        /// </summary>
        protected List<VelroTorDirectory> ReverseFolderList(IEnumerable<VelroTorDirectory> folders)
        {
            List<VelroTorDirectory> reversed = null;

            try
            {
                var sorted = new SortableObservableCollection<VelroTorDirectory>();
                var comparer = new VelroTorFolderComparer();
                foreach (var folder in folders)
                {
                    try
                    {
                        //Put them in name order
                        sorted.InsertSorted(folder, comparer);
                    }
                    catch (Exception ex)
                    {
                        string location = string.Format("{0}: {1}", GetType().Name, MethodInfo.GetCurrentMethod());
                        LogError(ex.Message, location, ex);
                    }
                }

                //Reverse to get most recent version first
                reversed = sorted.Reverse().ToList();
            }
            catch (Exception ex)
            {
                string location = string.Format("{0}: {1}", GetType().Name, MethodInfo.GetCurrentMethod());
                LogError(ex.Message, location, ex);
            }

            return reversed; 
        }

        /// <summary>
        /// Same ordering for files, using VelroTorFileComparer.
        /// </summary>
        protected List<VelroTorFile> ReverseFileList(IEnumerable<VelroTorFile> files)
        {
            List<VelroTorFile> reversed = null;

            try
            {
                var sorted = new SortableObservableCollection<VelroTorFile>();
                var comparer = new VelroTorFileComparer();
                foreach (var file in files)
                {
                    try
                    {
                        //Put them in name order
                        sorted.InsertSorted(file, comparer);
                    }
                    catch (Exception ex)
                    {
                        string location = string.Format("{0}: {1}", GetType().Name, MethodInfo.GetCurrentMethod());
                        LogError(ex.Message, location, ex);
                    }
                }

                //Reverse to get most recent version first
                reversed = sorted.Reverse().ToList();
            }
            catch (Exception ex)
            {
                string location = string.Format("{0}: {1}", GetType().Name, MethodInfo.GetCurrentMethod());
                LogError(ex.Message, location, ex);
            }

            return reversed;
        }

        /// <summary>
        /// One row of a history list, or the chosen local item itself (VersionHistoryFile or
        /// DeleteHistoryFolder). Name is the stored, stamped name, OriginalName the name with the
        /// stamp removed, and TransportPath the value handed to the restore service. Modified and
        /// Size hold preformatted text. Its properties raise no notifications themselves; the outer
        /// model raises them after changing these objects.
        /// </summary>
        public class HistoryInfo : INotifyPropertyChanged
        {
            #region INotifyPropertyChanged

            public event PropertyChangedEventHandler PropertyChanged;

            public virtual void OnPropertyChanged(string propertyName)
            {
                PropertyChangedEventHandler handler = PropertyChanged;
                if (null != handler)
                {
                    handler(this, new PropertyChangedEventArgs(propertyName));
                }
            }
            #endregion

            public VelroTorDevice Device { get; set; }

            public bool IsFolder { get; set; }
            public string DisplayName { get; set; }
            public string OriginalName { get; set; }
            public string Name { get; set; }
            public string FullPath { get; set; }
            public string TransportPath { get; set; }
            public string Modified { get; set; }
            public string Size { get; set; }

            public bool IsEnabled { get; set; }
            public BitmapSource DisabledImage { get; set; }
            public ICommand Command { get; set; }

            public HistoryInfo()
            {
                Device = null;
                IsFolder = false;
                DisplayName = string.Empty;
                OriginalName = string.Empty;
                Name = string.Empty;
                FullPath = string.Empty;
                TransportPath = string.Empty;
                Modified = string.Empty;
                Size = string.Empty;
                IsEnabled = true;
                DisabledImage = null;
                Command = null;
            }
        }

        /// <summary>
        /// string.CompareTo compares culture-sensitively, so the order follows the current
        /// culture's collation.
        /// </summary>
        public class VelroTorFolderComparer : IComparer<VelroTorDirectory>
        {
            public int Compare(VelroTorDirectory x, VelroTorDirectory y)
            {
                return x.Name.CompareTo(y.Name);
            }
        }

        public class VelroTorFileComparer : IComparer<VelroTorFile>
        {
            public int Compare(VelroTorFile x, VelroTorFile y)
            {
                return x.Name.CompareTo(y.Name);
            }
        }

        public SortableObservableCollection<HistoryInfo> DeleteHistoryList { get; private set; }
        public HistoryInfo SelectedDeleteHistory { get; set; }
        public HistoryInfo DeleteHistoryFolder { get; set; }

        /// <summary>
        /// Resets the chosen folder, the selection and the list together, then notifies so that the
        /// drop tip shows again. The list-dependent visibilities are notified by
        /// GetDeletedVersions's finally block.
        /// </summary>
        protected void ClearDeleteHistory()
        {
            DeleteHistoryFolder = null;
            SelectedDeleteHistory = null;
            DeleteHistoryList.Clear();
            OnPropertyChanged("DeleteHistoryFolder");
            OnPropertyChanged("SelectedDeleteHistory");
            OnPropertyChanged("DeleteHistoryDropTipVisibility");
        }

        /// <summary>
        /// Describes the chosen local folder, reusing the existing HistoryInfo when there is one
        /// and overwriting its fields. A folder that no longer exists clears the whole
        /// deleted-history state instead.
        /// </summary>
        protected void SetDeleteHistoryFolder(VelroTorDevice device, string path)
        {
            var dirInfo = new DirectoryInfo(path);
            if (dirInfo.Exists)
            {
                if (null == DeleteHistoryFolder)
                {
                    DeleteHistoryFolder = new HistoryInfo();
                }

                DeleteHistoryFolder.Name = dirInfo.Name;
                DeleteHistoryFolder.DisplayName = dirInfo.Name;
                DeleteHistoryFolder.OriginalName = dirInfo.Name;
                DeleteHistoryFolder.FullPath = dirInfo.FullName;
                DeleteHistoryFolder.TransportPath = dirInfo.FullName;
                DeleteHistoryFolder.IsFolder = true;
                DeleteHistoryFolder.Device = device;
            }
            else
            {
                ClearDeleteHistory();
            }

            OnPropertyChanged("DeleteHistoryFolder");
            OnPropertyChanged("DeleteHistoryDropTipVisibility");
        }

        /// <summary>
        /// Lists deleted items for a local folder chosen by the user. The path goes through
        /// WindowHelper.GetTargetPath, gets a trailing separator and must exist locally.
        /// GetHistoryInfo then maps it to a device and remote path, and the listing of
        /// DirType.Deleted items there fills DeleteHistoryList. The return after a failed mapping
        /// still runs the finally block, which restores the cursor.
        /// </summary>
        public void GetDeletedVersions(string path)
        {
            path = WindowHelper.GetTargetPath(path);
            path = StringUtils.AddDirectorySeparatorChar(path);
            if (!Directory.Exists(path))
            {
                MessageBox.Show(MainWindow, LocaleMgr.Instance.LookupString("HISTORY_INVALID_FOLDER_PATH_inf", "VelroTor"), LocaleMgr.Instance.LookupString("MAIN_win", "VelroTor"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            try
            {
                ShowWaitCursor(true);

                var historyInfo = GetHistoryInfo(path);
                if (null == historyInfo)
                {
                    MessageBox.Show(MainWindow, LocaleMgr.Instance.LookupString("HISTORY_INVALID_FOLDER_PATH_inf", "VelroTor"), LocaleMgr.Instance.LookupString("MAIN_win", "VelroTor"), MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                SetDeleteHistoryFolder(historyInfo.Device, path);

                try
                {
                    using (var comm = VelroTorCommunicationEndpoint.GetInstance())
                    {
                        // This endpoint's operation timeout is raised to 10 minutes before the
                        // listing call. The endpoint is disposed when the using block ends, so the
                        // setting goes with it.
                        comm.InnerChannel.OperationTimeout = new TimeSpan(0, 10, 0);
                        NoService = false;
                        var listing = comm.GetDirListing(historyInfo.Device, historyInfo.FullPath, DirType.Deleted);
                        var historyList = PopulateDeletedVersions(historyInfo.Device, listing);
                        SetHistoryList(DeleteHistoryList, historyList);
                    }
                }
                catch (FaultException<VelroTorFault>)
                {
                    // Each failure clears the partly set state and rethrows, so the outer catch
                    // shows one generic warning whatever the cause.
                    ClearDeleteHistory();
                    throw;
                }
                catch (Exception ex)
                {
                    ClearDeleteHistory();
                    if (ex is EndpointNotFoundException)
                    {
                        NoService = true;
                    }

                    throw;
                }
            }
            catch (Exception)
            {
                MessageBox.Show(MainWindow, LocaleMgr.Instance.LookupString("ALERT_INVALID_SYSTEMINFO_inf", "VelroTor"), LocaleMgr.Instance.LookupString("MAIN_win", "VelroTor"), MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            finally
            {
                ShowWaitCursor(false);
                OnPropertyChanged("DeleteHistoryVisibility");
                OnPropertyChanged("NoDeleteHistoryVisibility");
            }
        }

        /// <summary>
        /// This returns an empty list for a null listing. Files come before folders in the result,
        /// each grouped by base name with the newest first.
        /// </summary>
        protected List<HistoryInfo> PopulateDeletedVersions(VelroTorDevice device, VelroTorDirListing listing)
        {
            if (null == listing)
            {
                LogHistory("No deleted files/folders");
                return new List<HistoryInfo>();
            }

            List<HistoryInfo> historyList = new List<HistoryInfo>();
            if (null != listing.Files)
            {
                try
                {
                    // Each dictionary value is one base name's versions, newest first; the groups
                    // themselves come in the dictionary's enumeration order.
                    var fileVersions = GetFileVersions(device, listing.Files);
                    foreach (var versions in fileVersions.Values)
                    {
                        try
                        {
                            historyList.AddRange(versions);
                        }
                        catch (Exception ex)
                        {
                            string location = string.Format("{0}: {1}", GetType().Name, MethodInfo.GetCurrentMethod());
                            LogError(ex.Message, location, ex);
                        }
                    }
                }
                catch (Exception ex)
                {
                    string location = string.Format("{0}: {1}", GetType().Name, MethodInfo.GetCurrentMethod());
                    LogError(ex.Message, location, ex);
                }
            }

            if (null != listing.Directories)
            {
                try
                {
                    var folderVersions = GetFolderVersions(device, listing.Directories);
                    foreach (var versions in folderVersions.Values)
                    {
                        try
                        {
                            historyList.AddRange(versions);
                        }
                        catch (Exception ex)
                        {
                            string location = string.Format("{0}: {1}", GetType().Name, MethodInfo.GetCurrentMethod());
                            LogError(ex.Message, location, ex);
                        }
                    }
                }
                catch (Exception ex)
                {
                    string location = string.Format("{0}: {1}", GetType().Name, MethodInfo.GetCurrentMethod());
                    LogError(ex.Message, location, ex);
                }
            }

            return historyList;
        }

        /// <summary>
        /// Groups deleted folders by the text before VersionPattern and numbers each group from the
        /// newest down. When the stamp is absent, Regex.Split returns the whole name as its only
        /// part, so an unstamped name forms its own group. Example: Photos-1111-22-33_44-55-66-777
        /// and Photos-1111-22-33_44-55-66-888 both key to Photos, and after ReverseFolderList the
        /// 888 one is version 1. Returns null for null input and skips any item or group that
        /// throws.
        /// </summary>
        protected Dictionary<string, List<HistoryInfo>> GetFolderVersions(VelroTorDevice device, IEnumerable<VelroTorDirectory> folders)
        {
            if(null == folders)
            {
                LogHistory("No deleted folders");
                return null;
            }

            Dictionary<string, List<HistoryInfo>> organized = new Dictionary<string, List<HistoryInfo>>();
            Dictionary<string, List<VelroTorDirectory>> unorganized = new Dictionary<string, List<VelroTorDirectory>>();
            foreach(var folder in folders)
            {
                try
                {
                    var splits = Regex.Split(folder.Name, VersionPattern.ToString());
                    if (null == splits || 0 == splits.Length)
                    {
                        LogHistory(string.Format("\"{0}\" is not versioned", folder.FullPath));
                        continue;
                    }
                    if (!unorganized.ContainsKey(splits[0]))
                    {
                        unorganized.Add(splits[0], new List<VelroTorDirectory>());
                        LogHistory(string.Format("Added deleted folder \"{0}\"", splits[0]));
                    }
                    unorganized[splits[0]].Add(folder);
                    LogHistory(string.Format("Added \"{0}\" to deleted folder \"{1}\"", folder.FullPath, splits[0]));
                }
                catch { }
            }

            foreach(var pair in unorganized)
            {
                try
                {
                    var reversed = ReverseFolderList(pair.Value);
                    var version = 0;
                    foreach (var folder in reversed)
                    {
                        try
                        {
                            if (!organized.ContainsKey(pair.Key))
                            {
                                organized.Add(pair.Key, new List<HistoryInfo>());
                            }

                            var history = new HistoryInfo();
                            history.Name = folder.Name;
                            version++;
                            // The first, newest entry in a group uses the singular label and every
                            // other entry the plural one, both given the count. DisplayName puts
                            // the base name before the label in parentheses.
                            string versionsAgo = (1 == version) ? string.Format(VersionLabel, version) : string.Format(VersionsLabel, version);
                            history.DisplayName = string.Format("{0} ({1})", pair.Key, versionsAgo);
                            history.OriginalName = pair.Key + Path.GetExtension(history.Name);
                            history.FullPath = GetRemoteDisplayPath(folder.FullPath);
                            history.TransportPath = folder.TransportPath;
                            try
                            {
                                // Modified arrives as 14 digits in yyyyMMddHHmmss form and is
                                // shown with the current culture's short date and time pattern. A
                                // value that fails to parse leaves Modified empty and is logged
                                // only while history logging is on.
                                var dateTime = DateTime.ParseExact(folder.Modified, "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
                                history.Modified = dateTime.ToString("g");
                            }
                            catch(Exception ex)
                            {
                                if (LogVersionHistory)
                                {
                                    string location = string.Format("{0}: {1}", GetType().Name, MethodInfo.GetCurrentMethod());
                                    LogError(ex.Message, location, ex);
                                }
                            }
                            history.IsFolder = true;
                            history.Device = device;

                            organized[pair.Key].Add(history);
                            LogHistory(string.Format("Added to folder table \"{0}\": Name = {1}, Display name = {2}, Original name = {3}, Full path = {4}, Transport path = {5}, Modified = {6}", 
                                    pair.Key, 
                                    history.Name, 
                                    history.DisplayName, 
                                    history.OriginalName, 
                                    history.FullPath, 
                                    history.TransportPath, 
                                    history.Modified));
                        }
                        catch { }
                    }
                }
                catch { }
            }

            return organized;
        }

        /// <summary>
        /// Same grouping and numbering as GetFolderVersions, for files, and it also fills Size. The
        /// key is the text before the stamp, so it has no extension: report.txt and report.doc
        /// versions share one group and one count.
        /// </summary>
        protected Dictionary<string, List<HistoryInfo>> GetFileVersions(VelroTorDevice device, IEnumerable<VelroTorFile> files)
        {
            if(null == files)
            {
                LogHistory("No deleted files");
                return null;
            }

            Dictionary<string, List<HistoryInfo>> organized = new Dictionary<string, List<HistoryInfo>>();
            Dictionary<string, List<VelroTorFile>> unorganized = new Dictionary<string, List<VelroTorFile>>();
            foreach (var file in files)
            {
                var splits = Regex.Split(file.Name, VersionPattern.ToString());
                if (null == splits || 0 == splits.Length)
                {
                    LogHistory(string.Format("\"{0}\" is not versioned", file.FullPath));
                    continue;
                }
                if (!unorganized.ContainsKey(splits[0]))
                {
                    unorganized.Add(splits[0], new List<VelroTorFile>());
                    LogHistory(string.Format("Added deleted file \"{0}\"", splits[0]));
                }
                unorganized[splits[0]].Add(file);
                LogHistory(string.Format("Added \"{0}\" to deleted file \"{1}\"", file.FullPath, splits[0]));
            }

            foreach (var pair in unorganized)
            {
                try
                {
                    var reversed = ReverseFileList(pair.Value);
                    var version = 0;
                    foreach (var file in reversed)
                    {
                        try
                        {
                            if (!organized.ContainsKey(pair.Key))
                            {
                                organized.Add(pair.Key, new List<HistoryInfo>());
                            }

                            var history = new HistoryInfo();
                            history.Name = file.Name;
                            version++;
                            string versionsAgo = (1 == version) ? string.Format(VersionLabel, version) : string.Format(VersionsLabel, version);
                            history.DisplayName = string.Format("{0} ({1})", pair.Key, versionsAgo);
                            // Example: the stored name report-1111-22-33_44-55-66-777.txt has the
                            // key report and gets the OriginalName report.txt.
                            history.OriginalName = pair.Key + Path.GetExtension(history.Name);
                            history.FullPath = GetRemoteDisplayPath(file.FullPath);
                            history.TransportPath = file.TransportPath;
                            try
                            {
                                var dateTime = DateTime.ParseExact(file.Modified, "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
                                history.Modified = dateTime.ToString("g");
                            }
                            catch (Exception ex)
                            {
                                if(LogVersionHistory)
                                {
                                    string location = string.Format("{0}: {1}", GetType().Name, MethodInfo.GetCurrentMethod());
                                    LogError(ex.Message, location, ex);
                                }
                            }
                            history.IsFolder = false;
                            history.Size = file.Size.TotalString("#0.00");
                            history.Device = device;
                            organized[pair.Key].Add(history);
                            LogHistory(string.Format("Added to deleted files for \"{0}\": Name = {1}, Display name = {2}, Original name = {3}, Full path = {4}, Transport path = {5}, Modified = {6}",
                                    pair.Key,
                                    history.Name,
                                    history.DisplayName,
                                    history.OriginalName,
                                    history.FullPath,
                                    history.TransportPath,
                                    history.Modified));
                        }
                        catch { }
                    }
                }
                catch { }
            }

            return organized;
        }
        #endregion

        #region Version History
        public SortableObservableCollection<HistoryInfo> VersionHistoryList { get; private set; }
        public HistoryInfo SelectedVersionHistory { get; set; }
        public HistoryInfo VersionHistoryFile { get; set; }

        /// <summary>
        /// Version-history counterpart of ClearDeleteHistory, with the same notifications.
        /// </summary>
        protected void ClearVersionHistory()
        {
            VersionHistoryFile = null;
            SelectedVersionHistory = null;
            VersionHistoryList.Clear();
            OnPropertyChanged("VersionHistoryFile");
            OnPropertyChanged("SelectedVersionHistory");
            OnPropertyChanged("VersionHistoryDropTipVisibility");
        }

        /// <summary>
        /// Describes the chosen local file, including its last-write time in default ToString form
        /// and its size. A file that no longer exists clears the version-history state instead.
        /// </summary>
        protected void SetVersionHistoryFile(VelroTorDevice device, string path)
        {
            var fileInfo = new FileInfo(path);
            if (fileInfo.Exists)
            {
                if (null == VersionHistoryFile)
                {
                    VersionHistoryFile = new HistoryInfo();
                }

                VersionHistoryFile.Name = fileInfo.Name;
                VersionHistoryFile.DisplayName = fileInfo.Name;
                VersionHistoryFile.OriginalName = fileInfo.Name;
                VersionHistoryFile.FullPath = fileInfo.FullName;
                VersionHistoryFile.TransportPath = fileInfo.FullName;
                VersionHistoryFile.Modified = fileInfo.LastWriteTime.ToString();
                VersionHistoryFile.Size = ((ulong)fileInfo.Length).TotalString("#0.00");
                VersionHistoryFile.IsFolder = false;
                VersionHistoryFile.Device = device;
            }
            else
            {
                ClearVersionHistory();
            }

            OnPropertyChanged("VersionHistoryFile");
            OnPropertyChanged("VersionHistoryDropTipVisibility");
        }

        /// <summary>
        /// Lists earlier versions of one local file. The file must exist, GetHistoryInfo maps it to
        /// a device and remote path, and GetVersions with DirType.Changed returns the stored
        /// versions, which are numbered newest first into VersionHistoryList. Unlike the folder
        /// case, the path is used as given and the channel keeps its default timeout.
        /// </summary>
        public void GetPreviousVersions(string path)
        {
            if(!File.Exists(path))
            {
                MessageBox.Show(MainWindow, LocaleMgr.Instance.LookupString("HISTORY_INVALID_FILE_PATH_inf", "VelroTor"), LocaleMgr.Instance.LookupString("MAIN_win", "VelroTor"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            try
            {
                ShowWaitCursor(true);

                var historyInfo = GetHistoryInfo(path);
                if(null == historyInfo)
                {
                    MessageBox.Show(MainWindow, LocaleMgr.Instance.LookupString("HISTORY_INVALID_FILE_PATH_inf", "VelroTor"), LocaleMgr.Instance.LookupString("MAIN_win", "VelroTor"), MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                SetVersionHistoryFile(historyInfo.Device, path);

                try
                {
                    using (var comm = VelroTorCommunicationEndpoint.GetInstance())
                    {
                        NoService = false;
                        var versions = comm.GetVersions(historyInfo.Device, historyInfo.FullPath, DirType.Changed);
                        var history = PopulatePreviousVersions(historyInfo.Device, versions);
                        SetHistoryList(VersionHistoryList, history);
                    }
                }
                catch (FaultException<VelroTorFault>)
                {
                    ClearVersionHistory();
                    throw;
                }
                catch (Exception ex)
                {
                    ClearVersionHistory();
                    if (ex is EndpointNotFoundException)
                    {
                        NoService = true;
                    }
            
                    throw;
                }
            }
            catch (Exception)
            {
                MessageBox.Show(MainWindow, LocaleMgr.Instance.LookupString("ALERT_INVALID_SYSTEMINFO_inf", "VelroTor"), LocaleMgr.Instance.LookupString("MAIN_win", "VelroTor"), MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            finally
            {
                ShowWaitCursor(false);
                OnPropertyChanged("VersionHistoryVisibility");
                OnPropertyChanged("NoVersionHistoryVisibility");
            }
        }

        /// <summary>
        /// Numbers all returned files as one sequence after sorting them newest first by name,
        /// without grouping by base name. DisplayName is just the version label, and OriginalName
        /// is the text before the stamp plus the stored name's extension. A null input gives an
        /// empty list.
        /// </summary>
        protected List<HistoryInfo> PopulatePreviousVersions(VelroTorDevice device, IEnumerable<VelroTorFile> files)
        {
            if (null == files)
            {
                LogHistory("No previous files");
                return new List<HistoryInfo>();
            }

            List<HistoryInfo> infoList = new List<HistoryInfo>();
            var reversed = ReverseFileList(files);
            int version = 0;
            foreach (var file in reversed)
            {
                try
                {
                    var splits = Regex.Split(file.Name, VersionPattern.ToString());
                    if(null == splits || 0 == splits.Length)
                    {
                        LogHistory(string.Format("\"{0}\" is not versioned", file.FullPath));
                        continue;
                    }
                    var info = new HistoryInfo();
                    info.Name = file.Name;
                    info.FullPath = GetRemoteDisplayPath(file.FullPath);
                    info.TransportPath = file.TransportPath;
                    version++;
                    string versionsAgo = (1 == version) ? string.Format(VersionLabel, version) : string.Format(VersionsLabel, version);
                    info.DisplayName = versionsAgo;
                    info.OriginalName = splits[0] + Path.GetExtension(info.Name);
                    try
                    {
                        var dateTime = DateTime.ParseExact(file.Modified, "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
                        info.Modified = dateTime.ToString("g");
                    }
                    catch (Exception ex)
                    {
                        if (LogVersionHistory)
                        {
                            string location = string.Format("{0}: {1}", GetType().Name, MethodInfo.GetCurrentMethod());
                            LogError(ex.Message, location, ex);
                        }
                    }
                    info.Size = file.Size.TotalString("#0.00");
                    info.IsFolder = false;
                    info.Device = device;
                    infoList.Add(info);
                    LogHistory(string.Format("Added to list of previous file versions: Name = {0}, Display name = {1}, Original name = {2}, Full path = {3}, Transport path = {4}, Modified = {5}",
                            info.Name,
                            info.DisplayName,
                            info.OriginalName,
                            info.FullPath,
                            info.TransportPath,
                            info.Modified));
                }
                catch (Exception ex)
                {
                    string location = string.Format("{0}: {1}", GetType().Name, MethodInfo.GetCurrentMethod());
                    LogError(ex.Message, location, ex);
                }
            }

            return infoList;
        }
        #endregion

        #region Restore

        /// <summary>
        /// Lazily creates, under a lock on the PreferencesModel type, a duplex client whose
        /// InstanceContext is this model, so the service's OnRestore, OnRestoreComplete and
        /// OnRestoreFailed calls arrive on this instance. A faulted client is dropped and replaced
        /// on the next read. Each new client subscribes to the three callback names before it is
        /// handed out.
        /// </summary>
        protected RestoreClient RestoreClient
        {
            get
            {
                lock (typeof(PreferencesModel))
                {
                    if (null != _restoreService)
                    {
                        if (_restoreService.State == CommunicationState.Faulted)
                        {
                            _restoreService = null;
                        }
                    }

                    if (null == _restoreService)
                    {
                        var binding = VelroTorDataContracts.ServiceEndpoint.CreateBinding();
                        // Each user reaches its own restore service (ServiceEndpoint).
                        var address = VelroTorDataContracts.ServiceEndpoint.GetAddress("restoreservice");
                        var endPoint = new EndpointAddress(address);

                        var context = new InstanceContext(this);
                        _restoreService = new RestoreClient(context, binding, endPoint);
                        _restoreService.Subscribe("OnRestore");
                        _restoreService.Subscribe("OnRestoreComplete");
                        _restoreService.Subscribe("OnRestoreFailed");
                    }

                    return _restoreService;
                }
            }
        }
        private RestoreClient _restoreService;

        /// <summary>
        /// Set to the id sent with the most recent restore request.
        /// </summary>
        public Guid ProgressGuid { get; set; }
        public string ProgressFileName { get; set; }
        public string ProgressFileFullPath { get; set; }

        /// <summary>
        /// Localized format string with ProgressFileName as argument 0; the lookup is cached after
        /// its first non-empty result.
        /// </summary>
        public string ProgressFileInfo
        {
            get
            {
                if (string.IsNullOrEmpty(_progressFileInfoLabel))
                {
                    _progressFileInfoLabel = LocaleMgr.Instance.LookupString("PREF_PROGRESS_inf", "VelroTor");
                }

                return string.Format(_progressFileInfoLabel, ProgressFileName);
            }
        }

        /// <summary>
        /// Example: a ProgressValue of 42 gives (42%).
        /// </summary>
        public string ProgressStatusInfo
        {
            get
            {
                return string.Format("({0}%)", ProgressValue);
            }
        }

        public short ProgressValue { get; set; }

        /// <summary>
        /// True while no percentage has arrived yet or the service reports 0.
        /// </summary>
        public bool IsIndeterminate
        {
            get
            {
                return (0 == ProgressValue);
            }
        }

        protected string _progressFileInfoLabel = string.Empty;

        /// <summary>
        /// Set only while ShowProgressWindow's modal dialog is open; the restore callbacks close it
        /// through CloseProgressWindow.
        /// </summary>
        protected Progress _progressWindow;

        #region Commands
        public void OnViewDeletedContent()
        {
            ViewContent(SelectedDeleteHistory);
        }

        public void OnViewVersionContent()
        {
            ViewContent(SelectedVersionHistory);
        }

        /// <summary>
        /// Downloads one version of a file into the temp folder and hands it to Process.Start. Only
        /// the file-name part of Name is used, and the combined full path must still have the temp
        /// folder as its directory, compared without case; otherwise nothing happens. A copy left
        /// from before is deleted first, so File.Exists afterwards finds only a file this restore
        /// produced. DownloadHistoryFile returns only after its modal progress window has closed.
        /// </summary>
        public void ViewContent(HistoryInfo selectedHistory)
        {
            if (null == selectedHistory || selectedHistory.IsFolder)
            {
                return;
            }

            string path = string.Empty;
            try
            {
                var tempPath = Path.GetFullPath(Path.GetTempPath()); 
                var fileName = Path.GetFileName(selectedHistory.Name);
                if (string.IsNullOrEmpty(fileName))
                {
                    return;
                }

                path = Path.GetFullPath(Path.Combine(tempPath, fileName));
                if (!string.Equals(Path.GetDirectoryName(path), tempPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar), StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                if (File.Exists(path))
                {
                    File.Delete(path);
                }

                DownloadHistoryFile(path, selectedHistory);

                if (File.Exists(path))
                {
                    Process.Start(path);
                }
            }
            catch(Exception ex)
            {
                string location = string.Format("{0}: {1}", GetType().Name, MethodInfo.GetCurrentMethod());
                LogError(ex.Message, location, ex);
            }
        }

        public void OnRestoreDeletedVersion()
        {
            RestoreVersion(SelectedDeleteHistory, DeleteHistoryFolder);
        }


        public void OnRestorePreviousVersion()
        {
            RestoreVersion(SelectedVersionHistory, VersionHistoryFile);
        }

        /// <summary>
        /// Folders are saved through a folder browser that starts in the chosen local folder
        /// (historyInfo.FullPath) and proposes OriginalName as the new folder name; files go
        /// through a save dialog in the chosen file's directory. Folder entries are produced only
        /// by GetFolderVersions, and DownloadHistoryFolder reads its source from
        /// SelectedDeleteHistory rather than from selectedHistory. Any exception shows one generic
        /// warning.
        /// </summary>
        public void RestoreVersion(HistoryInfo selectedHistory, HistoryInfo historyInfo)
        {
            if (null == selectedHistory)
            {
                return;
            }

            try
            {
                if (selectedHistory.IsFolder)
                {
                    var folderBrowser = new FolderBrowser(string.Empty, null, null);
                    try
                    {
                        folderBrowser.Owner = MainWindow;
                    }
                    catch { }
                    folderBrowser.ShowNewFolder = true;
                    folderBrowser.ShowSaveAsFolder = true;
                    folderBrowser.SelectedFolder = historyInfo.FullPath;
                    folderBrowser.SaveAsFolderName = selectedHistory.OriginalName;

                    var result = folderBrowser.ShowDialog();
                    if (result.HasValue && result.Value)
                    {
                        DownloadHistoryFolder(Path.Combine(folderBrowser.SelectedFolder, folderBrowser.SaveAsFolderName));
                    }
                }
                else
                {
                    var directory = Path.GetDirectoryName(historyInfo.FullPath);
                    var initialFileName = selectedHistory.OriginalName;
                    var extension = Path.GetExtension(selectedHistory.OriginalName);

                    var dialog = new SaveFileDialog();
                    dialog.InitialDirectory = directory;
                    dialog.FileName = initialFileName;
                    // Example: the extension .txt gives the filter (*.txt)|*.txt; with no
                    // extension, the dialog has no filter.
                    dialog.Filter = string.IsNullOrEmpty(extension) ? string.Empty : string.Format("(*{0})|*{0}", extension);
                    var result = dialog.ShowDialog();
                    if (result.HasValue && result.Value)
                    {
                        // Appends the original extension when the typed name lacks it, so copy
                        // becomes copy.txt. With an empty extension, EndsWith always matches and
                        // the name is kept as typed.
                        var path = dialog.FileName.EndsWith(extension) ? dialog.FileName : dialog.FileName + extension;
                        DownloadHistoryFile(path, selectedHistory);
                    }
                }
            }
            catch (Exception)
            {
                MessageBox.Show(MainWindow, LocaleMgr.Instance.LookupString("ALERT_INVALID_SYSTEMINFO_inf", "VelroTor"), LocaleMgr.Instance.LookupString("MAIN_win", "VelroTor"), MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
        #endregion

        #region Utility
        /// <summary>
        /// Starts the restore without waiting for it. The tuple carries the source TransportPath,
        /// the destination in WinApi.GetVolumeName form and a new GUID, which is also stored in
        /// ProgressGuid. FromAsync begins the call and the returned task is dropped;
        /// ShowProgressWindow then blocks this thread in a modal dialog until a callback closes it.
        /// The exceptions caught here are those thrown while starting the call or showing the
        /// window.
        /// </summary>
        protected void DownloadHistoryFile(string path, HistoryInfo selectedHistory)
        {
            try
            {
                ProgressFileName = Path.GetFileName(path);

                var tupleData = new TupleOfstringstringNullableOfguidxJG7nVzP();
                tupleData.m_Item1 = selectedHistory.TransportPath;
                tupleData.m_Item2 = WinApi.GetVolumeName(path);
                tupleData.m_Item3 = new Guid?(Guid.NewGuid());
                ProgressGuid = tupleData.m_Item3.Value;

                Task<bool>.Factory.FromAsync(RestoreClient.BeginRestoreFile, RestoreClient.EndRestoreFile, tupleData, null);
                ShowProgressWindow();
            }
            catch (FaultException<VelroTorFault> ex)
            {
                string location = string.Format("{0}: {1}", GetType().Name, MethodInfo.GetCurrentMethod());
                LogError(ex.Message, location, ex);
            }
            catch (Exception ex)
            {
                string location = string.Format("{0}: {1}", GetType().Name, MethodInfo.GetCurrentMethod());
                LogError(ex.Message, location, ex);
            }
        }

        /// <summary>
        /// Same as DownloadHistoryFile for a folder: the source is SelectedDeleteHistory's
        /// TransportPath, and path is the destination folder.
        /// </summary>
        protected void DownloadHistoryFolder(string path)
        {
            try
            {
                ProgressFileName = Path.GetFileName(path);

                var tupleData = new TupleOfstringstringNullableOfguidxJG7nVzP();
                tupleData.m_Item1 = SelectedDeleteHistory.TransportPath;
                tupleData.m_Item2 = WinApi.GetVolumeName(path);
                tupleData.m_Item3 = new Guid?(Guid.NewGuid());
                ProgressGuid = tupleData.m_Item3.Value;

                Task<bool>.Factory.FromAsync(RestoreClient.BeginRestoreFolder, RestoreClient.EndRestoreFolder, tupleData, null);
                ShowProgressWindow();
            }
            catch (FaultException<VelroTorFault> ex)
            {
                string location = string.Format("{0}: {1}", GetType().Name, MethodInfo.GetCurrentMethod());
                LogError(ex.Message, location, ex);
            }
            catch (Exception ex)
            {
                string location = string.Format("{0}: {1}", GetType().Name, MethodInfo.GetCurrentMethod());
                LogError(ex.Message, location, ex);
            }
        }

        /// <summary>
        /// ShowDialog blocks until the window closes, so _progressWindow is set only while the
        /// dialog is open. The finally clears it whether the window closed normally or threw.
        /// </summary>
        protected void ShowProgressWindow()
        {
            try
            {
                _progressWindow = new Progress();
                _progressWindow.Owner = MainWindow;
                _progressWindow.DataContext = this;
                _progressWindow.ShowDialog();
            }
            catch { }
            finally
            {
                _progressWindow = null;
            }
        }

        /// <summary>
        /// Closing is best effort: any exception is swallowed, and the field is cleared either way,
        /// so a second call does nothing.
        /// </summary>
        protected void CloseProgressWindow()
        {
            try
            {
                if (null != _progressWindow)
                {
                    _progressWindow.Close();
                }
            }
            catch { }
            finally
            {
                _progressWindow = null;
            }
        }

        protected void OnCancelProgress()
        {
        }
        #endregion
        #endregion

        #region RestoreCallback

        /// <summary>
        /// Progress callback from the restore service. It copies the file details and percentage
        /// into the progress properties and raises their changes, including the two derived
        /// properties. Reaching 100 closes the progress window, so OnRestoreComplete may find it
        /// already closed, which CloseProgressWindow tolerates.
        /// </summary>
        public void OnRestore(string fullPath, string name, short percent, Guid id)
        {
            ProgressFileFullPath = fullPath;
            ProgressFileName = name;
            ProgressValue = percent;

            OnPropertyChanged("ProgressFileInfo");
            OnPropertyChanged("ProgressStatusInfo");
            OnPropertyChanged("ProgressValue");
            OnPropertyChanged("IsIndeterminate");

            if (100 == percent)
            {
                CloseProgressWindow();
            }
        }

        public void OnRestoreComplete(Guid id)
        {
            CloseProgressWindow();
        }

        /// <summary>
        /// Closes the progress window, then shows the localized failure text with the full path as
        /// argument 0. The hResult and id arguments are not used.
        /// </summary>
        public void OnRestoreFailed(string fullPath, string name, int hResult, Guid id)
        {
            CloseProgressWindow();
            MessageBox.Show(MainWindow, string.Format(LocaleMgr.Instance.LookupString("HISTORY_RESTORE_FAILED_inf", "VelroTor"), fullPath), LocaleMgr.Instance.LookupString("MAIN_win", "VelroTor"), MessageBoxButton.OK, MessageBoxImage.Warning);
        }
        #endregion

        #region RestoreCallBack Async
        /// <summary>
        /// These Begin and End forms return null and do nothing; all handling lives in the
        /// synchronous callback methods above.
        /// </summary>
        public IAsyncResult BeginOnRestore(string fullpath, string name, short percent, Guid guid, AsyncCallback callback, object asyncState)
        {
            return null;
        }

        public void EndOnRestore(IAsyncResult result)
        {

        }

        public IAsyncResult BeginOnRestoreComplete(Guid guid, AsyncCallback callback, object asyncState)
        {
            return null;
        }

        public void EndOnRestoreComplete(IAsyncResult result)
        {

        }

        public IAsyncResult BeginOnRestoreFailed(string fullpath, string name, int hresult, Guid guid, AsyncCallback callback, object asyncState)
        {
            return null;
        }

        public void EndOnRestoreFailed(IAsyncResult result)
        {

        }
        #endregion

        #region Update
        /// <summary>
        /// Timer tick, run on a thread-pool thread. The service check comes first, so a reconnect
        /// rebuilds Devices before the name refresh and the changed-device check read it.
        /// </summary>
        protected void OnTimer()
        {
            CheckService();
            UpdateDeviceInfo();
            CheckChangedDevices();
        }
        #endregion

        #region Log Version History
        /// <summary>
        /// Off by default; gates LogHistory and the logging of Modified parse failures.
        /// </summary>
        public bool LogVersionHistory { get; set; }

        /// <summary>
        /// Flips the toggle and reports the new state. The setting lives only in this model and is
        /// never sent to the service.
        /// </summary>
        protected void OnLogVersionHistory()
        {
            try
            {
                LogVersionHistory = !LogVersionHistory;
                MessageBox.Show(MainWindow, string.Format("File History logging is {0}", LogVersionHistory ? "ON" : "OFF"), LocaleMgr.Instance.LookupString("MAIN_win", "VelroTor"));
            }
            catch (Exception ex)
            {
                MessageBox.Show(MainWindow, ex.Message);
            }
        }
        #endregion

        #region Log Debug
        /// <summary>
        /// Reads a fresh copy of the user settings from the service, flips DebugLogging, makes
        /// OrionLogging follow it and writes the copy back. Because it works on its own copy,
        /// UserPreferences keeps the old logging values, and a later OnApply sends those values
        /// back.
        /// </summary>
        protected void OnLogDebug()
        {
            try
            {
                using (var comm = VelroTorCommunicationEndpoint.GetInstance())
                {
                    NoService = false;
                    var userPrefs = comm.UserSettings;
                    userPrefs.DebugLogging = !userPrefs.DebugLogging;
                    userPrefs.OrionLogging = userPrefs.DebugLogging;
                    comm.UserSettings = userPrefs;
                    MessageBox.Show(MainWindow, string.Format("Debug logging is {0}", userPrefs.DebugLogging ? "ON" : "OFF"), LocaleMgr.Instance.LookupString("MAIN_win", "VelroTor"));
                }
            }
            catch (FaultException<VelroTorFault> ex)
            {
                MessageBox.Show(MainWindow, ex.Message);
            }
            catch (Exception ex)
            {
                MessageBox.Show(MainWindow, ex.Message);
            }
        }
        #endregion

        #region Google Analytics
        /// <summary>
        /// Same read, flip and write pattern, for SandboxGoogleAnalytics.
        /// </summary>
        protected void OnGoogleAnalytics()
        {
            try
            {
                using (var comm = VelroTorCommunicationEndpoint.GetInstance())
                {
                    NoService = false;
                    var userPrefs = comm.UserSettings;
                    userPrefs.SandboxGoogleAnalytics = !userPrefs.SandboxGoogleAnalytics;
                    comm.UserSettings = userPrefs;
                    MessageBox.Show(MainWindow, string.Format("Test Google Analytics is {0}", userPrefs.SandboxGoogleAnalytics ? "ON" : "OFF"), LocaleMgr.Instance.LookupString("MAIN_win", "VelroTor"));
                }
            }
            catch (FaultException<VelroTorFault> ex)
            {
                MessageBox.Show(MainWindow, ex.Message);
            }
            catch (Exception ex)
            {
                MessageBox.Show(MainWindow, ex.Message);
            }
        }
        #endregion

        #region Commands
        /// <summary>
        /// Matches a hyphen followed by fixed-width digit groups in the shape
        /// -dddd-dd-dd_dd-dd-dd-ddd. Regex.Split on it leaves the name's stem before the match and
        /// the rest, such as an extension, after it.
        /// </summary>
        public static Regex VersionPattern = new Regex("-[0-9]{4}-[0-9]{2}-[0-9]{2}_[0-9]{2}-[0-9]{2}-[0-9]{2}-[0-9]{3}");

        /// <summary>
        /// Each command is created on first read and then reused. Every handler runs inside
        /// lock(this), so command handlers on this instance run one at a time; the worker threads
        /// started by DoAddDevice and DoRemoveDevice do not take this lock.
        /// </summary>
        public ICommand LogVersionHistoryCommand
        {
            get
            {
                if (null == logVersionHistoryCommand)
                {
                    logVersionHistoryCommand = new RelayCommand((param) =>
                    {
                        lock (this)
                        {
                            OnLogVersionHistory();
                        }
                    }
                    );
                }

                return logVersionHistoryCommand;
            }
        }

        public ICommand LogDebugCommand
        {
            get
            {
                if (null == logDebugCommand)
                {
                    logDebugCommand = new RelayCommand((param) =>
                    {
                        lock (this)
                        {
                            OnLogDebug();
                        }
                    }
                    );
                }

                return logDebugCommand;
            }
        }

        public ICommand GoogleAnalyticsCommand
        {
            get
            {
                if (null == googleAnalyticsCommand)
                {
                    googleAnalyticsCommand = new RelayCommand((param) =>
                    {
                        lock (this)
                        {
                            OnGoogleAnalytics();
                        }
                    }
                    );
                }

                return googleAnalyticsCommand;
            }
        }

        public ICommand ApplyCommand
        {
            get
            {
                if (null == applyCommand)
                {
                    applyCommand = new RelayCommand((param) =>
                    {
                        lock (this)
                        {
                            OnApply();
                        }
                    }
                    );
                }

                return applyCommand;
            }
        }

        public ICommand CreateWD2goCommand
        {
            get
            {
                if (null == createWD2goCommand)
                {
                    createWD2goCommand = new RelayCommand((param) =>
                    {
                        lock (this)
                        {
                            OnCreateWD2go();
                        }
                    }
                    );
                }

                return createWD2goCommand;
            }
        }

        /// <summary>
        /// The parameter is passed on as SelectionChangedEventArgs and becomes null for any other
        /// type. OnAddDevice treats null as a direct request to launch the wizard.
        /// </summary>
        public ICommand AddDeviceCommand
        {
            get
            {
                if (null == addDeviceCommand)
                {
                    addDeviceCommand = new RelayCommand((param) =>
                    {
                        lock (this)
                        {
                            OnAddDevice(param as System.Windows.Controls.SelectionChangedEventArgs);
                        }
                    },
                    (param) =>
                    {
                        return true;
                    });
                }

                return addDeviceCommand;
            }
        }

        /// <summary>
        /// Can execute only while at least one real device is configured; the code paths that
        /// change the device list raise a change named CanExecuteRemoveDevice.
        /// </summary>
        public ICommand RemoveDeviceCommand
        {
            get
            {
                if (null == removeDeviceCommand)
                {
                    removeDeviceCommand = new RelayCommand((param) =>
                    {
                        lock (this)
                        {
                            OnRemoveDevice(param as System.Windows.Controls.SelectionChangedEventArgs);
                        }
                    },
                    (param) =>
                    {
                        return CanExecuteRemoveDevice;
                    });
                }

                return removeDeviceCommand;
            }
        }

        protected bool CanExecuteRemoveDevice
        {
            get
            {
                return (0 < ConfiguredDevices);
            }
        }

        /// <summary>
        /// Command given to every real device entry; selecting such an entry shows that device's
        /// sync pairs.
        /// </summary>
        public ICommand ShowSyncPairsCommand
        {
            get
            {
                if (null == showSyncPairsCommand)
                {
                    showSyncPairsCommand = new RelayCommand((param) =>
                    {
                        lock (this)
                        {
                            OnShowSyncPairs(param as System.Windows.Controls.SelectionChangedEventArgs);
                        }
                    }
                    );
                }

                return showSyncPairsCommand;
            }
        }

        public ICommand AddSyncPairCommand
        {
            get
            {
                if (null == addSyncPairCommand)
                {
                    addSyncPairCommand = new RelayCommand((param) =>
                        {
                            lock (this)
                            {
                                OnAddSyncPair();
                            }
                        }
                    );
                }

                return addSyncPairCommand;
            }
        }

        public ICommand RemoveSyncPairCommand
        {
            get
            {
                if (null == removeSyncPairCommand)
                {
                    removeSyncPairCommand = new RelayCommand((param) =>
                        {
                            lock (this)
                            {
                                OnRemoveSyncPair();
                            }
                        }
                    );
                }

                return removeSyncPairCommand;
            }
        }

        public ICommand ViewVersionContentCommand
        {
            get
            {
                if (null == viewVersionContentCommand)
                {
                    viewVersionContentCommand = new RelayCommand((param) =>
                    {
                        lock (this)
                        {
                            OnViewVersionContent();
                        }
                    }
                    );
                }

                return viewVersionContentCommand;
            }
        }

        public ICommand ViewDeletedContentCommand
        {
            get
            {
                if (null == viewDeletedContentCommand)
                {
                    viewDeletedContentCommand = new RelayCommand((param) =>
                    {
                        lock (this)
                        {
                            OnViewDeletedContent();
                        }
                    }
                    );
                }

                return viewDeletedContentCommand;
            }
        }

        public ICommand RestorePreviousVersionCommand
        {
            get
            {
                if (null == restorePreviousVersionCommand)
                {
                    restorePreviousVersionCommand = new RelayCommand((param) =>
                        {
                            lock (this)
                            {
                                OnRestorePreviousVersion();
                            }
                        });
                }

                return restorePreviousVersionCommand;
            }
        }

        public ICommand RestoreDeletedVersionCommand
        {
            get
            {
                if (null == restoreDeletedVersionCommand)
                {
                    restoreDeletedVersionCommand = new RelayCommand((param) =>
                        {
                            lock (this)
                            {
                                OnRestoreDeletedVersion();
                            }
                        }
                    );
                }

                return restoreDeletedVersionCommand;
            }
        }

        public ICommand ProgressCancelCommand
        {
            get
            {
                if (null == progressCancelCommand)
                {
                    progressCancelCommand = new RelayCommand((param) =>
                        {
                            lock (this)
                            {
                                OnCancelProgress();
                            }
                        }
                    );
                }

                return progressCancelCommand;
            }
        }

        /// <summary>
        /// Backing fields for the lazily created commands; each stays null until its property is
        /// first read.
        /// </summary>
        protected ICommand logVersionHistoryCommand;
        protected ICommand logDebugCommand;
        protected ICommand googleAnalyticsCommand;
        protected ICommand applyCommand;
        protected ICommand createWD2goCommand;
        protected ICommand addDeviceCommand;
        protected ICommand removeDeviceCommand;
        protected ICommand showSyncPairsCommand;
        protected ICommand addSyncPairCommand;
        protected ICommand removeSyncPairCommand;
        protected ICommand viewVersionContentCommand;
        protected ICommand viewDeletedContentCommand;
        protected ICommand restorePreviousVersionCommand;
        protected ICommand restoreDeletedVersionCommand;
        protected ICommand progressCancelCommand;
        #endregion

        #region Logging
        /// <summary>
        /// Settable; the constructor assigns DoLogMessage and DoLogError, which pass MainWindow
        /// along to Log.
        /// </summary>
        public LogMessageDelegate<string, string> LogMessage { get; set; }
        public LogErrorDelegate<string, string, Exception> LogError { get; set; }

        public void DoLogMessage(string message, string location = "")
        {
            Log.LogMessage(MainWindow, message, location, false);
        }

        public void DoLogError(string message, string location = "", Exception ex = null)
        {
            Log.LogError(MainWindow, message, location, ex);
        }
        #endregion
    }
}
