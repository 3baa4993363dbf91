/*
 * Base for bindable models. NotifyPropertyChanged queues the PropertyChanged raise on the UI
 * dispatcher, so setters may run on any thread and listeners are called later on the UI thread.
 */
using System.ComponentModel;
using System.Windows;

namespace VoiceRecorder.Object
{
    public class BaseModel : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged Members & Methods

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            });
        }

        #endregion
    }
}
