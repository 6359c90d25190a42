using System;
using System.Windows;

namespace VelroTorConfiguration
{
    /// <summary>
    /// The wizard's window: the model (InstallModel or OnBoardModel) puts each page's template in
    /// PART_Content and checks the step it belongs to (Screen1-Screen4).
    /// </summary>
    public partial class AssistantView : Window
    {
        #region Constructor(s)/Destructor(s)

        #region Public
        /// <summary>
        /// Outside the setup (the settings window) nothing has set the wizard's dispatcher yet;
        /// it is this window's.
        /// </summary>
        public AssistantView()
        {
            this.InitializeComponent();
            if (null == VelroTorBA.Dispatcher)
            {
                VelroTorBA.Dispatcher = this.Dispatcher;
            }
        }
        #endregion Public

        #region Private
        /// <summary>
        /// Shows the license agreement.
        /// </summary>
        private void OnShowEula(object sender, RoutedEventArgs e)
        {
            EULA eula = new EULA();
            eula.Owner = this;
            eula.ShowDialog();
        }
        #endregion Private

        #endregion Constructor(s)/Destructor(s)
    }
}
