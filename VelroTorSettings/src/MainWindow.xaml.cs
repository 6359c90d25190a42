/*
 * Runs the settings window. The constructor logs the launch, hands its dispatcher to
 * PreferencesModel, builds the model the window binds to, and shows the first page. Checking a tab
 * toggle calls ShowPage, which reads SelectedTab and swaps in a new page control. OnHelp opens the
 * learning center at the section for the checked tab. When the window closes, it drops the model
 * and disposes of it, so the model lives as long as the window.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

using WDLog;
using WDLocale;

namespace VelroTorSettings
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public enum Tabs
        {
            General,
            Folders,
            VersionHistory,
            DeleteHistory,
            Conflicts,
            About,
        }

        /// <summary>
        /// Tests the toggles in the order Folders, VersionHistory, DeleteHistory, About and returns
        /// the first one checked. If none is checked, it returns General whatever the general
        /// toggle's state. Comparing with true treats an unset (null) IsChecked as unchecked.
        /// </summary>
        public Tabs SelectedTab
        {
            get
            {
                Tabs tab = Tabs.General;

                if (PREF_SYNCPAIRS.IsChecked == true)
                {
                    tab = Tabs.Folders;
                }
                else if (PREF_VersionHistory.IsChecked == true)
                {
                    tab = Tabs.VersionHistory;
                }
                else if (PREF_DeleteHistory.IsChecked == true)
                {
                    tab = Tabs.DeleteHistory;
                }
                else if (PREF_ABOUT.IsChecked == true)
                {
                    tab = Tabs.About;
                }

                return (tab);
            }
        }


        public MainWindow()
        {
            try
            {
                Log.DoLogMessage("DALMEVIA Sync Settings launched", String.Empty);

                // Must come before anything that fills AboutVelroTor.Components, which dispatches
                // through this.
                PreferencesModel.Dispatcher = this.Dispatcher;

                // The model is assigned as DataContext before InitializeComponent, so bindings
                // created while the XAML loads already see it.
                var model = new PreferencesModel();
                model.MainWindow = this;
                this.DataContext = model;

                this.Closed += OnClosed;
                InitializeComponent();
                // ShowPage is called only after InitializeComponent, since PART_Content is null
                // until then.
                ShowPage();
            }
            catch (Exception ex)
            {
                // Builds a section name such as "MainWindow: Void .ctor()" for the error log; the
                // exception is logged and not rethrown.
                string sectionName = this.GetType().Name + ": " + MethodBase.GetCurrentMethod();
                Log.DoLogError(ex.Message, sectionName, null);
            }
        }

        private void OnClosed(object sender, EventArgs e)
        {
            this.Closed -= OnClosed;

            // Give the GC a hand.
            var model = this.DataContext as PreferencesModel;
            // The DataContext is cleared before Dispose, so bindings let go of the model before it
            // is torn down.
            this.DataContext = null;

            if (model != null)
            {
                model.Dispose();
                model = null;
            }
        }

        private void OnClose(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void OnHelp(object sender, RoutedEventArgs e)
        {
            // Looks first for <common locale folder>\DALMEVIA Sync\<culture
            // folder>\WDSyncLearningCenter.html. Only if that file is missing does it fall back to
            // the same name in LocaleDir, which is not checked for existence.
            string uri = Path.Combine(WDLocale.LocaleMgr.CommonLocaleFolder, "DALMEVIA Sync", LocaleMgr.Instance.CultureFolder, "WDSyncLearningCenter.html");
            if (!File.Exists(uri)) uri = Path.Combine(WDLocale.LocaleMgr.Instance.LocaleDir, "WDSyncLearningCenter.html");
            // Stays null when no tab toggle is checked, and LaunchBrowser then gets no anchor.
            string anchor = null;
            if (PREF_GENERAL.IsChecked == true)
            {
                anchor = "#GeneralTabFunctions";
            }
            else if (PREF_SYNCPAIRS.IsChecked == true)
            {
                anchor = "#FoldersTabFunctions";
            }
            else if (PREF_VersionHistory.IsChecked == true)
            {
                anchor = "#VersionHistoryTabFunctions";
            }
            else if (PREF_DeleteHistory.IsChecked == true)
            {
                anchor = "#DeletedFilesTabFunctions";
            }
            else if (PREF_ABOUT.IsChecked == true)
            {
                anchor = "#AboutTabFunctions";
            }

            WDUtilities.WindowHelper.LaunchBrowser(uri, anchor);
            e.Handled = true;
        }

        private void PREF_SYNCPAIRS_Checked(object sender, RoutedEventArgs e)
        {
            ShowPage();
        }

        private void OnTabChecked(object sender, RoutedEventArgs e)
        {
            ShowPage();
        }

        /// <summary>
        /// Shows the page of the selected tab; the pages share the window's model. Tabs checked
        /// while the window loads wait for the constructor's call.
        /// </summary>
        private void ShowPage()
        {
            if (null == PART_Content)
            {
                return;
            }

            // Every call builds a new page, so switching away and back shows a fresh control; any
            // tab without its own case gets the general page.
            switch (SelectedTab)
            {
                case Tabs.Folders:
                    PART_Content.Content = new SyncPairsPreferences();
                    break;
                case Tabs.VersionHistory:
                    PART_Content.Content = new VersionHistoryPreferences();
                    break;
                case Tabs.DeleteHistory:
                    PART_Content.Content = new DeleteHistoryPreferences();
                    break;
                case Tabs.About:
                    PART_Content.Content = new AboutVelroTor();
                    break;
                default:
                    PART_Content.Content = new GeneralPreferences();
                    break;
            }
        }
    }
}
