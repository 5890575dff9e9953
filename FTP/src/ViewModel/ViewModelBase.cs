using System;
using System.ComponentModel;

namespace FTP.ViewModel
{
    /// <summary>
    /// Base of the view models: property change notification, the view model that owns this one,
    /// and disposal through OnDispose.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged, IDisposable
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public ViewModelBase MasterViewModel { get; set; }

        protected void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        public void Dispose()
        {
            OnDispose();
        }

        protected virtual void OnDispose()
        {
        }
    }
}
