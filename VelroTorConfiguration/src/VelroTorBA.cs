/*
 * Runs as the bootstrapper application for the installer. Run builds the InstallModel, routes its
 * logging delegates into the engine log, and takes a version-named mutex so that a second copy
 * exits at once. It then checks for an older related product through the MSI related-product
 * calls. In Full or Passive display it builds the AssistantView and shows it only after the OS,
 * older-product and pending-reboot checks pass. Other display modes make the product and reboot
 * checks but only log and return. The static Dispatcher, View and Model are set inside Run, and
 * every path ends in Engine.Quit.
 */
namespace VelroTorConfiguration
{
    using System;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Text;
    using System.Windows;
    using System.Windows.Threading;
    using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
    using WDLog;
    using WDUtilities;

    public class VelroTorBA : BootstrapperApplication
    {
        #region Public
        /// <summary>
        /// Captured in Run from the thread that runs it. That same thread's dispatcher is later
        /// pumped by Dispatcher.Run.
        /// </summary>
        public static Dispatcher Dispatcher{get;set;}
        /// <summary>
        /// Zero is the Windows success code. Both MSI calls are tested against it, and it is passed
        /// to Engine.Quit.
        /// </summary>
        public const int ERROR_SUCCESS = 0;
        /// <summary>
        /// Assigned only when the display mode is Full or Passive, and null otherwise.
        /// </summary>
        public static AssistantView View { get; set; }
        public static InstallModel Model { get; private set; }
        #endregion Public

        /// <summary>
        /// Writes into sbProductCode the product code of the product at index iIndex registered
        /// under the given upgrade code. Any nonzero return means no product was found there or the
        /// call failed.
        /// </summary>
        [DllImport("msi.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern uint MsiEnumRelatedProducts(string strUpgradeCode, int reserved, int iIndex, [Out] StringBuilder sbProductCode);

        /// <summary>
        /// The len argument is in and out: it gives the buffer size going in and the number of
        /// characters written coming back.
        /// </summary>
        [DllImport("msi.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern int MsiGetProductInfo(string product, string property, [Out] StringBuilder valueBuf, ref int len);

        /// <summary>
        /// Named mutex created in Run with initial ownership. Being static, it is held for the life
        /// of the process.
        /// </summary>
        private static Mutex _singleton = null;

        // GUIDs are for DALMEVIA Smartware 1.4/1.5 (x86/x64)
        private bool DetectSmartWare14()
        {
            // Upgrade codes to enumerate. The x64 code is tried only when enumerating the x86 code
            // fails.
            string x86guid = "{E69D2FCC-1127-471F-B5D2-7909A6C042E0}";
            string x64guid = "{5836C6F9-9BEB-4A61-A98F-A27F95D09CE7}";

            StringBuilder productName = new StringBuilder(255);
            StringBuilder relatedProduct = new StringBuilder(255);
            // Shared buffer size for MsiGetProductInfo. Only one of the two branches can call it,
            // so the by-ref value is consumed once.
            int length = 255;
            bool isSWInstalled = false;

            Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Error, "DetectSmartWare14 Start ");
            // Index 0 looks only at the first product registered under the upgrade code.
            uint retval = MsiEnumRelatedProducts(x86guid, 0, 0, relatedProduct); // x86 version, or x64 bootstrapper on x64 system
            if (retval == ERROR_SUCCESS)
            {
                if (MsiGetProductInfo(relatedProduct.ToString(), "ProductName", productName, ref length) == ERROR_SUCCESS)
                {
                    // The comparison is case-sensitive, so a related product whose name differs
                    // even in letter case leaves the result false.
                    if (string.Compare("DALMEVIA SmartWare", productName.ToString(), false) == 0)
                    {
                        Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Error, "found product name matched: " + productName.ToString());
                        isSWInstalled = true;
                    }
                }
            }
            else if (MsiEnumRelatedProducts(x64guid, 0, 0, relatedProduct) == ERROR_SUCCESS)
            {
                if (MsiGetProductInfo(relatedProduct.ToString(), "ProductName", productName, ref length) == ERROR_SUCCESS)
                {
                    if (string.Compare("DALMEVIA SmartWare", productName.ToString(), false) == 0)
                    {
                        Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Error, "found product name matched: " + productName.ToString());
                        isSWInstalled = true;
                    }
                }
            }
            // True only when a related product was found and its name matched exactly.
            return isSWInstalled;
        }


        /// <summary>
        /// True for versions above 6.0. Version 6.0 passes only when its service pack number parses
        /// to 2 or more. Every other case, including an exception, gives false.
        /// </summary>
        private bool IsSupportedOS
        {
            get
            {
                try
                {
                    Int32 servicePack = Int32.MinValue;
                    // For WinXP, ServicePack Returns "Service Pack 3"
                    // For Vista It returns "Service Pack 2"
                    bool success = true; 
                    
                    if (Environment.OSVersion.Version > new Version(6,0))
                        return true;
                    // Vista
                    if (Environment.OSVersion.Version == new Version(6,0))
                    {
                        Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Error,"IsSupportedOS Major.Minor: " + Environment.OSVersion.Version.Major + "." + Environment.OSVersion.Version.Minor);
                        // Removing the prefix turns "Service Pack 2" into " 2", which int.TryParse
                        // accepts despite the space. An empty service pack string fails to parse,
                        // so the property returns false.
                        success = int.TryParse(Environment.OSVersion.ServicePack.Replace("Service Pack", ""), out servicePack);
                        if (success && servicePack >= 2)
                        {
                            Engine.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Error, "IsSupportedOS SP: " + servicePack);
                            return true;
                        }
                        return false;
                    }
                    return false;
                }
                catch
                {
                    // Any failure while reading the OS details counts as unsupported.
                    return false;
                }
            }
        }

