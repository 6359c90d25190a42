namespace VelroTorConfiguration.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Windows.Input;
    using MVVM;
    using VelroTorDataContracts.DeviceInfo;
    using WDLocale;
    using WDUtilities;

    /// <summary>
    /// The device user login dialog (DeviceUserLogin): the device's users to choose from, and the
    /// chosen user's password, checked by logging in to the device through the service.
    /// </summary>
    public class DeviceUserCredentialsViewModel : ObservableObject
    {
        #region Fields
        private readonly Uri _url;
        private User _user;
        private ICommand _signInCommand;
        #endregion Fields

        #region Constructor
        /// <param name="model">The wizard</param>
        /// <param name="url">The device's address</param>
        public DeviceUserCredentialsViewModel(OnBoardModel model, Uri url)
        {
            Model = model;
            _url = url;
        }
        #endregion Constructor

        #region Properties
        public OnBoardModel Model { get; private set; }

        /// <summary>
        /// The device's name, shown in the dialog.
        /// </summary>
        public string Name { get; set; }

        public IEnumerable<User> Users { get; set; }

        public User User
        {
            get
            {
                return _user;
            }
            set
            {
                _user = value;
                NotifyPropertyChanged(() => User);
            }
        }

        public string Password { get; set; }

        /// <summary>
        /// Closes the dialog with a true result.
        /// </summary>
        public Action CloseAction { get; set; }

        /// <summary>
        /// Signs in with the user and password (a Tuple&lt;User, ShowPasswordBox&gt; from
        /// DeviceUserLoginParametersConverter); the dialog closes when the device accepts them.
        /// </summary>
        public ICommand SignInCommand
        {
            get
            {
                if (null == _signInCommand)
                {
                    _signInCommand = new WDUtilities.RelayCommand((param) =>
                    {
                        Tuple<User, ShowPasswordBox> login = param as Tuple<User, ShowPasswordBox>;
                        if (null != login && null != login.Item1)
                        {
                            SignIn(login.Item1, login.Item2.Password);
                        }
                    });
                }
                return _signInCommand;
            }
        }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Logs in to the device as the user (service: GetUserInfo); a refusal is shown and the
        /// dialog stays open.
        /// </summary>
        private void SignIn(User user, string password)
        {
            try
            {
                VelroTorDevice device = new VelroTorDevice
                {
                    Url = _url,
                    Type = new DeviceType(),
                    DeviceUser = new DeviceUser { User = user.UserName, Password = password ?? string.Empty },
                };
                using (VelroTorCommunicationEndpoint endpoint = VelroTorCommunicationEndpoint.GetInstance())
                {
                    endpoint.GetUserInfo(device);
                }
                User = user;
                Password = password;
                Model.LogMessage("Signed in to " + Name + " as " + user.UserName);
                CloseAction();
            }
            catch (Exception ex)
            {
                Log.LogError(ex.Message, GetType().Name + ": " + MethodBase.GetCurrentMethod(), ex);
            }
        }
        #endregion Methods
    }
}
