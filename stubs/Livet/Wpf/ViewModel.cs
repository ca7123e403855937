// Replacement for Livet's NotificationObject and ViewModel (Livet is not served here).
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Livet
{
    public class NotificationObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// A view model with a messenger to its view and the disposables that go with it.
    /// </summary>
    public class ViewModel : NotificationObject, IDisposable
    {
        public Messaging.InteractionMessenger Messenger { get; } = new Messaging.InteractionMessenger();

        public LivetCompositeDisposable CompositeDisposable { get; } = new LivetCompositeDisposable();

        public void Dispose()
        {
            CompositeDisposable.Dispose();
        }
    }

    public class LivetCompositeDisposable : IDisposable
    {
        private readonly List<IDisposable> items = new List<IDisposable>();

        public void Add(IDisposable item)
        {
            lock (items) items.Add(item);
        }

        public void Dispose()
        {
            lock (items)
            {
                items.ForEach(item => item.Dispose());
                items.Clear();
            }
        }
    }

    /// <summary>
    /// The UI thread's dispatcher, set by the app at start-up.
    /// </summary>
    public static class DispatcherHelper
    {
        public static System.Windows.Threading.Dispatcher UIDispatcher { get; set; }
    }
}
