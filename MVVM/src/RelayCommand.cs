using System;
using System.Windows.Input;

namespace MVVM
{
    /// <summary>
    /// Command that hands its parameter to a delegate; it can always execute.
    /// </summary>
    public class RelayCommand : ICommand
    {
        #region Fields
        private readonly Action<object> execute;
        #endregion

        public RelayCommand(Action<object> execute)
        {
            this.execute = execute;
        }

        #region ICommand
        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            this.execute(parameter);
        }
        #endregion
    }

    /// <summary>
    /// Command that hands its parameter, cast to T, to a delegate; it can always execute.
    /// </summary>
    public class RelayCommand<T> : ICommand
    {
        #region Fields
        private readonly Action<T> execute;
        #endregion

        public RelayCommand(Action<T> execute)
        {
            this.execute = execute;
        }

        #region ICommand
        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            this.execute((T)parameter);
        }
        #endregion
    }
}
