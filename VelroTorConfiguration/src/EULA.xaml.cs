using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;

namespace VelroTorConfiguration
{
    /// <summary>
    /// Interaction logic for EULA.xaml
    /// </summary>
    public partial class EULA : Window
    {
        #region Constructor(s)/Destructor(s)
        public EULA()
        {
            InitializeComponent();

            // To suppress script errors
            this.PART_EULA.AddHandler(
                Hyperlink.RequestNavigateEvent,
                new RoutedEventHandler(HandleHyperlinkClick));

            try
            {
                System.Reflection.Assembly myAssembly = this.GetType().Assembly;
                // The culture name picks the embedded page, with dashes swapped for underscores.
                // For example, fr-FR gives
                // VelroTorConfiguration.Locale.EULA.fr_FR.lproj.EULA.html.
                string url = string.Format("VelroTorConfiguration.Locale.EULA.{0}.lproj.EULA.html", WDLocale.LocaleMgr.Instance.CultureName.Replace('-', '_'));
                try
                {
                    this.PART_EULA.NavigateToStream(myAssembly.GetManifestResourceStream(url));
                }
                catch // Just to establish a fallback if all else fails
                {
                    // Any failure loading the localised page, including a culture with no embedded
                    // page, falls back to the en_US page.
                    url = string.Format("VelroTorConfiguration.Locale.EULA.en_US.lproj.EULA.html", WDLocale.LocaleMgr.Instance.CultureName);
                    this.PART_EULA.NavigateToStream(myAssembly.GetManifestResourceStream(url));
                }
            }
            catch (Exception)
            {

            }
        }

        // for suppressing 'target="_blank"' tags in HTML
        private void HandleHyperlinkClick(object inSender, RoutedEventArgs args)
        {
            // Only hyperlink sources are handled; other navigation requests continue as usual.
            Hyperlink link = args.Source as Hyperlink;
            if (link != null)
            {
                try
                {
                    // Opens the link in the default browser. A failure to start it is ignored, but
                    // the event is still marked handled, so the control never navigates itself.
                    System.Diagnostics.Process.Start(link.NavigateUri.ToString());
                }
                catch { }
                args.Handled = true;
            }
        }

        #endregion Constructor(s)/Destructor(s)
    }
}
