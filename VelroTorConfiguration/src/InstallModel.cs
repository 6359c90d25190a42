/*
 * Drives a WiX Burn bootstrapper through detect, plan and apply for install, uninstall and layout
 * runs, and exposes the outcome as bindable properties for a paged WPF wizard. The constructor
 * attaches handlers to the engine's events. The detect handlers record the installed version and
 * set Upgrade and State. DetectComplete then picks the starting page, or plans at once when there
 * is no full UI. PlanComplete calls Apply, and ApplyComplete maps the status to Applied or Failed
 * before choosing how the run ends. Shared fields such as canceled, progress and PreApplyState let
 * later callbacks answer Cancel or restore the earlier state, and ShowContent starts planning when
 * the install or uninstall page is shown.
 */
namespace VelroTorConfiguration
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Interop;
    using System.Windows.Media.Imaging;
    using WDLocale;
    using WDLog;
    using WDUtilities;
    using Forms = System.Windows.Forms;
    using System.Runtime.InteropServices.ComTypes;
    using LaunchAction = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LaunchAction;

    /// <summary>
    /// Stores the model for installing or uninstalling.
    /// </summary>
    public class InstallModel : OnBoardModel
    {
              
        #region Install Variables

        /// <summary>
        /// Name of the variable with the installation directory.
        /// </summary>
        private const string BurnBundleInstallDirectoryVariable = "InstallFolder";

        /// <summary>
        /// Name of the variable with the layout directory.
        /// </summary>
        private const string BurnBundleLayoutDirectoryVariable = "WixBundleLayoutDirectory";

        #endregion

        #region Restart Manager Variables

        /// <summary>
        /// Fixed character capacity of SHSTOCKICONINFO.szPath. The marshaller lays out that many
        /// UTF-16 characters inline, so the size that Shield stores in cbSize depends on this
        /// value.
        /// </summary>
        private const int MAX_PATH = 260;

        // Enums

        private enum SimpleServiceCustomCommands
        {
            StopWorker = 128
        };

        [Flags]
        enum RM_SHUTDOWN_TYPE : uint
        {
            RmForceShutdown = 0x1,
            RmShutdownOnlyRegistered = 0x10
        }

        [StructLayout(LayoutKind.Sequential)]
        struct RM_UNIQUE_PROCESS
        {
            public int dwProcessId;
            public System.Runtime.InteropServices.ComTypes.FILETIME ProcessStartTime;
        }

        private delegate void RM_WRITE_STATUS_CALLBACK(uint nPercentComplete);

                
        #endregion


        #region Fields

        /// <summary>
        /// Cached version.
        /// </summary>
        private Version version;

        /// <summary>
        /// Variables & Constants to automatically launch VelroTor Setup after reboot
        /// </summary>
        private string _runSubKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
        /// <summary>
        /// Value name under the per-user Run key. SetLaunchOnReboot writes the bundle's source path
        /// to it, and ClearLaunchOnReboot, called from every constructor, removes it again.
        /// </summary>
        private string _velroTorLaunchKey = "LaunchVelroTorSetup";
        /// <summary>
        /// Filled only inside SetLaunchOnReboot from the Burn variable WixBundleOriginalSource,
        /// then written as the data of the Run value.
        /// </summary>
        private string _binPath;

        /// <summary>
        /// Variables used to keep track of the install version numbers
        /// </summary>
        private Version _installedBundleVersion = new Version(0,0,0,0);
        private Version _currentBundleVersion = new Version(0,0,0,0);

        /// <summary>
        /// Snapshot of the WixBundleInstalled numeric variable, taken in DetectComplete.
        /// ApplyComplete uses it to decide whether the run finishes straight away or goes on to a
        /// later page.
        /// </summary>
        private bool _gInstalled = false;

        /// <summary>
        /// Registration of the thread-pool wait on the per-user ready event. It is kept so that
        /// OnSyncReady can unregister it once the event is set or the wait times out.
        /// </summary>
        private RegisteredWaitHandle SyncReadyWait = null;

        /// <summary>
        /// Stores the upgrade state.
        /// </summary>
        private bool _upgrade;

        /// <summary>
        /// Stores the handle of the window that Apply is given.
        /// </summary>
        private IntPtr hwnd;

        /// <summary>
        /// Stores the action to take in ApplyComplete.
        /// </summary>
        private LaunchAction plannedAction;

        /// <summary>
        /// Message to display to the user when the installation fails.
        /// </summary>
        private string message;

        /// <summary>
        /// Gets the package that is currently installing.
        /// </summary>
        private string package;

        /// <summary>
        /// Stores the progress percentage.
        /// </summary>
        private int progress;

        /// <summary>
        /// Stores the canceled state.
        /// </summary>
        private bool canceled;

        /// <summary>
        /// Stores the current state of the install model.
        /// </summary>
        private InstallationState state;

        /// <summary>
        /// Stores the time cache acquire began.
        /// </summary>
        private DateTime cachePackageStart;

        /// <summary>
        /// Stores the time execute began.
        /// </summary>
        private DateTime executePackageStart;

        /// <summary>
        /// Store the uninstall command.
        /// </summary>
        private ICommand uninstallCommand;

        /// <summary>
        /// Indicates a reboot is required.
        /// </summary>
        private bool rebootRequired;

        /// <summary>
        /// Stores the globally reusable shield source.
        /// </summary>
        private BitmapSource _shieldSource;

        /// <summary>
        /// Is the EULA accepted?
        /// </summary>
        private bool isEulaAccepted;

        /// <summary>
        /// Is the EULA visible?
        /// </summary>
        private Visibility _isEulaVisible = Visibility.Visible;

        /// <summary>
        /// Is the uninstall option checked?
        /// </summary>
        private bool uninstallChecked;

        /// <summary>
        /// If VelroTor Service is successfully installed then this will be the current header.
        /// </summary>
        private string _installCompleteHeader = LocaleMgr.Instance.LookupString("UNINSTALLING_hdr", "VelroTor");

        /// <summary>
        /// If VelroTor Service is already installed, and user wants to uninstall..
        /// </summary>
        private Visibility _isAdditionalUninstallInfoVisible = Visibility.Collapsed;

        /// <summary>
        /// Deal with warning messages that occur during downgrade, same version and upgrade.
        /// </summary>
        private string _installAdditionalInfoText; 
        /// <summary>
        /// Uninstall page text. DetectComplete sets it for a full-UI uninstall run, or when the
        /// same version is already installed.
        /// </summary>
        private string _uninstallAdditionalInfoText;

        /// <summary>
        /// Starts visible, and DetectComplete sets it visible again on the upgrade path.
        /// </summary>
        private Visibility _isEulaLinkVisible = Visibility.Visible;

        /// <summary>
        /// Deal with finish paths
        /// </summary>
        private string _finishCompleteInfo;
        /// <summary>
        /// Set only on the upgrade path of ApplyComplete, together with FinishCompleteInfo, just
        /// before switching to the finish page.
        /// </summary>
        private string _finishHeader;

        /// <summary>
        /// Indicates if a reboot needed message should be displayed
        /// </summary>
        private Visibility _restartWarningVisible = System.Windows.Visibility.Collapsed;

        #endregion

        #region Restart Manager Methods

        private string resmgrKey = Guid.NewGuid().ToString();

        [DllImport("rstrtmgr.dll", CharSet = CharSet.Auto)]
        static extern int RmStartSession(out IntPtr pSessionHandle, int dwSessionFlags, string strSessionKey);
       
        [DllImport("rstrtmgr.dll")]
        static extern int RmEndSession(IntPtr pSessionHandle);

        [DllImport("rstrtmgr.dll", CharSet = CharSet.Auto)]
        static extern int RmRegisterResources(IntPtr pSessionHandle, uint nFiles, string[] rgsFilenames, uint nApplications, RM_UNIQUE_PROCESS[] rgApplications, uint nServices, string[] rgsServiceNames);
        
        [DllImport("rstrtmgr.dll")]
        static extern int RmShutdown(IntPtr pSessionHandle, RM_SHUTDOWN_TYPE lActionFlags, RM_WRITE_STATUS_CALLBACK fnStatus);

        [DllImport("rstrtmgr.dll")]
        static extern int RmRestart(IntPtr pSessionHandle, int dwRestartFlags, RM_WRITE_STATUS_CALLBACK fnStatus);

        [DllImport("kernel32.dll")]
        static extern bool GetProcessTimes(IntPtr hProcess, out System.Runtime.InteropServices.ComTypes.FILETIME lpCreationTime, out System.Runtime.InteropServices.ComTypes.FILETIME lpExitTime, out System.Runtime.InteropServices.ComTypes.FILETIME lpKernelTime, out System.Runtime.InteropServices.ComTypes.FILETIME lpUserTime);
        
        private static RM_UNIQUE_PROCESS[] GetProcesses(string name)
        {
            var list = new List<RM_UNIQUE_PROCESS>();
            
            foreach (var p in Process.GetProcessesByName(name))
            {
                var unique = new RM_UNIQUE_PROCESS();

                unique.dwProcessId = p.Id;

                System.Runtime.InteropServices.ComTypes.FILETIME ftCreate, ftExit, ftKernel, ftUser;
                GetProcessTimes(p.Handle, out ftCreate, out ftExit, out ftKernel, out ftUser);
                unique.ProcessStartTime = ftCreate;

                list.Add(unique);
            }

            return list.ToArray();
        }

        #endregion


        #region Shell32 Types, Constants, Structures

        /// <summary>
        /// Flags for SHGetStockIconInfo. Shield combines SHGSI_ICON, which asks the shell to fill
        /// hIcon, with SHGSI_SMALLICON. SHGSI_LARGEICON and SHGSI_ICONLOCATION are zero, so OR-ing
        /// them in changes nothing.
        /// </summary>
        [Flags]
        public enum SHGSI : uint
        {
            SHGSI_ICONLOCATION = 0,
            SHGSI_ICON = 0x000000100,
            SHGSI_SYSICONINDEX = 0x000004000,
            SHGSI_LINKOVERLAY = 0x000008000,
            SHGSI_SELECTED = 0x000010000,
            SHGSI_LARGEICON = 0x000000000,
            SHGSI_SMALLICON = 0x000000001,
            SHGSI_SHELLICONSIZE = 0x000000004
        }

        /// <summary>
        /// Stock icon identifiers passed to SHGetStockIconInfo, of which only SIID_SHIELD is
        /// requested here. The numbering has gaps, so each member must keep its explicit value to
        /// match what the shell expects.
        /// </summary>
        public enum SHSTOCKICONID : uint 
        { 
            SIID_DOCNOASSOC = 0, 
            SIID_DOCASSOC = 1, 
            SIID_APPLICATION = 2, 
            SIID_FOLDER = 3, 
            SIID_FOLDEROPEN = 4, 
            SIID_DRIVE525 = 5, 
            SIID_DRIVE35 = 6, 
            SIID_DRIVEREMOVE = 7, 
            SIID_DRIVEFIXED = 8, 
            SIID_DRIVENET = 9, 
            SIID_DRIVENETDISABLED = 10, 
            SIID_DRIVECD = 11, 
            SIID_DRIVERAM = 12, 
            SIID_WORLD = 13, 
            SIID_SERVER = 15, 
            SIID_PRINTER = 16, 
            SIID_MYNETWORK = 17, 
            SIID_FIND = 22, 
            SIID_HELP = 23, 
            SIID_SHARE = 28, 
            SIID_LINK = 29, 
            SIID_SLOWFILE = 30, 
            SIID_RECYCLER = 31, 
            SIID_RECYCLERFULL = 32, 
            SIID_MEDIACDAUDIO = 40, 
            SIID_LOCK = 47, 
            SIID_AUTOLIST = 49, 
            SIID_PRINTERNET = 50, 
            SIID_SERVERSHARE = 51, 
            SIID_PRINTERFAX = 52, 
            SIID_PRINTERFAXNET = 53, 
            SIID_PRINTERFILE = 54, 
            SIID_STACK = 55, 
            SIID_MEDIASVCD = 56, 
            SIID_STUFFEDFOLDER = 57, 
            SIID_DRIVEUNKNOWN = 58, 
            SIID_DRIVEDVD = 59, 
            SIID_MEDIADVD = 60, 
            SIID_MEDIADVDRAM = 61, 
            SIID_MEDIADVDRW = 62, 
            SIID_MEDIADVDR = 63, 
            SIID_MEDIADVDROM = 64, 
            SIID_MEDIACDAUDIOPLUS = 65, 
            SIID_MEDIACDRW = 66, 
            SIID_MEDIACDR = 67, 
            SIID_MEDIACDBURN = 68, 
            SIID_MEDIABLANKCD = 69, 
            SIID_MEDIACDROM = 70, 
            SIID_AUDIOFILES = 71, 
            SIID_IMAGEFILES = 72, 
            SIID_VIDEOFILES = 73, 
            SIID_MIXEDFILES = 74, 
            SIID_FOLDERBACK = 75, 
            SIID_FOLDERFRONT = 76, 
            SIID_SHIELD = 77, 
            SIID_WARNING = 78, 
            SIID_INFO = 79, 
            SIID_ERROR = 80, 
            SIID_KEY = 81, 
            SIID_SOFTWARE = 82, 
            SIID_RENAME = 83, 
            SIID_DELETE = 84, 
            SIID_MEDIAAUDIODVD = 85, 
            SIID_MEDIAMOVIEDVD = 86, 
            SIID_MEDIAENHANCEDCD = 87, 
            SIID_MEDIAENHANCEDDVD = 88, 
            SIID_MEDIAHDDVD = 89, 
            SIID_MEDIABLURAY = 90, 
            SIID_MEDIAVCD = 91, 
            SIID_MEDIADVDPLUSR = 92, 
            SIID_MEDIADVDPLUSRW = 93, 
            SIID_DESKTOPPC = 94, 
            SIID_MOBILEPC = 95, 
            SIID_USERS = 96, 
            SIID_MEDIASMARTMEDIA = 97, 
            SIID_MEDIACOMPACTFLASH = 98, 
            SIID_DEVICECELLPHONE = 99, 
            SIID_DEVICECAMERA = 100, 
            SIID_DEVICEVIDEOCAMERA = 101, 
            SIID_DEVICEAUDIOPLAYER = 102, 
            SIID_NETWORKCONNECT = 103, 
            SIID_INTERNET = 104, 
            SIID_ZIPFILE = 105, 
            SIID_SETTINGS = 106, 
            SIID_DRIVEHDDVD = 132, 
            SIID_DRIVEBD = 133, 
            SIID_MEDIAHDDVDROM = 134, 
            SIID_MEDIAHDDVDR = 135, 
            SIID_MEDIAHDDVDRAM = 136, 
            SIID_MEDIABDROM = 137, 
            SIID_MEDIABDR = 138, 
            SIID_MEDIABDRE = 139, 
            SIID_CLUSTEREDDRIVE = 140, 
            SIID_MAX_ICONS = 175 
        } ; 

        /// <summary>
        /// Sequential layout with Unicode characters mirrors the shell structure field for field.
        /// The caller fills cbSize with the marshalled size before the call, as Shield does.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct SHSTOCKICONINFO
        {
            public uint cbSize;

            /// <summary>
            /// Icon handle returned by the shell, which the caller must release. Shield copies it
            /// into a BitmapSource first and then passes it to DestroyIcon.
            /// </summary>
            public IntPtr hIcon;

            public int iSysIconIndex;

            public int iIcon;
            
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PATH)]
            public string szPath;
        }


        #endregion

        #region Shell32 Methods

        /// <summary>
        /// Returns an HRESULT instead of setting the last error, which is why Shield passes the
        /// result to Marshal.ThrowExceptionForHR.
        /// </summary>
        [DllImport("Shell32.dll", SetLastError = false)]
        public static extern int SHGetStockIconInfo(SHSTOCKICONID siid, SHGSI uFlags, ref SHSTOCKICONINFO psii);

        #endregion

        #region User32 Method

        /// <summary>
        /// Releases the icon handle from SHGetStockIconInfo. It is called only after the bitmap has
        /// been created from that handle.
        /// </summary>
        [DllImport("user32.dll", SetLastError=true)]
        private static extern bool DestroyIcon(IntPtr hIcon);

        #endregion


        #region Kernel32 Constants & Enumerations

        /// <summary>
        /// Installer error codes that require special handling.
        /// </summary>
        public enum Error
        {
            /// <summary>
            /// The operation was cancelled by the user.
            /// </summary>
            UserCancelled = 1223,
        }

        /// <summary>
        /// States that the model can be in during the install.
        /// </summary>
        public enum InstallationState
        {
            /// <summary>
            /// Initializing the install model.
            /// </summary>
            Initializing,

            /// <summary>
            /// Package not installed.
            /// </summary>
            DetectedAbsent,

            /// <summary>
            /// Package installed.
            /// </summary>
            DetectedPresent,

            /// <summary>
            /// Newer version detected.
            /// </summary>
            DetectedNewer,

            /// <summary>
            /// Package installation applying.
            /// </summary>
            Applying,

            /// <summary>
            /// Package installation applied.
            /// </summary>
            Applied,

            /// <summary>
            /// Package installation failed.
            /// </summary>
            Failed,
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="InstallModel"/> class.
        /// </summary>
        /// <param name="bootstrapper">Bootstrapper for this model.</param>
        public InstallModel(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.BootstrapperApplication bootstrapper = null)
        {
            //Initialize the variablemodel for the app
            this.Bootstrapper = bootstrapper;            

            //Initialize collections before hooking up the PropertyChanged EventHandler
            this.Telemetry = new List<KeyValuePair<string, string>>();

            //Hookup PropertyChanged for the Theme and OnBoard Pages
            this.PropertyChanged += RootPropertyChanged;                     

            //Only hookup these events if there's a bootstrapper to surface them (test this)
            if (null != this.Bootstrapper)
            {
                // These handlers are the whole link from the engine to this model. With a null
                // bootstrapper no detect, plan or apply callback arrives, and State stays at its
                // default value, Initializing.
                this.Bootstrapper.DetectBegin += this.DetectBegin;
                this.Bootstrapper.DetectRelatedBundle += this.DetectedRelatedBundle;
                this.Bootstrapper.DetectPackageComplete += this.DetectedPackage;
                this.Bootstrapper.DetectComplete += this.DetectComplete;
                this.Bootstrapper.PlanPackageBegin += this.PlanPackageBegin;
                this.Bootstrapper.PlanComplete += this.PlanComplete;
                this.Bootstrapper.ApplyBegin += this.ApplyBegin;
                this.Bootstrapper.CacheAcquireBegin += this.CacheAcquireBegin;
                this.Bootstrapper.CacheAcquireComplete += this.CacheAcquireComplete;
                this.Bootstrapper.ExecutePackageBegin += this.ExecutePackageBegin;
                this.Bootstrapper.ExecutePackageComplete += this.ExecutePackageComplete;
                this.Bootstrapper.Error += this.ExecuteError;
                this.Bootstrapper.ResolveSource += this.ResolveSource;
                this.Bootstrapper.ApplyComplete += this.ApplyComplete;
                this.Bootstrapper.ExecuteMsiMessage += this.ExecuteMsiMessage;
                this.Bootstrapper.ExecuteProgress += this.ExecuteProgress;
            }

            // Removes a Run entry that SetLaunchOnReboot may have written, so a setup started at
            // logon does not register itself again for the next logon. Registry errors are logged,
            // not thrown.
            ClearLaunchOnReboot();

            try
            {
                _currentBundleVersion = this.Engine.VersionVariables["WixBundleVersion"];
            }
            catch (Exception exc)
            {
                Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Verbose, "Can't get current bundle version number: " + exc.ToString());
            }

            // Captured once, before ApplyBegin signals the app manager's named event.
            // ScheduleAppManager later reads it to decide whether a non-install run should
            // relaunch the app manager.
            WasAppManagerRunningAtInstallerStartUp = IsAppManagerRunning();

        }

        /// <summary>
        /// Raises change notifications for the properties that depend on the state.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Additional event arguments.</param>
        private void RootPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Runs for every property change this model raises, including its own re-raised names.
            // Only a State change fans out to the derived properties bound in the views, so that
            // their getters are read again.
            if ("State" == e.PropertyName)
            {
                this.OnPropertyChanged("Title");
                this.OnPropertyChanged("CompleteEnabled");
                this.OnPropertyChanged("ExitEnabled");
                this.OnPropertyChanged("InstallEnabled");
                this.OnPropertyChanged("TryAgainEnabled");
                this.OnPropertyChanged("UninstallEnabled");
                this.OnPropertyChanged("FinishText");
                this.OnPropertyChanged("UninstallDetailsText");
            }
        }

        #endregion

        #region Public Properties

        #region Model Properties

        /// <summary>
        /// Gets the current state of the installation.
        /// </summary>
        public InstallationState State
        {
            get
            {
                return this.state;
            }

            set
            {
                // The equality guard keeps repeated assignments from raising duplicate
                // notifications, for example when several detect handlers each set
                // DetectedPresent. IsCancelEnabled is raised too because its getter reads State.
                if (state != value)
                {
                    this.state = value;
                    this.OnPropertyChanged("State");
                    this.OnPropertyChanged("IsCancelEnabled");
                }
            }
        }

        /// <summary>
        /// Gets whether the operation was canceled by the user.
        /// </summary>
        public bool Canceled
        {
            get
            {
                return this.canceled;
            }

            set
            {
                // The progress and message callbacks read this flag to answer Cancel to the
                // engine, and ExecuteError reads it to skip prompting once it is set.
                if (this.canceled != value)
                {
                    this.canceled = value;
                    this.OnPropertyChanged("Canceled");
                }
            }
        }

        #endregion

        #region Logic / Execution 

        /// <summary>
        /// Gets whether the progress is indeterminate.
        /// </summary>
        public bool IsIndeterminate
        {
            get
            {
                // Zero progress shows as an indeterminate bar. Setting Progress to 0 in
                // ApplyComplete therefore switches the bar to an open-ended wait while the ready
                // event is pending.
                return 0 == this.progress;
            }
        }

        /// <summary>
        /// Gets the progress of the install.
        /// </summary>
        public int Progress
        {
            get
            {
                return this.progress;
            }

            set
            {
                // There is no equality check, so every engine progress callback raises all four
                // notifications, including CloseCommand so that bindings read the command again.
                this.progress = value;
                this.OnPropertyChanged("Progress");
                this.OnPropertyChanged("IsIndeterminate");
                this.OnPropertyChanged("CancelEnabled");
                this.OnPropertyChanged("CloseCommand");
            }
        }

        /// <summary>
        /// Gets the current package being installed.
        /// </summary>
        public string Package
        {
            get
            {
                return this.package;
            }

            set
            {
                if (this.package != value)
                {
                    this.package = value;
                    this.OnPropertyChanged("Package");
                }
            }
        }

        /// <summary>
        /// Gets the message shown in the UI during install failure.
        /// </summary>
        public string Message
        {
            get
            {
                return this.message;
            }

            set
            {
                if (this.message != value)
                {
                    this.message = value;
                    this.OnPropertyChanged("Message");
                }
            }
        }

        /// <summary>
        /// Gets if this is upgrade scenario. This is set when reading upgrade code when detecting prerequisite bundle.
        /// </summary>
        public bool Upgrade
        {
            get
            {
                return _upgrade;
            }

            set
            {
                // Set to true only by DetectedRelatedBundle, for a major upgrade whose version
                // differs from the installed one. No code here resets it, so it keeps that value
                // for the rest of the run.
                _upgrade = value;
                this.OnPropertyChanged("Upgrade");
            }
        }

        public bool Downgrade
        {
            get
            {
                return (CompareVersions(_currentBundleVersion, _installedBundleVersion) < 0);
            }

        }

        /// <summary>
        /// Gets if a reboot is required.
        /// </summary>
        public bool RebootRequired
        {
            get
            {
                return this.rebootRequired;
            }

            set
            {
                // ApplyComplete sets this when the engine reports a required or initiated restart.
                // ApplyComplete then checks it to avoid starting the wait on the ready event.
                this.rebootRequired = value;
                this.OnPropertyChanged("RebootRequired");
            }
        }


        public bool IsSameVersion
        {
            get
            {
                return (CompareVersions(_currentBundleVersion, _installedBundleVersion) == 0);
            }                
        }

        /// <summary>
        /// Gets the bootstrapper application.
        /// </summary>
        public Microsoft.Tools.WindowsInstallerXml.Bootstrapper.BootstrapperApplication Bootstrapper
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the command from the bootstrapper application.
        /// </summary>
        public Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Command Command
        {
            // Reads through Bootstrapper, so it throws a NullReferenceException when the model was
            // built without one, and Engine does the same. Code that runs without a bootstrapper
            // must touch neither.
            get { return this.Bootstrapper.Command; }
        }

        /// <summary>
        /// Gets the engine from the bootstrapper application.
        /// </summary>
        public Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Engine Engine
        {
            get { return this.Bootstrapper.Engine; }
        }

        /// <summary>
        /// Gets telemetry data collected during execute.
        /// </summary>
        public List<KeyValuePair<string, string>> Telemetry
        {
            // Created in the constructor before PropertyChanged is hooked, so it is never null.
            // AddPackageTelemetry appends to it under a lock.
            get;
            private set;
        }

        /// <summary>
        /// Gets the result of the operation. Used to cache last ApplyCompleteEventArgs.Status.
        /// </summary>
        public int Result
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the version of this executable.
        /// </summary>
        public Version Version
        {
            get
            {
                // Read lazily from the file version resource of the executing assembly and then
                // cached. new Version throws if FileVersion is null or is not a dotted numeric
                // string of two to four parts.
                if (null == this.version)
                {
                    Assembly assembly = Assembly.GetExecutingAssembly();
                    FileVersionInfo info = FileVersionInfo.GetVersionInfo(assembly.Location);
                    this.version = new Version(info.FileVersion);
                }

                return this.version;
            }
        }
        #endregion

        #region Install Directory

        /// <summary>
        /// Gets the install directory set by the user.
        /// </summary>
        public string InstallDirectory
        {
            get
            {
                // Returns null instead of throwing when Burn has no such variable yet. The value
                // lives in the engine's variable store, not in this model, so what
                // ParseCommandLine sets is what the engine holds.
                if (!this.Engine.StringVariables.Contains(BurnBundleInstallDirectoryVariable))
                {
                    return null;
                }

                return this.Engine.StringVariables[BurnBundleInstallDirectoryVariable];
            }

            set
            {
                this.Engine.StringVariables[BurnBundleInstallDirectoryVariable] = value;
                this.OnPropertyChanged("InstallDirectory");
            }
        }

        #endregion

        #region Layout Directory

        /// <summary>
        /// Gets the layout directory set by the user.
        /// </summary>
        public string LayoutDirectory
        {
            get
            {
                // Uses the same existence check as InstallDirectory. The setter raises no change
                // notification, and PlanLayout writes it before a layout run is planned.
                if (!this.Engine.StringVariables.Contains(BurnBundleLayoutDirectoryVariable))
                {
                    return null;
                }

                return this.Engine.StringVariables[BurnBundleLayoutDirectoryVariable];
            }

            set
            {
                this.Engine.StringVariables[BurnBundleLayoutDirectoryVariable] = value;
            }
        }

        #endregion

        #region Elevation Check

        /// <summary>
        /// Does wd sync have elevated permissions
        /// </summary>
       private bool IsElevated()
        {
            bool isElevated = false;
            try
            {
                // Burn sets WixBundleElevated to a numeric string, and any nonzero value counts as
                // elevated. A lookup or conversion failure falls into the catch and reads as not
                // elevated.
                string elevatedString = this.Engine.StringVariables["WixBundleElevated"];
                Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Verbose, string.Format("Elevated={0}", elevatedString));
                isElevated = (Convert.ToInt32(elevatedString) != 0);
            }
            catch
            {
                // Ignore...this variable won't be set if doing /layout or /burn
            }
            return isElevated;
        } 

        #endregion

        #endregion

        #region Public Commands

        public override ICommand CloseCommand
        {
            get
            {
                // Created on first use and cached in the base class field. Each time it runs, it
                // asks the user to confirm quitting.
                if (this.closeCommand == null)
                {
                    this.closeCommand = new RelayCommand(
                        (param) =>
                        {
                            // Takes the same monitor as ExecuteError and AddPackageTelemetry, so a
                            // quit prompt and an engine error prompt are never handled at the same
                            // time.
                            lock (this)
                            {
                                Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Verbose, string.Format("CloseCommand={0}", this.Command.Action));

                                // Canceled becomes true only for a Yes answer. A No writes false,
                                // which also clears a cancel that ExecuteError set earlier.
                                this.Canceled = MessageBoxResult.Yes == MessageBox.Show(this.View, LocaleMgr.Instance.LookupString("QUIT_WD_SYNC_INSTALLER_mnu", "VelroTor"), LocaleMgr.Instance.LookupString("MAIN_win", "VelroTor"), MessageBoxButton.YesNo, MessageBoxImage.Stop);

                                if (this.Canceled)
                                {
                                    // For an elevated fresh install, this starts an uninstall plan
                                    // instead of closing, and the usual PlanComplete and
                                    // ApplyComplete callbacks then run. It calls Engine.Plan
                                    // directly, so plannedAction and hwnd keep the values from the
                                    // earlier Plan. Upgrades, downgrades and unelevated runs are
                                    // marked failed and the window closes.
                                    if ((LaunchAction.Install == this.Command.Action) && !this.Upgrade && !this.Downgrade && IsElevated())
                                    {
                                        // Best-effort to set cache state back to absent.
                                        this.Engine.Plan(LaunchAction.Uninstall);
                                    }
                                    else
                                    {
                                        // Setting Failed raises the state-dependent notifications
                                        // before the window closes.
                                        this.State = InstallationState.Failed;

                                        if (null != this.View)
                                        {
                                            this.View.Close();
                                        }
                                    }
                                }
                            }
                        });
                }

                return this.closeCommand;
            }
        }

        /// <summary>
        /// Gets the uninstall operation command.
        /// </summary>
        public ICommand UninstallCommand
        {
            get
            {
                if (this.uninstallCommand == null)
                {
                    this.uninstallCommand = new RelayCommand(
                        (param) =>
                        {
                            // Goes through Plan so that the window handle and the cancel flag are
                            // refreshed before the engine plans.
                            this.Plan(LaunchAction.Uninstall);
                        },
                        (param) =>
                        {
                            // Enabled only while detection has left State at DetectedPresent. Once
                            // planning succeeds and State moves to Applying, the command turns
                            // itself off.
                            return this.State == InstallationState.DetectedPresent;
                        });
                }

                return this.uninstallCommand;
            }
        }

        /// <summary>
        /// Gets whether the uninstall operation can occur.
        /// </summary>
        public bool UninstallEnabled
        {
            get
            {
                // RootPropertyChanged raises this on every State change, which keeps the binding
                // in step with the CanExecute predicate.
                return this.UninstallCommand.CanExecute(this);
            }
        }
        #endregion

        #region BootstrapperApplication Event Handlers

        /// <summary>
        /// Called when planning is complete.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Additional event arguments.</param>
        private void PlanComplete(object sender, Microsoft.Tools.WindowsInstallerXml.Bootstrapper.PlanCompleteEventArgs e)
        {
            // Runs after Engine.Plan. A success status, meaning zero or any positive value, goes
            // straight on to Apply with the window handle that Plan stored.
            if (Hresult.Succeeded(e.Status))
            {
                // The state before apply is saved for two uses. ExecuteError restores it after a
                // user cancellation, and ApplyComplete compares against it to tell whether apply
                // actually changed State.
                this.PreApplyState = this.State;
                this.State = InstallationState.Applying;

                this.Engine.Apply(this.hwnd);
            }
            else
            {
                //Set failure state if the plan failed
                this.State = InstallationState.Failed;
            }
        }


        /// <summary>
        /// Holds the State seen just before Applying. Until the first successful plan it keeps its
        /// default value, Initializing.
        /// </summary>
        public InstallationState PreApplyState
        {
            get;
            set;
        }

        /// <summary>
        /// Called when MSI installation sends a progress message.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Additional event arguments.</param>
        private void ExecuteMsiMessage(object sender, Microsoft.Tools.WindowsInstallerXml.Bootstrapper.ExecuteMsiMessageEventArgs e)
        {
            this.Package = e.PackageId;
            // MSI message data is positional, and the second field is taken as the display text.
            // The handler answers the engine only when that field exists, so shorter messages keep
            // the engine's default result.
            if (1 < e.Data.Count)
            {
                this.Message = e.Data[1];
                e.Result = this.Canceled ? Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Result.Cancel : Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Result.Ok;
            }
        }

        /// <summary>
        /// Called when the progress quick bar has progress for the cache or execute.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Additional event arguments.</param>
        private void ExecuteProgress(object sender, Microsoft.Tools.WindowsInstallerXml.Bootstrapper.ExecuteProgressEventArgs e)
        {
            // OverallPercentage drives the bar. At 70 or above, cancel is switched off for the
            // rest of the run, since nothing here turns it back on. Example: 69 keeps Cancel
            // enabled and 70 disables it.
            this.Progress = e.OverallPercentage;

            if (this.Progress >= 70)
            {
                this.CancelEnabled = false;
            }

            // Answering Cancel is how a user cancel reaches the engine in the middle of apply. The
            // answer is given on every progress tick while Canceled is true, not just the first
            // one.
            e.Result = this.Canceled ? Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Result.Cancel : Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Result.Ok;
        }

        /// <summary>
        /// Called when MBS is planning the addition of .NET 4.5.1 dependency.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Additional event arguments.</param>
        private void PlanPackageBegin(object sender, Microsoft.Tools.WindowsInstallerXml.Bootstrapper.PlanPackageBeginEventArgs e)
        {
            // If the bundle defines MbaNetfxPackageId, the package with exactly that id, compared
            // ordinally, is planned with RequestState.None, so the engine neither installs nor
            // removes it. Every other package keeps the state the engine requested.
            if (this.Engine.StringVariables.Contains("MbaNetfxPackageId") && e.PackageId.Equals(this.Engine.StringVariables["MbaNetfxPackageId"], StringComparison.Ordinal))
            {
                e.State = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.RequestState.None;
            }
        }

        /// <summary>
        /// Called when detection begins.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Additional event arguments.</param>
        private void DetectBegin(object sender, Microsoft.Tools.WindowsInstallerXml.Bootstrapper.DetectBeginEventArgs e)
        {
            Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Verbose, "DALMEVIA: DetectBegin");

            // Each detect pass starts again from Initializing and resets the welcome info text.
            // The later detect handlers then raise State as they find related bundles and the main
            // package.
            this.State = InstallationState.Initializing;

            this.InstallAdditionalInfoText = LocaleMgr.Instance.LookupString("NOT_INSTALLED2_info", "VelroTor");

        }

        /// <summary>
        /// Called when detection finds related bundle.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Additional event arguments.</param>
        private void DetectedRelatedBundle(object sender, Microsoft.Tools.WindowsInstallerXml.Bootstrapper.DetectRelatedBundleEventArgs e)
        {
            Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Verbose, "DALMEVIA: DetectedRelatedBundle, Operation = " + e.Operation.ToString());

            //Get current installed bundle version info
            try
            {
                if (e.Version != null)
                {
                    _installedBundleVersion = new Version(e.Version.ToString());
                }
            }
            catch (Exception exc)
            {
                Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Verbose, "Can't get installed bundle version: " + exc.ToString());
            }


            if (e.Operation == Microsoft.Tools.WindowsInstallerXml.Bootstrapper.RelatedOperation.MajorUpgrade)
            {
                if (IsSameVersion)
                {
                    State = InstallationState.DetectedPresent;
                }
                else
                {
                    this.Upgrade = true;
                }
            }
            else
            {
                if (Downgrade)
                {
                    this.State = InstallationState.DetectedPresent;
                }
            }

            // Applied after the branch above and independently of the version comparison, so a
            // Downgrade or MinorUpdate relation marks the bundle present in either case.
            if(e.Operation == Microsoft.Tools.WindowsInstallerXml.Bootstrapper.RelatedOperation.Downgrade || e.Operation == Microsoft.Tools.WindowsInstallerXml.Bootstrapper.RelatedOperation.MinorUpdate)
            {
                this.State = InstallationState.DetectedPresent;
            }

        }


        /// <summary>
        /// Compares the version being installed with the installed version.
        /// </summary>
        /// <param name="tryingToInstallVersion">Version being installed.</param>
        /// <param name="installedVersion">Version already installed.</param>
        /// <returns>Negative if older, zero if equal, positive if newer.</returns>
        private int CompareVersions(Version tryingToInstallVersion, Version installedVersion)
        {
            if (tryingToInstallVersion.Major < installedVersion.Major)
            {
                Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Verbose, "tryingToInstallVersion.Major < installedVersion.Major (" + tryingToInstallVersion.Major + ", " + installedVersion.Major + ")");
                return -1;
            }
            else if (tryingToInstallVersion.Major > installedVersion.Major)
            {
                Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Verbose, "tryingToInstallVersion.Major > installedVersion.Major (" + tryingToInstallVersion.Major + ", " + installedVersion.Major + ")");
                return 1;
            }
            else
            {
                if (tryingToInstallVersion.Minor < installedVersion.Minor)
                {
                    Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Verbose, "tryingToInstallVersion.Minor < installedVersion.Minor (" + tryingToInstallVersion.Minor + ", " + installedVersion.Minor + ")");
                    return -1;
                }
                else if (tryingToInstallVersion.Minor > installedVersion.Minor)
                {
                    Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Verbose, "tryingToInstallVersion.Minor > installedVersion.Minor (" + tryingToInstallVersion.Minor + ", " + installedVersion.Minor + ")");
                    return 1;
                }
                else
                {
                    if (tryingToInstallVersion.Build < installedVersion.Build)
                    {
                        Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Verbose, "tryingToInstallVersion.Build < installedVersion.Build (" + tryingToInstallVersion.Build + ", " + installedVersion.Build + ")");
                        return -1;
                    }
                    else if (tryingToInstallVersion.Build > installedVersion.Build)
                    {
                        Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Verbose, "tryingToInstallVersion.Build > installedVersion.Build (" + tryingToInstallVersion.Build + ", " + installedVersion.Build + ")");
                        return 1;
                    }
                    else
                    {
                        if (tryingToInstallVersion.Revision < installedVersion.Revision)
                        {
                            Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Verbose, "tryingToInstallVersion.Revision < installedVersion.Revision (" + tryingToInstallVersion.Revision + ", " + installedVersion.Revision + ")");
                            return -1;
                        }
                        else if (tryingToInstallVersion.Revision > installedVersion.Revision)
                        {
                            Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Verbose, "tryingToInstallVersion.Revision > installedVersion.Revision (" + tryingToInstallVersion.Revision + ", " + installedVersion.Revision + ")");
                            return 1;
                        }
                        else
                        {
                            // Reached only when all four parts match, and this log prints both
                            // whole versions.
                            Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Verbose, "tryingToInstallVersion.Revision == installedVersion.Revision (" + tryingToInstallVersion + ", " + installedVersion + ")");
                            return 0;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Called when a package has been detected.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Additional event arguments.</param>
        private void DetectedPackage(object sender, Microsoft.Tools.WindowsInstallerXml.Bootstrapper.DetectPackageCompleteEventArgs e)
        {
            // Only these two package ids, compared ordinally, decide presence. Any package state
            // other than Present gives DetectedAbsent, and this assignment overwrites whatever a
            // related-bundle callback set before it.
            if ((e.PackageId.Equals("SyncPackagex64", StringComparison.Ordinal)) || (e.PackageId.Equals("SyncPackagex86", StringComparison.Ordinal)))
            {
                this.State = (e.State == Microsoft.Tools.WindowsInstallerXml.Bootstrapper.PackageState.Present) ? InstallationState.DetectedPresent : InstallationState.DetectedAbsent;
            }
        }


        /// <summary>
        /// Called when detection is completed.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Additional event arguments.</param>
        private void DetectComplete(object sender, Microsoft.Tools.WindowsInstallerXml.Bootstrapper.DetectCompleteEventArgs e)
        {
 

            // Parsing happens after detection, so an InstallFolder argument replaces the engine
            // variable before any plan is made.
            ParseCommandLine();

            // Convert.ToBoolean turns any nonzero value of WixBundleInstalled into true, and zero
            // into false.
            _gInstalled = Convert.ToBoolean(this.Engine.NumericVariables["WixBundleInstalled"]);

            // A full-UI uninstall always goes to the uninstall page, whatever the detect status.
            // The status is checked only on the other branch.
            if (LaunchAction.Uninstall == this.Command.Action && Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Display.Full == this.Command.Display)
            {
                this.InstallCompleteHeader = LocaleMgr.Instance.LookupString("UNINSTALLING_hdr", "VelroTor");
                this.IsAdditionalUninstallInfoVisible = Visibility.Visible;
                this.UninstallAdditionalInfoText = LocaleMgr.Instance.LookupString("UNINSTALLING_COMPLETE_SAD_TO_SEE_YOU_GO_inf", "VelroTor");
                this.CurrentPage = PageType.Page_Uninstall;
            }
            else
            {
                bool installed;

                if (Hresult.Succeeded(e.Status))
                {
                    installed = Convert.ToBoolean(this.Engine.NumericVariables["WixBundleInstalled"]);

                    Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Verbose, "DALMEVIA: DetectComplete - succeeded");

                    Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Verbose, "DALMEVIA: DetectComplete Downgrade: " + this.Downgrade.ToString());
                    Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Verbose, "DALMEVIA: DetectComplete IsSameVersion: " + this.IsSameVersion.ToString());
                    Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Verbose, "DALMEVIA: DetectComplete Upgrade: " + this.Upgrade.ToString());

                    // First case: this bundle is not registered and the running version is not
                    // older. Second case, full UI only: a downgrade or an installed bundle. Any
                    // remaining case, in non-full UI, is planned at once.
                    if (!installed && !Downgrade)
                    {
                        if (this.Upgrade)
                        {
                            this.RestartWarningVisible = Visibility.Visible;
                            this.InstallAdditionalInfoText = string.Format(LocaleMgr.Instance.LookupString("CURRENTLY_INSTALLED_info", "VelroTor"), _installedBundleVersion.ToString());
                            this.IsEulaAccepted = false;
                            this.IsEulaVisible = Visibility.Visible;
                            this.IsEulaLinkVisible = Visibility.Visible;

                            this.State = InstallationState.DetectedPresent;
                        }

                        this.CurrentPage = PageType.Page_Welcome;

                        // Layout runs plan through PlanLayout, and other runs without full UI plan
                        // at once. In full UI, nothing is planned here; planning starts when Next
                        // leads to the installing page.
                        if (LaunchAction.Layout == this.Command.Action)
                        {
                            this.PlanLayout();
                        }
                        else if (Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Display.Full != this.Command.Display)
                        {
                            // Plan is marshalled to the UI dispatcher because it builds a
                            // WindowInteropHelper from the view, and WPF objects may only be used
                            // on their own thread.
                            VelroTorBA.Dispatcher.Invoke(() =>
                            {
                                this.Plan(this.Command.Action);
                            });
                        }
                    }
                    else if (Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Display.Full == this.Command.Display)
                    {
                        if (Downgrade)
                        {
                            // A downgrade ends on the finish page, with the installed version
                            // placed in the text, and no plan is made.
                            this.FinishCompleteInfo = string.Format(LocaleMgr.Instance.LookupString("ALREADY_INSTALLED_info", "VelroTor"), _installedBundleVersion.ToString());
                            this.CurrentPage = PageType.Page_Finish;
                        }
                        else if (IsSameVersion || installed)
                        {
                            // For the same version, or for a bundle that is already installed, the
                            // uninstall page is offered with completion text. State is set to
                            // DetectedPresent so that UninstallCommand can run.
                            this.IsAdditionalUninstallInfoVisible = Visibility.Visible;
                            this.UninstallAdditionalInfoText = LocaleMgr.Instance.LookupString("UP_TO_DATE_INSTALLED_info", "VelroTor");
                            this.State = InstallationState.DetectedPresent;
                            this.InstallCompleteHeader = LocaleMgr.Instance.LookupString("INSTALLATION_COMPLETE_hdr", "VelroTor");
                            this.CurrentPage = PageType.Page_Uninstall;
                        }
                    }
                    else
                    {
                        // Non-full UI with the bundle installed or older plans the command-line
                        // action straight away, with State set to DetectedPresent first.
                        this.State = InstallationState.DetectedPresent;
                        VelroTorBA.Dispatcher.Invoke(() =>
                        {
                            this.Plan(this.Command.Action);
                        });
                    }
                }
                else
                {
                    // A failed detect makes no plan, and setting Failed re-raises all the
                    // state-dependent properties.
                    this.State = InstallationState.Failed;
                }
            }
        }


        /// <summary>
        /// plan a layout.
        /// </summary>
        private void PlanLayout()
        {
            // When the command line gives no layout path, the current directory becomes the
            // default. Full UI then lets the user choose another folder.
            if (string.IsNullOrEmpty(this.Command.LayoutDirectory))
            {
                this.LayoutDirectory = Directory.GetCurrentDirectory();

                if (Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Display.Full == this.Command.Display)
                {
                    // The dialog runs on the UI dispatcher, and planning happens inside the same
                    // callback, so the plan starts only after a folder has been confirmed.
                    VelroTorBA.Dispatcher.Invoke(new Action(() =>
                    {
                        // Prompt the user to pick a layout directory.
                        Forms::FolderBrowserDialog folderBrowserDlg = new Forms::FolderBrowserDialog()
                        {
                            // Browsing starts at the computer root, with the default layout folder
                            // preselected.
                            RootFolder = Environment.SpecialFolder.MyComputer,
                            SelectedPath = this.LayoutDirectory
                        };

                        Forms::DialogResult result = folderBrowserDlg.ShowDialog();
                        if (Forms::DialogResult.OK == result)
                        {
                            this.LayoutDirectory = folderBrowserDlg.SelectedPath;
                            this.Plan(this.Command.Action);
                        }
                        else
                        {
                            // The user canceled the dialog so close the install.
                            if (null != this.View)
                            {
                                // Cancelling the folder picker closes the window without planning
                                // anything.
                                this.View.Close();
                            }
                        }
                    }));
                }
            }
            else
            {
                // A layout path from the command line is used as given, without showing the
                // dialog.
                this.LayoutDirectory = this.Command.LayoutDirectory;
                VelroTorBA.Dispatcher.Invoke(new Action(() =>
                {
                    this.Plan(this.Command.Action);
                }));

            }
        }

        /// <summary>
        /// Plans installation or uninstallation.
        /// </summary>
        /// <param name="action">Action to execute.</param>
        private void Plan(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LaunchAction action)
        {
            // Records the action and captures the window handle that PlanComplete later passes to
            // Engine.Apply, using a zero handle when there is no view. Canceled is cleared so that
            // a cancel from an earlier attempt does not stop this one. The method must run on the
            // UI thread because of the interop helper.
            this.plannedAction = action;
            this.hwnd = (null == this.View) ? IntPtr.Zero : new WindowInteropHelper(this.View).Handle;
            this.Canceled = false;

            this.Engine.Plan(this.plannedAction);
        }

        /// <summary>
        /// Called when the BA applies the chain.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Additional event arguments.</param>
        private void ApplyBegin(object sender, Microsoft.Tools.WindowsInstallerXml.Bootstrapper.ApplyBeginEventArgs e)
        {
            // A small nonzero start takes the bar out of indeterminate mode as soon as apply
            // begins.
            this.Progress = 5;

            try
            {
                // Creates or opens a named event through WinApi and sets it, as a signal shared
                // with the app manager process. Any exception is logged and apply carries on.
                IntPtr appManagerExitEvent = WinApi.CreateEvent(IntPtr.Zero, true, false, "WDAppManager-EXIT-EVENT-BE44F380-7CD0-403A-9CFD-967D30F366C1");
                WinApi.SetEvent(appManagerExitEvent);
            }
            catch (Exception exc)
            {
                Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Error, "ApplyBegin: Error trying to send event: " + exc);
            }


        }

        /// <summary>
        /// Called when the BA is acquiring a payload.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Additional event arguments.</param>
        private void CacheAcquireBegin(object sender, Microsoft.Tools.WindowsInstallerXml.Bootstrapper.CacheAcquireBeginEventArgs e)
        {
            // Start time for the next cache telemetry entry. CacheAcquireComplete measures the
            // elapsed milliseconds from this value.
            this.cachePackageStart = DateTime.Now;
        }

        /// <summary>
        /// Called when the BA has acquired a payload.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Additional event arguments.</param>
        private void CacheAcquireComplete(object sender, Microsoft.Tools.WindowsInstallerXml.Bootstrapper.CacheAcquireCompleteEventArgs e)
        {
            // Records the elapsed milliseconds and the status HRESULT under keys built from
            // "Cache" and the id. A null id becomes an empty suffix, giving keys such as
            // CacheTime_.
            AddPackageTelemetry("Cache", e.PackageOrContainerId ?? string.Empty, DateTime.Now.Subtract(this.cachePackageStart).TotalMilliseconds, e.Status);
        }

        /// <summary>
        /// Called when the BA begins to execute a package.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Additional event arguments.</param>
        private void ExecutePackageBegin(object sender, Microsoft.Tools.WindowsInstallerXml.Bootstrapper.ExecutePackageBeginEventArgs e)
        {
            Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Verbose, "DALMEVIA: ExecutePackageBegin Action: " + this.Command.Action.ToString());

            // MinValue marks a package the engine will not execute, so ExecutePackageComplete
            // writes no telemetry for it.
            this.executePackageStart = e.ShouldExecute ? DateTime.Now : DateTime.MinValue;
        }

        
        /// <summary>
        /// Called when the BA is done executing a package.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Additional event arguments.</param>
        private void ExecutePackageComplete(object sender, Microsoft.Tools.WindowsInstallerXml.Bootstrapper.ExecutePackageCompleteEventArgs e)
        {
            // Only a package with a recorded start produces telemetry. The start is then cleared,
            // so a second completion without a new begin adds nothing.
            if (DateTime.MinValue < this.executePackageStart)
            {
                AddPackageTelemetry("Execute", e.PackageId ?? string.Empty, DateTime.Now.Subtract(this.executePackageStart).TotalMilliseconds, e.Status);
                this.executePackageStart = DateTime.MinValue;
            }
        }

        /// <summary>
        /// Called when the BA fails to execute the plan.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Additional event arguments.</param>
        private void ExecuteError(object sender, Microsoft.Tools.WindowsInstallerXml.Bootstrapper.ErrorEventArgs e)
        {
            // Holds the shared monitor for the whole decision, including any message box, so a
            // quit prompt from CloseCommand waits until this error has been answered.
            lock (this)
            {
                if (!this.Canceled)
                {
                    // A user cancellation during apply restores the pre-apply state instead of
                    // showing the error. ApplyComplete then finds State equal to PreApplyState and
                    // skips its completion work.
                    if (InstallationState.Applying == this.State && Error.UserCancelled == (Error)e.ErrorCode)
                    {
                        this.State = this.PreApplyState;
                    }
                    else
                    {
                        // The message is stored for the UI in every other case, including runs
                        // without full UI, where no box is shown and the engine's default result
                        // stands.
                        this.Message = e.ErrorMessage;
                
                        // With the full UI, retry authentication prompts automatically.
                        if (Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Display.Full == this.Command.Display && null != this.View)
                        {
                            // Authentication failures against a server or a proxy are answered
                            // with TryAgain without asking, but only when a view exists, and the
                            // engine then repeats the request.
                            if (Microsoft.Tools.WindowsInstallerXml.Bootstrapper.ErrorType.HttpServerAuthentication == e.ErrorType || Microsoft.Tools.WindowsInstallerXml.Bootstrapper.ErrorType.HttpProxyAuthentication == e.ErrorType)
                            {
                                e.Result = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Result.TryAgain;
                            }
                            else  // Ask the user...
                            {
                                MessageBoxButton msgbox = MessageBoxButton.OK;
                                MessageBoxResult result = MessageBoxResult.None;
                                // The low four bits of UIHint carry the button set. The values 0,
                                // 1, 3 and 4 map to OK, OKCancel, YesNoCancel and YesNo, whose WPF
                                // enum values are the same numbers. Any other value, such as 2,
                                // falls back to a plain OK box.
                                switch (e.UIHint & 0x000F)
                                {
                                    case 0:
                                        msgbox = MessageBoxButton.OK;
                                        break;

                                    case 1:
                                        msgbox = MessageBoxButton.OKCancel;
                                        break;

                                    case 3:
                                        msgbox = MessageBoxButton.YesNoCancel;
                                        break;

                                    case 4:
                                        msgbox = MessageBoxButton.YesNo;
                                        break;
                                }

                                // Invoke blocks the engine thread until the user closes the box,
                                // and the lock stays held while it waits.
                                VelroTorBA.Dispatcher.Invoke(new Action(() =>
                                {
                                    result = MessageBox.Show(this.View, e.ErrorMessage, LocaleMgr.Instance.LookupString("MAIN_win", "VelroTor"), msgbox, MessageBoxImage.Stop);
                                }));


                                // Pressing OK on an error box with no other button marks the run as
                                // canceled. Every later progress or message callback then answers
                                // Cancel.
                                if (MessageBoxResult.OK == result && MessageBoxButton.OK == msgbox)
                                {
                                    // This applies only to a plain OK box, so an error shown with
                                    // choices never sets the flag this way.
                                    this.Canceled = true;
                                }

                                //If the messagebox type matches the UI Hint, return the result back to the BA
                                if ((e.UIHint & 0x000F) == (int)msgbox)
                                {
                                    // Because the WPF button values equal the hint values, a
                                    // mapped hint always matches, and the numeric MessageBoxResult
                                    // is handed back as the engine result. An unmapped hint such
                                    // as 2 shows OK but leaves e.Result unchanged.
                                    e.Result = (Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Result)result;
                                }
                            }
                        }

                    }
                }
                else
                {
                    // Once Canceled is set, every further error is answered with Cancel, with no
                    // prompt and no change to the message.
                    e.Result = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Result.Cancel;
                }
            }
        }

        /// <summary>
        /// Called when the BA is resolving a source.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Additional event arguments.</param>
        private void ResolveSource(object sender, Microsoft.Tools.WindowsInstallerXml.Bootstrapper.ResolveSourceEventArgs e)
        {
            // A payload that has a download source is fetched. Otherwise None is returned, and no
            // one is asked to locate the source.
            if (!string.IsNullOrEmpty(e.DownloadSource))
            {
                e.Result = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Result.Download;
            }
            else
            {
                e.Result = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Result.None;
            }
        }
        
        /// <summary>
        /// Called when apply is completed.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Additional event arguments.</param>
        private void ApplyComplete(object sender, Microsoft.Tools.WindowsInstallerXml.Bootstrapper.ApplyCompleteEventArgs e)
        {
            // The status HRESULT is cached in Result before any of the branches below, including
            // the ones that shut down the dispatcher.
            this.Result = e.Status;

            // These diagnostics are logged at error level, so they appear in the log even when
            // verbose entries are filtered out.
            Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Error, "this.State: " + this.State.ToString());
            Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Error, "_gInstalled: " + _gInstalled);
            Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Error, "Downgrade: " + Downgrade);

            // For a cancelled run, shutting down the dispatcher ends the UI message loop.
            if (this.Canceled)
            {
                VelroTorBA.Dispatcher.InvokeShutdown();
            }

            // finishesHere is true for every run without full UI, and for full-UI runs that found
            // this bundle installed or a downgrade. Those runs restart Explorer and schedule the
            // app manager here. Example: a full-UI fresh install gives false and goes on to the
            // page logic below.
            bool finishesHere = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Display.Full != this.Command.Display || (this._gInstalled || Downgrade);
            if (finishesHere)
            {
                // Runs synchronously on the engine thread and includes a three-second pause, so
                // completion is delayed by at least that long.
                RestartExplorer();

                ScheduleAppManager();
            

                // Passive runs close the window asynchronously. Quiet runs, and full-UI runs that
                // finish here, shut the dispatcher down instead.
                if (Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Display.Passive == this.Command.Display)
                {
                    VelroTorBA.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (null != this.View)
                        {
                            this.View.Close();
                        }
                    }));
                }
                else
                {
                    VelroTorBA.Dispatcher.InvokeShutdown();
                }
            }
            

            // Skipped when ExecuteError restored the pre-apply state after a user cancellation.
            // Otherwise the HRESULT decides between Applied and Failed.
            if (this.State != this.PreApplyState)
            {
                this.State = Hresult.Succeeded(e.Status) ? InstallationState.Applied : InstallationState.Failed;

                if (this.State == InstallationState.Applied)
                {
                    // A restart that is either required or already initiated sets RebootRequired,
                    // shows the reboot dialog on the UI thread and then closes the window.
                    if (Microsoft.Tools.WindowsInstallerXml.Bootstrapper.ApplyRestart.RestartRequired == e.Restart
                        || Microsoft.Tools.WindowsInstallerXml.Bootstrapper.ApplyRestart.RestartInitiated == e.Restart)
                    {
                        
                        this.RebootRequired = true;

                        VelroTorBA.Dispatcher.Invoke(new Action(() =>
                        {
                            this.ShowRebootDialog();

                            this.View.Close();
                        }));
 
                    }
                }


                 // The app manager is scheduled after a fresh install or an upgrade with the
                 // full UI; the other runs scheduled it above. ScheduleAppManager decides itself
                 // whether that applies.
                 if ((LaunchAction.Install == this.Command.Action || this.Upgrade == true) && !finishesHere)
                 {
                     Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Verbose, "DALMEVIA: ApplyComplete Action: " + this.Command.Action.ToString() + " Upgrade: " + this.Upgrade.ToString());
        
                     ScheduleAppManager();
                 } 

                // The page decisions below are queued with BeginInvoke, so they run on the UI
                // thread after this handler has returned to the engine.
                if (Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Display.Full == this.Command.Display)
                {
                    VelroTorBA.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // An uninstall, an already installed bundle or a downgrade simply closes
                        // the window.
                        if (LaunchAction.Uninstall == this.Command.Action || this._gInstalled || Downgrade)
                        {
                            if (null != this.View)
                            {
                                this.View.Close();
                            }
                        }
                        else if (this.Upgrade)
                        {
          
                            System.OperatingSystem osInfo = System.Environment.OSVersion;
                            // Windows major version 6 starts with Vista. Older systems show the
                            // reboot dialog and close, while newer ones switch to the finish page
                            // with its completion texts.
                            if (osInfo.Version.Major < 6)
                            {
                                Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Error, "Upgrade, and OS < Win Vista, prompt reboot");

                                ShowRebootDialog();

                                if (null != this.View)
                                {
                                    this.View.Close();
                                }
                            }
                            else
                            {
                                Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Error, "Upgrade, and OS >= Win Vista, close");
                                this.FinishCompleteInfo = LocaleMgr.Instance.LookupString("COMPLETE_hdr","VelroTor");
                                this.FinishHeader = LocaleMgr.Instance.LookupString("UP_TO_DATE_INSTALLED_info", "VelroTor");
                                this.CurrentPage = PageType.Page_Finish;
                            }
                                
                        }
                        else if(!this.Upgrade && ! this.RebootRequired)
                        {
                            // Update position with wait time for SYNC Ready script to finish
                            System.Security.Principal.WindowsIdentity user = System.Security.Principal.WindowsIdentity.GetCurrent();
                            // Every non-word character and underscore is removed to form a
                            // name-safe suffix for the per-user event. Example:
                            // S-1-5-21-100-200-300-1001 becomes S15211002003001001, so the event
                            // is named SyncReadyS15211002003001001.
                            string SID = Regex.Replace(user.User.ToString(), @"\W|_", "");

                            // Manual-reset and created unsignalled. A handle opened with the same
                            // name in another process shares the same kernel event, so a Set from
                            // that side releases this wait whichever side created it.
                            System.Threading.EventWaitHandle syncReadyEvent = new System.Threading.EventWaitHandle(false,
                                                                                    System.Threading.EventResetMode.ManualReset, string.Format("SyncReady{0}", SID));


                            // Progress 0 turns the bar indeterminate while the pending text is
                            // shown and the event is awaited.
                            this.Progress = 0;
                            this.Message = LocaleMgr.Instance.LookupString("PENDING_mnu", "VelroTor");
                            // Waits once for up to 60000 ms, one minute. OnSyncReady runs on a
                            // thread-pool thread either when the event is set or when the minute
                            // runs out, and the event itself is passed as the callback state so
                            // that it can be closed there.
                            SyncReadyWait = System.Threading.ThreadPool.RegisterWaitForSingleObject(syncReadyEvent, new System.Threading.WaitOrTimerCallback(OnSyncReady), syncReadyEvent, 60000, true);              

                            Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Error, "No RebootRequired and Not Upgrade");
                            
                            
                        } 
                        
                       

                    }));

                }


            } else {
                // Reached when State still equals PreApplyState, which is what ExecuteError leaves
                // after a user cancellation during apply.
                Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Verbose, "ApplyComplete: else this.State != this.PreApplyState");
            }
        }

        /// <summary>
        /// On install or uninstall, schedules a task to start app manager.
        /// </summary>
        private void ScheduleAppManager()
        {
            // An install always schedules the relaunch, while any other action does so only if the
            // app manager was running when setup started. Example: an uninstall started while the
            // app manager was not running returns here without creating a task.
            if (!WasAppManagerRunningAtInstallerStartUp && Command.Action != LaunchAction.Install)
            {
                // Only relaunch app manager for install. 
                // Uninstall or upgrade to an unsupported system
                Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Error, "DALMEVIA: InstallModel.ScheduleAppManager : (!WasAppManagerRunningAtInstallerStartUp && (LaunchAction.Install != Command.Action))");
                Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Error, "DALMEVIA: InstallModel.ScheduleAppManager : return");

                return;
            }

            try
            {
                // Creates the Task Scheduler service through COM by its class id. Passing Missing
                // for every Connect argument connects to the local machine as the current user.
                TaskScheduler.TaskScheduler taskService = (TaskScheduler.TaskScheduler)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("0F87369F-A4E5-4CFC-BD3E-73E6154572DD")));
                taskService.Connect(System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value);

                uint flags = 0;
                TaskScheduler.ITaskDefinition newTask = taskService.NewTask(flags);
                TaskScheduler.ITaskFolder rootFolder = taskService.GetFolder(@"\");

                newTask.RegistrationInfo.Author = "DALMEVIA";
                newTask.RegistrationInfo.Description = "DALMEVIA uninstall task -> relaunch app manager";
                newTask.Settings.DisallowStartIfOnBatteries = false;

                TaskScheduler.ITriggerCollection triggerCollection = newTask.Triggers;
                // A one-time time trigger. The task is registered with a null name, so the
                // scheduler generates one.
                TaskScheduler.ITimeTrigger timeTrigger = triggerCollection.Create(TaskScheduler._TASK_TRIGGER_TYPE2.TASK_TRIGGER_TIME) as TaskScheduler.ITimeTrigger;

                timeTrigger.Id = Guid.NewGuid().ToString();
                timeTrigger.Enabled = true;

                // Close down window and start a few moments after... to compensate for string downloads
                DateTime startTime = DateTime.Now.AddSeconds(5);
                // The trigger window opens 5 seconds from now and closes 10 seconds later. For
                // example, a task created at 12:00:00 may start between 12:00:05 and 12:00:15.
                DateTime endTime = DateTime.Now.AddSeconds(15);

                // The "s" format writes local time without a zone offset, and the scheduler reads
                // such a boundary as local time.
                timeTrigger.StartBoundary = startTime.ToString("s");
                timeTrigger.EndBoundary = endTime.ToString("s");

                TaskScheduler.ITaskSettings settings = newTask.Settings;
                // PT0S is a zero-length duration. As the delete delay, it removes the task as soon
                // as it expires after EndBoundary. As the execution limit, it lets the started
                // program run with no time limit.
                settings.DeleteExpiredTaskAfter = "PT0S";
                settings.ExecutionTimeLimit = "PT0S";
                settings.DisallowStartIfOnBatteries = false;
                settings.StopIfGoingOnBatteries = false;

                TaskScheduler.IActionCollection actionCollection = newTask.Actions;
                TaskScheduler.IExecAction executableAction = actionCollection.Create(TaskScheduler._TASK_ACTION_TYPE.TASK_ACTION_EXEC) as TaskScheduler.IExecAction;

                // On 64-bit Windows the 32-bit Program Files folder is used, and on 32-bit Windows
                // the regular one.
                string programFilesPath = Environment.Is64BitOperatingSystem ? System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFilesX86) : System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles);
                executableAction.Path = System.IO.Path.Combine(programFilesPath, @"ObsaVio\DALMEVIA App Manager\WDAppManager.exe");
                executableAction.WorkingDirectory = System.IO.Path.GetDirectoryName(executableAction.Path);

                executableAction.Id = Guid.NewGuid().ToString();

                // Create-or-update with the interactive token runs the program in the signed-in
                // user's desktop session.
                rootFolder.RegisterTaskDefinition(null, newTask, (int)TaskScheduler._TASK_CREATION.TASK_CREATE_OR_UPDATE, null, null, TaskScheduler._TASK_LOGON_TYPE.TASK_LOGON_INTERACTIVE_TOKEN, System.Reflection.Missing.Value);
            }
            catch (Exception exc)
            {
                Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Error, "DALMEVIA: ScheduleAppManager Error : " + exc.Message);
                // If any COM step throws, the app manager is started directly instead of through a
                // task.
                LaunchAppManager();
            }
        }

        private void LaunchAppManager()
        {
            ProcessStartInfo appManagerStartInfo = null;

            string programFilesPath = System.Environment.Is64BitOperatingSystem ? System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFilesX86) : System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles);

            string appManagerRelativePath = "obsavio\\wd app manager\\wdappmanager.exe";

            try
            {
                string appManagerPath = System.IO.Path.Combine(programFilesPath, appManagerRelativePath);

                // The executable is started directly, without the shell, and only if the file
                // exists. A missing file is skipped silently, and start errors are logged.
                if (File.Exists(appManagerPath))
                {
                    appManagerStartInfo = new ProcessStartInfo(appManagerPath);
                    appManagerStartInfo.WorkingDirectory = System.IO.Path.GetDirectoryName(appManagerPath);
                    appManagerStartInfo.UseShellExecute = false;

                    
                    Process.Start(appManagerStartInfo);
                }
             
            }
            catch (Exception exc)
            {

                Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Error, "Can not start DALMEVIA App Manager : " + exc);
            }
        }


        /// <summary>
        /// Set once in the constructor and read only by ScheduleAppManager.
        /// </summary>
        private bool WasAppManagerRunningAtInstallerStartUp
        {
            get;
            set;
        }

        private bool IsAppManagerRunning()
        {
            const string processName = "WDAppManager";
            // GetProcessesByName returns an empty array, not null, when nothing matches, so the
            // count test decides. Any process with that name visible to this process counts as
            // running.
            Process[] processes = Process.GetProcessesByName(processName);
            if (processes == null || processes.Count() < 1)
            {                
                return false;
            }

            return true;
      
        }

        private void OnSyncReady(object state, bool timeOut)
        {
            // The timeOut argument is not checked, so a real signal and the one-minute timeout
            // take the same path.
            Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Error, "OnSyncReady - Sync is ready...");

            // stop timer... this event only fires once anyway
            if(this.SyncReadyWait != null)
            {
                // With executeOnlyOnce set the callback cannot fire again. Unregistering here only
                // releases the registration; the event it waited on is closed below.
                this.SyncReadyWait.Unregister(null);
            }
            ((System.Threading.WaitHandle)state).Close();
            

            // Runs on a thread-pool thread. Setting 100 ends the indeterminate wait, and
            // CurrentPage then moves to Page_ChooseNAS.
            this.Progress = 100;
            // Launch choose a dock
            this.CurrentPage = PageType.Page_ChooseNAS;
        }    
        private void RestartExplorer()
        {
            try
            {
                // Kills every explorer process visible to this process. The first Kill that throws
                // ends the loop, and the remaining processes are left running.
                Process[] processes = Process.GetProcessesByName("explorer");

                foreach (Process process in processes)
                {                    
                    process.Kill();
                    Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Error, "DALMEVIA Log: Stopping explorer");
                }
            }
            catch (Exception ex)
            {
                Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Error, "DALMEVIA Log: Error trying to restart explorer: " + ex.ToString());
            }


            try
            {
                // After a three-second pause, explorer.exe is started through the shell only if no
                // explorer process exists by then, so a shell that has already come back is not
                // started twice.
                System.Threading.Thread.Sleep(3000);
                Process[] explorerProc = Process.GetProcessesByName("explorer");
                if (explorerProc == null || explorerProc.Length == 0)
                {
                    Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Error, "Manual restart of explorer" );
                    Process.Start(new ProcessStartInfo("explorer.exe") { UseShellExecute = true });
                }
                else
                {
                    Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Error, "Explorer already running");
                }
            }
            catch (Exception ex)
            {
                Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Error, "DALMEVIA Log: Error restarting explorer: " + ex.ToString());
            }

                
        }

        /// <summary>
        /// Parse for command line arguments (such as installFolder)
        /// </summary>
        private void ParseCommandLine()
        {
            string[] commandLineParams = this.Command.GetCommandLineArgs();


            Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Verbose, "ParseCommandLine(): ");

            for (int i = 0; i < commandLineParams.Length; ++i)
            {
                // Matches InstallFolder= case-insensitively and splits once at the first '=', so
                // the value may itself contain '='. A relative value is resolved against the
                // current directory, while a rooted one replaces it: InstallFolder=Apps with
                // current C:\Temp gives C:\Temp\Apps, and InstallFolder=D:\X stays D:\X. A later
                // occurrence overwrites an earlier one.
                if (commandLineParams[i].StartsWith("InstallFolder=",StringComparison.InvariantCultureIgnoreCase))
                {
                    string[] argVal = commandLineParams[i].Split(new char[] { '=' }, 2);
                    
                    InstallDirectory = Path.Combine(Environment.CurrentDirectory, argVal[1]);
                }
            }
        }

        

        #endregion

        /// <summary>
        /// Add a prefixed telemetry result/time pair for the given package and result.
        /// </summary>
        /// <param name="prefix">Prefix describing the category of the telemetry.</param>
        /// <param name="id">Package or container id.</param>
        /// <param name="time">Time to add to telemetry.</param>
        /// <param name="result">HResult of the operation.</param>
        private void AddPackageTelemetry(string prefix, string id, double time, int result)
        {
            lock (this)
            {
                // Each call appends two entries, a time and a result, under keys such as
                // ExecuteTime_Pkg and ExecuteResult_Pkg. Because a list is used, repeated keys are
                // kept side by side.
                string key = string.Format("{0}Time_{1}", prefix, id);
                // The milliseconds are formatted with the current culture, so the decimal
                // separator may be a comma.
                string val = time.ToString();
                this.Telemetry.Add(new KeyValuePair<string, string>(key, val));

                key = string.Format("{0}Result_{1}", prefix, id);
                // The result is written as lowercase hex of its two's-complement bits. For
                // example, -2147467259 becomes 0x80004005 and 0 becomes 0x0.
                val = "0x" + result.ToString("x");
                this.Telemetry.Add(new KeyValuePair<string, string>(key, val));
            }
        }

        public void ShowDialog(string dialogText)
        {
            // Shows the localized text for the given key as a warning, but only in full UI with a
            // view. In every other case it only writes a log entry.
            if ((Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Display.Full == this.Command.Display) && (this.View != null))
            {
                MessageBox.Show(this.View, LocaleMgr.Instance.LookupString(dialogText, "VelroTor"), LocaleMgr.Instance.LookupString("MAIN_win", "VelroTor"), MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else
            {
                Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Error, "Unsupported OS version, minimum is Vista SP2: ");
            }
        }

        public void ShowRebootDialog()
        {
            // After the user acknowledges the box, a run that is neither an upgrade nor an
            // uninstall registers itself to start at the next logon through SetLaunchOnReboot.
            // Without full UI or a view, nothing happens.
            if ((Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Display.Full == this.Command.Display) && (this.View != null))
            {
                MessageBox.Show(this.View, LocaleMgr.Instance.LookupString("REBOOTREQUIRED_TXT", "VelroTor"), LocaleMgr.Instance.LookupString("MAIN_win", "VelroTor"), MessageBoxButton.OK, MessageBoxImage.Warning);

                if (!this.Upgrade)
                {
                    if (Command.Action != LaunchAction.Uninstall)
                    {
                        
                        SetLaunchOnReboot();
                    }
                }
            }
        }

        public void ShowRebootDialog(string rebootText)
        {
            // Follows the same flow as the parameterless overload, with the caller supplying the
            // message key.
            if ((Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Display.Full == this.Command.Display) && (this.View != null))
            {
                MessageBox.Show(this.View, LocaleMgr.Instance.LookupString(rebootText, "VelroTor"), LocaleMgr.Instance.LookupString("MAIN_win", "VelroTor"), MessageBoxButton.OK, MessageBoxImage.Warning);

                if (!this.Upgrade)
                {
                    if (Command.Action != LaunchAction.Uninstall)
                    {
                        
                        SetLaunchOnReboot();
                    }
                }
            }
        }




        public void SetLaunchOnReboot()
        {

            try
            {
                // The bundle's original source path is the command the Run value launches, so the
                // same installer file starts again at this user's next logon.
                _binPath = this.Engine.StringVariables["WixBundleOriginalSource"];

                Microsoft.Win32.RegistryKey hkCurrentUser = Microsoft.Win32.Registry.CurrentUser;
                // OpenSubKey returns null when the Run key is missing. That case, like any
                // registry error, ends in the catch and is only logged.
                Microsoft.Win32.RegistryKey runKey = hkCurrentUser.OpenSubKey(_runSubKey, true);
                // SetValue with a string writes a REG_SZ, replacing any earlier value with the
                // same name.
                runKey.SetValue(_velroTorLaunchKey, _binPath);
                runKey.Close();

            }
            catch (Exception ex)
            {
                Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Error, "Error, try to set auto launch on reboot: " + ex);
            }
        }

        public void ClearLaunchOnReboot()
        {

            try
            {
                Microsoft.Win32.RegistryKey hkCurrentUser = Microsoft.Win32.Registry.CurrentUser;
                Microsoft.Win32.RegistryKey runKey;

                // A missing Run key is skipped. The value is deleted only when it is non-empty, so
                // an empty or absent value is left alone.
                if ((runKey = hkCurrentUser.OpenSubKey(_runSubKey, true)) != null)
                {
                    string value = (string)runKey.GetValue(_velroTorLaunchKey, null);

                    if (!string.IsNullOrEmpty(value))
                    {

                        runKey.DeleteValue(_velroTorLaunchKey);
                    }
                    runKey.Close();
                }
          
            }
            catch (Exception ex)
            {
                Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Error, "Error try to remove auto launch on reboot: " + ex);
            }

 
        }

        #region Properties

        /// <summary>
        /// Gets the shield source from SHGetStockIconInfo.
        /// </summary>
        public BitmapSource Shield
        {
            get
            {
                if (null == this._shieldSource)
                {
                    // Windows major version 6 and later ask the shell for the small shield stock
                    // icon, while older systems fall back to SystemIcons.Shield. The result is
                    // cached, so the shell call and the icon release happen at most once per
                    // model.
                    if (Environment.OSVersion.Version.Major >= 6)
                    {
                        SHSTOCKICONINFO iconInfo = new SHSTOCKICONINFO();
                        iconInfo.cbSize = (uint)Marshal.SizeOf(typeof(SHSTOCKICONINFO));

                        // A failure HRESULT is turned into an exception here, before hIcon is
                        // used.
                        Marshal.ThrowExceptionForHR(SHGetStockIconInfo(SHSTOCKICONID.SIID_SHIELD, SHGSI.SHGSI_ICON | SHGSI.SHGSI_SMALLICON, ref iconInfo));

                        this._shieldSource = Imaging.CreateBitmapSourceFromHIcon(iconInfo.hIcon, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());

                        DestroyIcon(iconInfo.hIcon);
                    }
                    else
                    {
                        // This handle belongs to the shared SystemIcons instance, so it is not
                        // destroyed here.
                        this._shieldSource = Imaging.CreateBitmapSourceFromHIcon(SystemIcons.Shield.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                    }
                }

                return this._shieldSource;
            }
        }

        #endregion

        #region OnBoardControl implementation

        protected override void ShowContent()
        {
            //Now we can start configure the UI...
            VelroTorBA.Dispatcher.Invoke(new Action(() =>
            {
                // Page switching runs inside a synchronous dispatcher call. The installing and
                // uninstalling pages start planning as soon as they are shown, so showing them is
                // what launches the engine.
                if (null != this.View) //Check for View existence before trying to access its values
                {
                    switch (this.CurrentPage)
                    {
                        case PageType.Page_Welcome:
                            this.View.PART_Content.ContentTemplate = this.View.FindResource("WELCOME") as DataTemplate;
                            this.View.Screen1.IsChecked = true;
                            break;
                        case PageType.Page_Installing:
                            this.View.PART_Content.ContentTemplate = this.View.FindResource("PROGRESS") as DataTemplate;
                            this.View.Screen2.IsChecked = true;
                            if (this.Bootstrapper != null) //For testing with no Bootstrapper
                            {
                                // Plans Install here whatever action the command line requested.
                                Plan(LaunchAction.Install);
                            }
                            break;
                        case PageType.Page_Uninstall:
                            this.View.PART_Content.ContentTemplate = this.View.FindResource("UNINSTALL") as DataTemplate;
                            this.View.Screen1.IsChecked = true;
                            break;
                        case PageType.Page_Uninstalling:
                            this.View.PART_Content.ContentTemplate = this.View.FindResource("UNINSTALLING") as DataTemplate;
                            this.View.Screen2.IsChecked = true;
                            if (this.Bootstrapper != null) //For testing with no Bootstrapper
                            {
                                Plan(LaunchAction.Uninstall);
                            }
                            break;
                        case PageType.Page_Finish:
                            this.View.PART_Content.ContentTemplate = this.View.FindResource("FINISH") as DataTemplate;
                            this.View.Screen4.IsChecked = true;
                            // Makes WPF re-query CanExecute, so command buttons reflect the final
                            // state on the finish page.
                            CommandManager.InvalidateRequerySuggested();
                            break;
                        default:
                            // Pages this model does not handle, such as Page_ChooseNAS, are drawn
                            // by the base class.
                            base.ShowContent();
                            break;
                    }
                }
            }));
        }

        #region Welcome Page InstallModel-Specific Properties

        /// <summary>
        /// Is EULA accepted?
        /// </summary>
        public bool IsEulaAccepted
        {
            get
            {
                return this.isEulaAccepted;
            }

            set
            {
                // Raises NextEnabled instead of its own name, because the welcome page's Next
                // button reads this flag.
                isEulaAccepted = value;
                OnPropertyChanged("NextEnabled");
            }
        }


        /// <summary>
        /// Is EULA visible?
        /// </summary>
        public Visibility IsEulaVisible
        {
            get
            {
                return _isEulaVisible;
            }

            set
            {
                _isEulaVisible = value;
                OnPropertyChanged("IsEulaVisible");

            }
        }

        #endregion

        #region UninstallOnly Page Properties

        /// <summary>
        /// Is the uninstall option checked?
        /// </summary>
        public bool UninstallChecked
        {
            get
            {
                return this.uninstallChecked;
            }

            set
            {
                // Follows the same pattern: the uninstall page enables Next only when this is
                // true.
                this.uninstallChecked = value;
                this.OnPropertyChanged("NextEnabled");
            }
        }



        #endregion

        #region Properties

        public override bool ShowPageProgress
        {
            get
            {
                // Hidden for uninstall runs at any UI level. Reading it requires a bootstrapper,
                // because it goes through Command.
                return (LaunchAction.Uninstall != this.Command.Action);
            }
        }



        public bool ShowShield
        {
            get
            {
                // Short-circuit order matters: Shield, which may load the icon, is evaluated only
                // on the welcome and uninstall pages, and the elevation variable is read last.
                return (((OnBoardModel.PageType.Page_Welcome == CurrentPage || OnBoardModel.PageType.Page_Uninstall == CurrentPage) && null != this.Shield && (!IsElevated())));
            }
        }
                
        /// <summary>
        /// Determines if the cancel option is enabled.
        /// </summary>

        private bool cancelEnabled = true;

        /// <summary>
        /// Determines if the cancel option is enabled.
        /// </summary>
        public bool CancelEnabled
        {
            get
            {
                return this.cancelEnabled;
            }
            set
            {
                // Also raises IsCancelEnabled, because that property combines this flag with
                // State.
                cancelEnabled = value;
                OnPropertyChanged("CancelEnabled");
                OnPropertyChanged("IsCancelEnabled");
            }
        }

        public bool IsCancelEnabled
        {
            get
            {
                // Cancel stays available until apply succeeds or progress reaches 70. Example:
                // progress 40 while Applying gives true, and Applied gives false even with
                // CancelEnabled still true.
                return State != InstallationState.Applied && CancelEnabled;
            }
        }
        
        
        #endregion

        #region Show properties
        
        /// <summary>
        /// Gets if the Cancel button should be displayed.
        /// </summary>
        public override bool ShowCancel
        {
            get
            {
                switch (CurrentPage)
                {
                    // Cancel is shown on the four wizard pages this model owns, and other pages
                    // defer to the base class.
                    case PageType.Page_Welcome:
                    case PageType.Page_Installing:
                    case PageType.Page_Uninstall:
                    case PageType.Page_Uninstalling:
                        return true;
                    default:
                        return base.ShowCancel;
                }
            }
        }
        
        // Returns whether the Next button will be shown in the Theme, depending on what page we're at.
        public override bool ShowNext
        {
            get
            {
                //Don't show Next button when we're at the final Uninstalling Page, only on Uninstalling Page
                return (((OnBoardModel.PageType.Page_Uninstalling) != CurrentPage) && base.ShowNext);
            }
        }

        /// <summary>
        /// Gets if the Back button should be displayed.
        /// </summary>
        public override bool ShowBack
        {
            get
            {
                switch (CurrentPage)
                {
                    // Back is never shown on the install and uninstall flow pages, so the user
                    // cannot return to the welcome page once the flow has started.
                    case PageType.Page_Welcome:
                    case PageType.Page_Installing:
                    case PageType.Page_Uninstall:
                    case PageType.Page_Uninstalling:
                    return false;
                    default:
                        return base.ShowBack;
                }
            }
        }
        #endregion

        #region Next / Back handling
        /// <summary>
        /// Gets the text for the Next button.
        /// </summary>
        public override string NextText
        {
            get
            {
                switch (CurrentPage)
                {
                    case PageType.Page_Uninstall:
                        return LocaleMgr.Instance.LookupString("UNINSTALL_btn", "VelroTor");
                    case PageType.Page_Welcome:
                        // Reads Update when DetectedRelatedBundle flagged an upgrade, and Install
                        // otherwise.
                        if (Upgrade)
                        {
                            return LocaleMgr.Instance.LookupString("UPDATE_btn", "VelroTor");
                        }
                        else
                        {
                            return LocaleMgr.Instance.LookupString("INSTALL_btn", "VelroTor");
                        }
                    case PageType.Page_Finish:
                        return LocaleMgr.Instance.LookupString("CLOSE_btn", "VelroTor");
                    default:
                        return base.NextText;
                }
            }
        }

        /// <summary>
        /// Determines if the next button is enabled.   
        /// </summary>
        public override bool NextEnabled
        {
            get
            {
                switch (CurrentPage)
                {
                    // Next depends on the EULA on the welcome page and on the checkbox on the
                    // uninstall page. It is off while the engine runs and on at the finish page.
                    case PageType.Page_Welcome:
                        return this.IsEulaAccepted;
                    case PageType.Page_Uninstall:
                        return this.UninstallChecked;
                    case PageType.Page_Installing:
                    case PageType.Page_Uninstalling:
                        return false;
                    case PageType.Page_Finish:
                        return true;
                    default:
                        return base.NextEnabled;
                }
            }
        }


        /// <summary>
        /// Handles the operation of the Next button for each page.  Can be overridden if needed before the base.
        /// </summary>
        public override void OnNext()
        {
            switch (CurrentPage)
            {
                // Leads to the pages where ShowContent plans an uninstall or an install, and Next
                // from Installing moves on to Page_ChooseNAS.
                case PageType.Page_Uninstall:
                    CurrentPage = PageType.Page_Uninstalling;
                    break;
                case PageType.Page_Welcome:
                    CurrentPage = PageType.Page_Installing;
                    break;
                case PageType.Page_Installing:
                    CurrentPage = PageType.Page_ChooseNAS;
                    break;
                case PageType.Page_Finish:
                    // On the finish page, Next closes the window.
                    if (null != this.View)
                    {
                        this.View.Close();
                    }
                    break;
                default:
                    base.OnNext();
                    break;
            }
        }

        #endregion
        

        /// <summary>
        /// Starts with the uninstalling header text, and DetectComplete changes it for the
        /// uninstall and already-installed cases.
        /// </summary>
        public string InstallCompleteHeader
        {
            get
            {
                return _installCompleteHeader;
            }
            set
            {
                _installCompleteHeader = value;
                this.OnPropertyChanged("InstallCompleteHeader");
            }
        }

        /// <summary>
        /// Collapsed until DetectComplete chooses the uninstall page.
        /// </summary>
        public Visibility IsAdditionalUninstallInfoVisible
        {
            get
            {
                return _isAdditionalUninstallInfoVisible;
            }
            set
            {        
                _isAdditionalUninstallInfoVisible = value;
                OnPropertyChanged("IsAdditionalUninstallInfoVisible");
            }
        }

        /// <summary>
        /// Reset at each DetectBegin, and replaced with the installed version on the upgrade path.
        /// </summary>
        public string InstallAdditionalInfoText
        {
            get
            {
                return this._installAdditionalInfoText;
            }

            set
            {
                this._installAdditionalInfoText = value;
                OnPropertyChanged("InstallAdditionalInfoText");
            }
        }


        public string UninstallAdditionalInfoText
        {
            get
            {
                return this._uninstallAdditionalInfoText;
            }

            set
            {
                this._uninstallAdditionalInfoText = value;
                OnPropertyChanged("UninstallAdditionalInfoText");
            }
        }

        public Visibility IsEulaLinkVisible
        {
            get
            {
                return _isEulaLinkVisible;
            }

            set
            {
                _isEulaLinkVisible = value;
                OnPropertyChanged("IsEulaLinkVisible");
            }
        }


        /// <summary>
        /// Set for downgrades in DetectComplete and for upgrades in ApplyComplete.
        /// </summary>
        public string FinishCompleteInfo
        {
            get
            {
                return _finishCompleteInfo;
            }
            set
            {
                _finishCompleteInfo = value;
                OnPropertyChanged("FinishCompleteInfo");
            }
        }

        public string FinishHeader
        {
            get
            {
                return _finishHeader;
            }
            set
            {
                _finishHeader = value;
                OnPropertyChanged("FinishHeader");
            }
        }

        /// <summary>
        /// Made visible only on the upgrade path of DetectComplete.
        /// </summary>
        public Visibility RestartWarningVisible
        {
            get
            {
                return this._restartWarningVisible;
            }
            set
            {
                this._restartWarningVisible = value;
                OnPropertyChanged("RestartWarningVisible");
            }
        }

        #endregion

        /// <summary>
        /// Helpers for HRESULT status codes.
        /// </summary>
        internal class Hresult
        {
            /// <summary>
            /// Determines whether the status code indicates success.
            /// </summary>
            /// <param name="status">Status code to check.</param>
            /// <returns>True if the status is not a failure code.</returns>
            public static bool Succeeded(int status)
            {
                // An HRESULT signals failure when its sign bit is set, so any non-negative status,
                // including S_FALSE (1), counts as success.
                return status >= 0;
            }
        }

    }
}
