using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows.Threading;

namespace MVVM
{
    /// <summary>
    /// Base of the view models: raises PropertyChanged by a property expression, directly or on
    /// the UI dispatcher.
    /// </summary>
    public abstract class ObservableObject : INotifyPropertyChanged
    {
        #region Fields
        /// <summary>
        /// The dispatcher of the thread that first touched a view model, normally the UI thread;
        /// the program may set another.
        /// </summary>
        public static Dispatcher Dispatcher { get; set; }
        #endregion

        static ObservableObject()
        {
            Dispatcher = Dispatcher.CurrentDispatcher;
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the property the expression names, on the calling thread.
        /// </summary>
        protected void NotifyPropertyChanged<T>(Expression<Func<T>> property)
        {
            var handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(((MemberExpression)property.Body).Member.Name));
            }
        }

        /// <summary>
        /// Raises PropertyChanged on the dispatcher's thread; from that thread it is raised at once.
        /// </summary>
        protected void DispatcherNotifyPropertyChanged<T>(Expression<Func<T>> property)
        {
            Dispatcher dispatcher = Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                this.NotifyPropertyChanged(property);
            }
            else
            {
                dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => this.NotifyPropertyChanged(property)));
            }
        }
        #endregion
    }
}
