using System;
using System.Windows;
using VelroTorConfiguration;
using VelroTorSettings;

namespace WDSyncUI
{
    /// <summary>
    /// WDSyncUI.exe, started by the sync menu: -configure opens the device set-up wizard,
    /// -preferences the settings window, -share "path" the window that shares a file by e-mail.
    /// </summary>
    public static class Program
    {
        #region Main
        [STAThread]
        public static void Main(string[] args)
        {
            string location = "Program.Main";
            try
            {
                var app = new Application();
                var command = args.Length > 0 ? args[0].ToLowerInvariant() : string.Empty;
                Log.LogMessage("Started with " + string.Join(" ", args), location);

                switch (command)
                {
                    case "-configure":
                        // As the settings window starts the wizard: its view first, so that the
                        // model opens at the device choice.
                        VelroTorBA.View = new AssistantView();
                        VelroTorBA.View.DataContext = new OnBoardModel();
                        app.Run(VelroTorBA.View);
                        break;

                    case "-preferences":
                        new ShowSettings().Show();
                        app.Run();
                        break;

                    case "-share":
                        if (args.Length > 1)
                        {
                            app.Run(new ShareWindow(args[1]));
                        }
                        break;

                    default:
                        // -conflicts too: there is no conflicts window and the service offers no
                        // conflict operations.
                        Log.LogMessage("Nothing to open for " + command, location);
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.LogError(ex.Message, location, ex);
            }
        }
        #endregion
    }
}
