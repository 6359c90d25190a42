using MVVM;

namespace WDMenu.Functions
{
    /// <summary>
    /// Visibility, state and width of a menu entry; a null width leaves it to the host.
    /// </summary>
    public abstract class MenuItem : ObservableObject, IMenuItem
    {
        #region Fields
        private bool _isVisible = true;
        private bool _isEnabled = true;
        #endregion

        #region Properties
        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                _isVisible = value;
                NotifyPropertyChanged(() => IsVisible);
            }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                _isEnabled = value;
                NotifyPropertyChanged(() => IsEnabled);
            }
        }

        public double? MinWidth { get; set; }

        public double? MaxWidth { get; set; }
        #endregion
    }
}
