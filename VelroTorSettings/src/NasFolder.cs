using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using VelroTorConfiguration;
using VelroTorDataContracts.DeviceInfo;

namespace VelroTorSettings
{
    /// <summary>
    /// A folder of a NAS share in the folder browser's tree. Its subfolders come from the
    /// service (GetDirectories) when they are first asked for, and again through GetSubFolders.
    /// FullPath is the path on the device, e.g. "/Public/" for a share and "/Public/Docs" for a
    /// folder in it.
    /// </summary>
    internal class NasFolder : INotifyPropertyChanged
    {
        #region private vars
        private readonly VelroTorDevice _device;
        private readonly PreferencesModel _model;
        private List<NasFolder> _subFolders;
        private bool _isSelected;
        private bool _isExpanded;
        #endregion

        #region CC's
        public NasFolder(VelroTorDevice device, string fullPath, PreferencesModel model)
        {
            _device = device;
            _model = model;
            FullPath = fullPath;
        }
        #endregion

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
        #endregion

        #region properties
        public string FullPath { get; private set; }

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        public bool IsExpanded
        {
            get
            {
                return _isExpanded;
            }
            set
            {
                _isExpanded = value;
                OnPropertyChanged("IsExpanded");
            }
        }

        /// <summary>
        /// The subfolders, read from the device on first use.
        /// </summary>
        public IEnumerable<NasFolder> ItemSource
        {
            get
            {
                if (null == _subFolders)
                {
                    GetSubFolders();
                }
                return _subFolders;
            }
        }
        #endregion

        #region public methods
        /// <summary>
        /// Reads the subfolders from the device again. The model shows the query while it runs;
        /// a failure is logged and shown, and leaves no subfolders.
        /// </summary>
        public void GetSubFolders()
        {
            List<NasFolder> folders = new List<NasFolder>();
            try
            {
                _model.BeginQuery();
                using (var comm = VelroTorCommunicationEndpoint.GetInstance())
                {
                    // Children are named without a trailing separator, e.g. "/Public/" and
                    // "Docs" give "/Public/Docs".
                    foreach (string name in comm.GetDirectories(_device, FullPath))
                    {
                        folders.Add(new NasFolder(_device, FullPath.TrimEnd('/') + "/" + name, _model));
                    }
                }
            }
            catch (Exception ex)
            {
                string location = string.Format("{0}: {1}", GetType().Name, MethodInfo.GetCurrentMethod());
                Log.LogError(null, ex.Message, location, ex);
            }
            finally
            {
                _model.EndQuery();
            }

            _subFolders = folders;
            OnPropertyChanged("ItemSource");
        }
        #endregion
    }
}
