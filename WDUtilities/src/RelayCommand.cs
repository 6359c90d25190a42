using System;
using System.Windows.Input;

namespace WDUtilities
{
    /// <summary>
    /// Command that hands its parameter to a delegate; a second delegate, when given, says whether
    /// it can execute, asked again whenever WPF requeries the commands.
    /// </summary>
    public class RelayCommand : ICommand
    {
        #region private vars
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;
        #endregion

        #region CC's
        public RelayCommand(Action<object> execute, Predicate<object> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }
        #endregion

        #region ICommand
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return (null == _canExecute) || _canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }
        #endregion
    }
}
