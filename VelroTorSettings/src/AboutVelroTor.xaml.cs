using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using WDUtilities;
using WDLocale;

namespace VelroTorSettings
{
    public partial class AboutVelroTor : UserControl
    {
        /// <summary>
        /// Orders entries by FileDescription only, so two files with the same description compare
        /// as equal.
        /// </summary>
        public class ComponentInfoComparer : IComparer<FileVersionInfo>
        {
            #region IComparer Members

            public int Compare(FileVersionInfo x, FileVersionInfo y)
            {
                // string.CompareTo is culture-sensitive, so the sort order follows the current
                // culture.
                return x.FileDescription.CompareTo(y.FileDescription);
            }

            #endregion
        }

        private static System.Reflection.Assembly _assembly = null;

        public static string AssemblyCopyright
        {
            get
            {
                // Reads only this assembly's own attribute (no inheritance) and gives an empty
                // string if it is absent.
                object[] attributes = System.Reflection.Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(System.Reflection.AssemblyCopyrightAttribute), false);
                return attributes.Length == 0 ? string.Empty : ((AssemblyCopyrightAttribute)attributes[0]).Copyright;
            }
        }


        /// <summary>
        /// Shared by every instance and filled once by the static constructor, so reopening the
        /// About page never rescans.
        /// </summary>
        public static readonly SortableObservableCollection<System.Diagnostics.FileVersionInfo> _components = new SortableObservableCollection<FileVersionInfo>();
        public static SortableObservableCollection<System.Diagnostics.FileVersionInfo> Components
        {
            get { return (_components); }
        }

        /// <summary>
        /// Runs once per AppDomain. The two scans run in parallel on the thread pool and may finish
        /// in either order; the sorted insert makes the result the same either way.
        /// </summary>
        static AboutVelroTor()
        {
            _assembly = Assembly.GetExecutingAssembly();

            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                GetComponentInfo();
            });

            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                GetCommonFilesInfo();
            });
        }

        public AboutVelroTor()
        {
            this.InitializeComponent();
            this.DataContext = this; // We don't really have a viewmodel for this
        }

        private void ViewEULA(object sender, RoutedEventArgs e)
        {
            VelroTorConfiguration.EULA wnd = new VelroTorConfiguration.EULA();
            wnd.Owner = Window.GetWindow(this);
            wnd.ShowDialog();
        }

        /// <summary>
        /// Invoke blocks the worker until the UI thread has added every item.
        /// PreferencesModel.Dispatcher must already be set, which MainWindow does before
        /// InitializeComponent.
        /// </summary>
        private static void AddComponentInfo(List<FileVersionInfo> components)
        {
            //always dispatch to the main thread when updating a collection of components
            PreferencesModel.Dispatcher.Invoke(new Action(() =>
            {
                foreach (FileVersionInfo info in components)
                {
                    DoAddComponentInfo(info);
                }
            }));
        }

        protected static void DoAddComponentInfo(FileVersionInfo info)
        {
            // A failure drops only this entry; the caller's loop carries on with the rest.
            try
            {
                lock (Components)
                {
                    //insert the new version info so the array is kept sorted
                    // A miss returns the bitwise complement of the insertion point, e.g. -3 means
                    // insert at 2. A hit means that description is already listed, so the entry is
                    // skipped.
                    int idx = Components.BinarySearch(info, new ComponentInfoComparer());
                    if (idx < 0)
                    {
                        Components.Insert(~idx, info);
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        private static void GetCommonFilesInfo()
        {
            List<string> additionalFiles = new List<string>();
            additionalFiles.Add("DALMEVIA Update");

            AddComponentInfo(WDUtilities.ComponentInfo.GetCommonFilesInfo(additionalFiles));
        }

        private static void GetComponentInfo()
        {
            string programFiles = System.Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            // The trailing separator makes the Replace in the 64-bit branch swap a whole folder
            // prefix, e.g. "C:\Program Files (x86)\" to "C:\Program Files\".
            if (!programFiles.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
                programFiles += System.IO.Path.DirectorySeparatorChar;

            // Stays empty on a 32-bit system, where the 64-bit branch below is skipped.
            string programFilesx86 = string.Empty;
            if (Environment.Is64BitOperatingSystem)
            {
                try
                {
                    programFilesx86 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
                    if (!programFilesx86.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
                        programFilesx86 += System.IO.Path.DirectorySeparatorChar;
                }
                catch (Exception)
                {
                }
            }

            //get the books assembly name (sync engine) plus books plugin in the same folder as WdSyncSettings
            System.Collections.Generic.List<System.Diagnostics.FileVersionInfo> components = WDUtilities.ComponentInfo.GetComponentInfo(_assembly);

            var path = System.IO.Path.GetDirectoryName(_assembly.Location);
            // Strips the plugin subfolder to reach the install folder, e.g.
            // "C:\Apps\Tool\Plugins\WD Sync" becomes "c:\apps\tool". The whole path is
            // lowercased.
            var installFolder = path.ToLower().Replace(@"\plugins\wd sync", string.Empty);
            components.AddRange(WDUtilities.ComponentInfo.GetComponentInfo(installFolder, false));

            //get the agent installed by VelroTor with DALMEVIA Update
            var agent = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(installFolder), "DALMEVIA Sync");
            components.AddRange(WDUtilities.ComponentInfo.GetComponentInfo(agent, false));

            var agentPlugins = System.IO.Path.Combine(agent, "Plugins");
            components.AddRange(WDUtilities.ComponentInfo.GetComponentInfo(agentPlugins, false));

            if (Environment.Is64BitOperatingSystem)
            {
                // Points the agent path at the native Program Files root so a 64-bit install is
                // scanned too; the install folder was lowercased above, so the root is too.
                var nativeAgent = agent.Replace(programFilesx86.ToLower(), programFiles);
                components.AddRange(WDUtilities.ComponentInfo.GetComponentInfo(nativeAgent, false));
            }

            AddComponentInfo(components);
        }

        private void OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                // The configured URL already has a query string, hence "&" before the language
                // code.
                string url = VelroTorSettings.Properties.Settings.Default.Url_PolicyFile + "&swlang=" + LocaleMgr.Instance.ThreeLetterCode;
                WindowHelper.ShowURI(url);
                e.Handled = true;
            }
            catch (Exception)
            {
                

            }
        }
    }
}
