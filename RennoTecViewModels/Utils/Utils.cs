using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Reactive.Disposables;

namespace RennoTec.Utils
{
    public static class NotifyPropertyChangedEx
    {
        /// <summary>
        /// Calls the action on each change of the source's properties until the result is disposed.
        /// </summary>
        public static IDisposable ThroughPropertyChanged(this INotifyPropertyChanged source, Action<PropertyChangedEventArgs> action)
        {
            PropertyChangedEventHandler handler = (_, e) => action(e);
            source.PropertyChanged += handler;
            return Disposable.Create(() => source.PropertyChanged -= handler);
        }
    }

    public static class NavigateUtils
    {
        /// <summary>
        /// Opens the address in the system's browser.
        /// </summary>
        public static void NavigateExternalSite(string url)
        {
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }
    }

    /// <summary>
    /// An entry asked for on the store page.
    /// </summary>
    public class EntryEventArgs : EventArgs
    {
        public EntryEventArgs(string provider, string item)
        {
            Provider = provider;
            Item = item;
        }

        public string Provider { get; }
        public string Item { get; }
    }
}
