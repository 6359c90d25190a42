namespace VelroTorConfiguration
{
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Reflection;
    using System.Threading;
    using System.Windows;
    using System.Windows.Input;
    using ObsaVio.DevicePlugin;
    using VelroTorConfiguration.ViewModels;
    using WDLocale;
    using WDUtilities;

    /// <summary>
    /// The wizard's pages after the install: choose a NAS found on the local network, log in and
    /// configure it for sync (auto-migrate), the remote-access account and the last page. The
    /// setup's InstallModel adds the install pages; the settings window shows these pages alone to
    /// add a device. The view is VelroTorBA.View; pages are shown on VelroTorBA.Dispatcher.
    /// </summary>
    public class OnBoardModel : INotifyPropertyChanged
    {
        #region Types
        /// <summary>
        /// The wizard's pages.
        /// </summary>
        public enum PageType
        {
            Page_None,
            Page_Welcome,
            Page_Installing,
            Page_Uninstall,
            Page_Uninstalling,
            Page_Finish,
            Page_ChooseNAS,
            Page_AutoMigrate,
            Page_WD2go,
            Page_NearlyDone,
            Page_Congrats,
        }

        /// <summary>
        /// Writes a message to the log; the location is optional.
        /// </summary>
        public delegate void LogMessageHandler(string message, string location = null);

        /// <summary>
        /// Writes an error to the log.
        /// </summary>
        public delegate void LogErrorHandler(string message, string location, Exception exception);
        #endregion Types

        #region Fields
        /// <summary>
        /// The SSDP search type answered by every device; the devices kept are those a device
        /// plug-in knows.
        /// </summary>
        private const string RootDeviceType = "upnp:rootdevice";

        /// <summary>
        /// The vendor id the device plug-ins are looked up with.
        /// </summary>
        private const string VendorID = "1058";

        protected ICommand closeCommand;
        private ICommand nextCommand;
        private ICommand backCommand;
        private ICommand wd2goSignInCommand;
        private ICommand createWD2goCommand;
        private PageType currentPage = PageType.Page_None;
        private SyncDeviceViewModel selectedDevice;
        private WDUPnP.UPnP discovery;
        private string progressDesc = string.Empty;
        private bool isBusy;
        private bool autoMigrateDocuments;
        private bool autoMigratePictures;
        private bool autoMigrateMovies;
        private bool autoMigrateMusic;
        private string wd2goEmail = string.Empty;
        #endregion Fields

        #region Constructor
        /// <summary>
        /// Logs to the program's log. When the view already exists (the settings window made it),
        /// the wizard starts at the device choice; the setup sets its first page after detection.
        /// </summary>
        public OnBoardModel()
        {
            Devices = new ObservableCollection<SyncDeviceViewModel>();
            LogMessage = (message, location) => Log.LogMessage(message, location);
            LogError = (message, location, exception) => Log.LogError(message, location, exception);
            if (null != VelroTorBA.View)
            {
                CurrentPage = PageType.Page_ChooseNAS;
            }
        }
        #endregion Constructor

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion INotifyPropertyChanged

        #region Properties
        public LogMessageHandler LogMessage { get; set; }

        public LogErrorHandler LogError { get; set; }

        /// <summary>
        /// The wizard's window.
        /// </summary>
        public AssistantView View
        {
            get { return VelroTorBA.View; }
        }

        public string Title
        {
            get { return LocaleMgr.Instance.LookupString("MAIN_win", "VelroTor"); }
        }

        /// <summary>
        /// Setting a page shows it and updates the buttons.
        /// </summary>
        public PageType CurrentPage
        {
            get
            {
                return this.currentPage;
            }

            set
            {
                this.currentPage = value;
                OnPropertyChanged("CurrentPage");
                ShowContent();
                OnPropertyChanged("ShowPageProgress");
                OnPropertyChanged("ShowCancel");
                OnPropertyChanged("ShowNext");
                OnPropertyChanged("ShowBack");
                OnPropertyChanged("ShowShield");
                OnPropertyChanged("NextText");
                OnPropertyChanged("NextEnabled");
            }
        }

        /// <summary>
        /// The NAS devices found on the local network that a device plug-in knows.
        /// </summary>
        public ObservableCollection<SyncDeviceViewModel> Devices { get; private set; }

        public SyncDeviceViewModel SelectedDevice
        {
            get
            {
                return this.selectedDevice;
            }

            set
            {
                this.selectedDevice = value;
                OnPropertyChanged("SelectedDevice");
                OnPropertyChanged("NextEnabled");
            }
        }

        /// <summary>
        /// What the wizard is doing while it talks to the device.
        /// </summary>
        public string ProgressDesc
        {
            get { return this.progressDesc; }
        }

        public bool IsBusy
        {
            get { return this.isBusy; }
        }

        public bool AutoMigrateDocuments
        {
            get { return this.autoMigrateDocuments; }
            set { this.autoMigrateDocuments = value; OnPropertyChanged("AutoMigrateDocuments"); }
        }

        public bool AutoMigratePictures
        {
            get { return this.autoMigratePictures; }
            set { this.autoMigratePictures = value; OnPropertyChanged("AutoMigratePictures"); }
        }

        public bool AutoMigrateMovies
        {
            get { return this.autoMigrateMovies; }
            set { this.autoMigrateMovies = value; OnPropertyChanged("AutoMigrateMovies"); }
        }

        public bool AutoMigrateMusic
        {
            get { return this.autoMigrateMusic; }
            set { this.autoMigrateMusic = value; OnPropertyChanged("AutoMigrateMusic"); }
        }

        /// <summary>
        /// True once a device has been added to the service.
        /// </summary>
        public bool NewDeviceConfigured { get; set; }

        /// <summary>
        /// The e-mail address of the remote-access account.
        /// </summary>
        public string WD2goEmail
        {
            get { return this.wd2goEmail; }
            set { this.wd2goEmail = value; OnPropertyChanged("WD2goEmail"); }
        }

        public string WD2goLoginHeader
        {
            get { return MirrormanHelper.WD2GO_LOGIN_VAR_hdr; }
        }

        public string WD2goLoginInfo
        {
            get { return MirrormanHelper.WD2GO_LOGIN_VAR_inf; }
        }

        public string CreateWD2goInfo
        {
            get { return MirrormanHelper.CREATE_WD2GO_ACCT_BRIEF1_VAR_inf; }
        }

        public string CongratsInfo
        {
            get
            {
                string name = (null == SelectedDevice) ? string.Empty : SelectedDevice.Name;
                return string.Format(LocaleMgr.Instance.LookupString("CONGRATS_VAR_inf", "VelroTor"), name);
            }
        }
        #endregion Properties

        #region Buttons
        public virtual bool ShowPageProgress
        {
            get { return true; }
        }

        public virtual bool ShowCancel
        {
            get { return PageType.Page_Congrats != CurrentPage && PageType.Page_Finish != CurrentPage; }
        }

        public virtual bool ShowNext
        {
            get { return PageType.Page_None != CurrentPage; }
        }

        public virtual bool ShowBack
        {
            get { return PageType.Page_AutoMigrate == CurrentPage; }
        }

        public virtual string NextText
        {
            get
            {
                return LocaleMgr.Instance.LookupString((PageType.Page_Congrats == CurrentPage) ? "FINISH_btn" : "NEXT_btn", "VelroTor");
            }
        }

        /// <summary>
        /// Next waits while the device is being configured, and for a device to be chosen.
        /// </summary>
        public virtual bool NextEnabled
        {
            get
            {
                return !IsBusy && (PageType.Page_ChooseNAS != CurrentPage || null != SelectedDevice);
            }
        }

        public ICommand NextCommand
        {
            get
            {
                if (null == this.nextCommand)
                {
                    this.nextCommand = new RelayCommand((param) => OnNext());
                }
                return this.nextCommand;
            }
        }

        public ICommand BackCommand
        {
            get
            {
                if (null == this.backCommand)
                {
                    this.backCommand = new RelayCommand((param) => OnBack());
                }
                return this.backCommand;
            }
        }

        /// <summary>
        /// Closes the wizard.
        /// </summary>
        public virtual ICommand CloseCommand
        {
            get
            {
                if (null == this.closeCommand)
                {
                    this.closeCommand = new RelayCommand((param) =>
                    {
                        if (null != this.View)
                        {
                            this.View.Close();
                        }
                    });
                }
                return this.closeCommand;
            }
        }

        /// <summary>
        /// Signs in to the remote-access account with the e-mail address and password (a
        /// Tuple&lt;string, ShowPasswordBox&gt; from LoginParametersConverter).
        /// </summary>
        public ICommand WD2goSignInCommand
        {
            get
            {
                if (null == this.wd2goSignInCommand)
                {
                    this.wd2goSignInCommand = new RelayCommand((param) =>
                    {
                        Tuple<string, ShowPasswordBox> login = param as Tuple<string, ShowPasswordBox>;
                        if (null != login)
                        {
                            WD2goSignIn(login.Item1, login.Item2.Password);
                        }
                    });
                }
                return this.wd2goSignInCommand;
            }
        }

        /// <summary>
        /// Creates a remote-access account for WD2goEmail on the chosen device.
        /// </summary>
        public ICommand CreateWD2goCommand
        {
            get
            {
                if (null == this.createWD2goCommand)
                {
                    this.createWD2goCommand = new RelayCommand((param) => CreateWD2go());
                }
                return this.createWD2goCommand;
            }
        }

        /// <summary>
        /// Next on the device set-up pages: the chosen device is configured in the background,
        /// and the device view model moves the wizard on when it is done.
        /// </summary>
        public virtual void OnNext()
        {
            switch (CurrentPage)
            {
                case PageType.Page_ChooseNAS:
                    SyncDeviceViewModel device = SelectedDevice;
                    if (null != device)
                    {
                        RunInBackground(() => device.GetAutoMigrate());
                    }
                    break;
                case PageType.Page_AutoMigrate:
                    bool documents = AutoMigrateDocuments;
                    bool pictures = AutoMigratePictures;
                    bool movies = AutoMigrateMovies;
                    bool music = AutoMigrateMusic;
                    RunInBackground(() => SelectedDevice.ConfigureForSync(documents, pictures, movies, music));
                    break;
                case PageType.Page_WD2go:
                case PageType.Page_NearlyDone:
                    CurrentPage = PageType.Page_Congrats;
                    break;
                case PageType.Page_Congrats:
                    if (null != this.View)
                    {
                        this.View.Close();
                    }
                    break;
            }
        }

        public virtual void OnBack()
        {
            if (PageType.Page_AutoMigrate == CurrentPage)
            {
                CurrentPage = PageType.Page_ChooseNAS;
            }
        }
        #endregion Buttons

        #region Methods called by the device view models
        /// <summary>
        /// Shows what the wizard is doing; done clears the busy state.
        /// </summary>
        public void ShowProgressDesc(string desc, bool done)
        {
            this.progressDesc = desc;
            this.isBusy = !done;
            OnPropertyChanged("ProgressDesc");
            OnPropertyChanged("IsBusy");
            OnPropertyChanged("NextEnabled");
            VelroTorBA.Dispatcher.BeginInvoke(new Action(() => CommandManager.InvalidateRequerySuggested()));
        }

        public void WarnNoFirmwareVersion()
        {
            Log.ShowMessage(LocaleMgr.Instance.LookupString("FIRMWARE_VERSION_UNKNOWN_inf", "VelroTor"), false);
        }

        /// <summary>
        /// The firmware is older than the service needs; local tells a device on the local network.
        /// </summary>
        public void WarnNotCompatible(bool local)
        {
            Log.ShowMessage(LocaleMgr.Instance.LookupString(local ? "FIRMWARE_UPDATE_REQUIRED_LAN_inf" : "FIRMWARE_UPDATE_REQUIRED_REMOTE_inf", "VelroTor"));
        }

        public void WarnNoShares(string name)
        {
            Log.ShowMessage(string.Format(LocaleMgr.Instance.LookupString("NO_SHARES_VAR_inf", "VelroTor"), name));
        }

        /// <summary>
        /// Puts a shortcut to the target in the folder.
        /// </summary>
        public void CreateLink(string target, string folder)
        {
            Shell.CreateShortcut(target, folder, null, null, 0);
        }
        #endregion Methods called by the device view models

        #region Pages
        /// <summary>
        /// Shows the current page's template in the view, on the view's thread; the device choice
        /// starts a search for devices.
        /// </summary>
        protected virtual void ShowContent()
        {
            VelroTorBA.Dispatcher.Invoke(new Action(() =>
            {
                if (null != this.View)
                {
                    string template = null;
                    switch (this.CurrentPage)
                    {
                        case PageType.Page_ChooseNAS:
                            template = "CHOOSENAS";
                            StartDiscovery();
                            break;
                        case PageType.Page_AutoMigrate:
                            template = "AUTOMIGRATE";
                            break;
                        case PageType.Page_WD2go:
                            template = "WD2GO";
                            break;
                        case PageType.Page_NearlyDone:
                            template = "NEARLYDONE";
                            break;
                        case PageType.Page_Congrats:
                            template = "CONGRATS";
                            OnPropertyChanged("CongratsInfo");
                            break;
                    }
                    if (null != template)
                    {
                        this.View.PART_Content.ContentTemplate = this.View.FindResource(template) as DataTemplate;
                        if (PageType.Page_Congrats == this.CurrentPage)
                        {
                            this.View.Screen4.IsChecked = true;
                        }
                        else
                        {
                            this.View.Screen3.IsChecked = true;
                        }
                    }
                }
            }));
        }

        /// <summary>
        /// Searches the local network for devices (again, keeping those found before).
        /// </summary>
        private void StartDiscovery()
        {
            try
            {
                if (null == this.discovery)
                {
                    this.discovery = new WDUPnP.UPnP();
                    this.discovery.DiscoverDeviceTypes = new string[] { RootDeviceType };
                    this.discovery.DeviceAdded += OnDeviceAdded;
                }
                this.discovery.Refresh(false, false);
            }
            catch (Exception ex)
            {
                LogError(ex.Message, GetType().Name + ": " + MethodBase.GetCurrentMethod(), ex);
            }
        }

        /// <summary>
        /// A device answered the search: when a device plug-in knows its type, it is listed, on
        /// the view's thread.
        /// </summary>
        private void OnDeviceAdded(WDUPnP.Device device)
        {
            VelroTorBA.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    NASDeviceLite model = new NASDeviceLite(device, VendorID);
                    IDeviceViewModel viewModel;
                    if (PluginManager.TryCreateNasDeviceViewModel(model, model.VendorID, model.ProductID, out viewModel))
                    {
                        NASSyncDeviceViewModel nas = new NASSyncDeviceViewModel(this, viewModel);
                        nas.DeviceModel = model;
                        Devices.Add(nas);
                        LogMessage(string.Format("Found {0} at {1}.", nas.Name, model.URL));
                    }
                }
                catch (Exception ex)
                {
                    LogError(ex.Message, GetType().Name + ": " + MethodBase.GetCurrentMethod(), ex);
                }
            }));
        }

        /// <summary>
        /// Runs a step that talks to the service off the view's thread.
        /// </summary>
        private void RunInBackground(Action action)
        {
            ThreadPool.QueueUserWorkItem((state) =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    LogError(ex.Message, GetType().Name + ": " + MethodBase.GetCurrentMethod(), ex);
                }
            });
        }

        /// <summary>
        /// Signs in to the remote-access account (service: WD2goSignIn); the last page follows. A
        /// refusal is shown to the user.
        /// </summary>
        private void WD2goSignIn(string email, string password)
        {
            try
            {
                using (VelroTorCommunicationEndpoint endpoint = VelroTorCommunicationEndpoint.GetInstance())
                {
                    if (endpoint.WD2goSignIn(email, password))
                    {
                        WD2goEmail = email;
                        LogMessage("Signed in to remote access as " + email);
                        CurrentPage = PageType.Page_Congrats;
                    }
                    else
                    {
                        Log.ShowMessage(LocaleMgr.Instance.LookupString("WD2GO_SIGN_IN_FAILED_inf", "VelroTor"));
                    }
                }
            }
            catch (Exception ex)
            {
                Log.LogError(ex.Message, GetType().Name + ": " + MethodBase.GetCurrentMethod(), ex);
            }
        }

        /// <summary>
        /// Creates the remote-access account on the chosen device (service: WD2goSubscribe); the
        /// last page follows. An error is shown to the user.
        /// </summary>
        private void CreateWD2go()
        {
            try
            {
                using (VelroTorCommunicationEndpoint endpoint = VelroTorCommunicationEndpoint.GetInstance())
                {
                    endpoint.WD2goSubscribe(SelectedDevice.Device, WD2goEmail);
                }
                LogMessage("Remote access account created for " + WD2goEmail);
                CurrentPage = PageType.Page_Congrats;
            }
            catch (Exception ex)
            {
                Log.LogError(ex.Message, GetType().Name + ": " + MethodBase.GetCurrentMethod(), ex);
            }
        }
        #endregion Pages
    }
}