        /// <summary>
        /// Reads the engine variable as text and treats any nonzero integer as pending, so "1"
        /// gives true and "0" gives false. Any exception from the lookup or the conversion is
        /// swallowed, which leaves the result false.
        /// </summary>
        private bool RebootPending()
        {
            bool rebootPending = false;
            try
            {
                string retVal = Engine.StringVariables["RebootPending"];
                Engine.Log(LogLevel.Verbose, string.Format("RebootPending={0}", retVal));
                rebootPending = Convert.ToInt32(retVal) != 0;
            }
            catch
            {
            }

            return rebootPending;
        }

        /// <summary>
        /// Entry point called by the engine. The outer catch logs any exception and still quits the
        /// engine.
        /// </summary>
        protected override void Run()
        {
            try
            {
                Engine.Log(LogLevel.Verbose, "Running the VelroTor BA-MM.");

                // Must be created first, because the mutex name below reads Model.Version.
                Model = new InstallModel(this);

                VelroTorBA.Dispatcher = Dispatcher.CurrentDispatcher;

                Model.LogMessage = (message, location) =>
                {
                    // Produces message, newline, location, newline. For example, ("Failed",
                    // "Setup") becomes "Failed\r\nSetup\r\n".
                    string logMsg = String.Format("{1}{0}{2}{0}", Environment.NewLine, message, location);
                    Engine.Log(LogLevel.Verbose, logMsg);
                };

                Model.LogError = (message, location, exception) =>
                {
                    // Appends the exception's ToMessage text, or nothing when the exception is
                    // null. The error is also passed on to WDLog.Logger.
                    string logMsg = String.Format(
                        "{1}{0}{2}{0}{3}{0}",
                        Environment.NewLine,
                        message,
                        location,
                        ((exception != null) ? exception.ToMessage() : String.Empty));
                    Engine.Log(LogLevel.Verbose, logMsg);
                    WDLog.Logger.LogError(message, location, exception);
                };

                try
                {
                    _singleton = new Mutex(true, "WDVelroTorBA" + Model.Version.Major + Model.Version.Minor + Model.Version.Revision + Model.Version.Build);
                    bool foundSmartWare = false;
                    // Runs before the single-instance check and in every display mode. Its result
                    // is used by both branches below.
                    if (this.DetectSmartWare14() == true)
                        foundSmartWare = true;

                    // Now at least 1 instance is running
                    if (!_singleton.WaitOne(TimeSpan.Zero, true))
                    {
                        // Another process holds the mutex. Returning here still runs the finally
                        // block, which quits the engine.
                        return;
                    }

                    // Only Full and Passive display get a window. All other modes take the else
                    // branch.
                    if (Model.Command.Display == Display.Full || Model.Command.Display == Display.Passive)
                    {
                        Engine.Log(LogLevel.Verbose, "Creating a UI.");

                        View = new AssistantView();
                        View.Loaded += (sender, e) =>
                        {
                            // Closes the splash screen once the main window has loaded.
                            Model.Engine.CloseSplashScreen();
                        };

                        View.Closed += (sender, e) =>
                        {
                            // Stops the dispatcher loop started below, so Run can reach
                            // Engine.Quit in the finally block.
                            View.Dispatcher.InvokeShutdown();
                        };

                        // Makes the Model the source for the view's bindings.
                        View.DataContext = Model;

                        // ensure we are on Windows Vista SP2. (v6.0.0)
                        if (IsSupportedOS == false)
                        {
                            Engine.Log(LogLevel.Verbose, "OS must be >= Vista SP2 (6.0 service pack 2).");
                            // Show a dialog stating minimum OS. Don't *quite* launch the UI.
                            Model.ShowDialog("MINIMUM_OS_TXT");
                            // Returning here skips View.Show and Dispatcher.Run, and the finally
                            // block quits the engine.
                            return;
                        }

                        // ensure smartware 1.4 or later is installed...
                        if (foundSmartWare == true)
                        {
                            // BA is being run for the first time and it detected SW < 1.4. This is switched to completely quiet 
                            // because if the user JUST completed the SW 1.4 installer and left the SW service running we cannot just 
                            // restart SW service to scan and commit devices.
                            Engine.Log(LogLevel.Verbose, "Creating a UI."); Model.ShowRebootDialog("FOUND_PRE_15_SMARTWARE_txt"); return;
                        }

                        // install the Condition couldn't get hit for ARM(1.4 or later exists) but still, we need below condition for x86/64
                        Engine.Detect();
                        // Checked after Engine.Detect. A pending reboot shows the reboot dialog
                        // and returns without ever showing the view.
                        if (RebootPending() == true)
                        { 
                            Engine.Log(LogLevel.Error, "Reboot pending, reboot and retry");
                            Model.ShowRebootDialog("REBOOT_PENDING_TXT"); return;
                        }
                        
                        // Show does not block. The Dispatcher.Run call below keeps the thread
                        // processing window messages until View.Closed shuts the loop down.
                        View.Show();
                    }
                    else
                    {
                        // if command run via /uninstall :
                        if (foundSmartWare == true)
                        {
                            // In the other display modes the older product is only logged, and Run
                            // returns without any UI.
                            Engine.Log(LogLevel.Error, "Smartware < 1.4 found. Update Smartware, then re-install.");
                            return; // uninstall will still continue since Condition wasn't met.
                        }

                        // install the Condition couldn't get hit for ARM(1.4 or later exists) but still, we need below condition for x86/64
                        Engine.Detect();
                        if (RebootPending() == true)
                        {
                            Engine.Log(LogLevel.Error, "Reboot pending, reboot and retry");
                            // Returns without starting the dispatcher loop, and the finally block
                            // quits the engine.
                            return; // install will still continue since Condition wasn't met.
                        }
                    }

                    // Reached only when none of the checks returned early. It blocks this thread
                    // while pumping its dispatcher.
                    Dispatcher.Run();
                }
                finally
                {
                    // when the command finishes, stop the BA-MM process.
                    Engine.Quit(ERROR_SUCCESS);
                }
            }
            catch (Exception ex)
            {
                // Logs the full exception text, stack trace included.
                Engine.Log(LogLevel.Verbose, ex.ToString());
                // Quits with the success code even after an exception.
                Engine.Quit(ERROR_SUCCESS);
            }
        }
    }
}
