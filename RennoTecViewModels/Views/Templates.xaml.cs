using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Navigation;
using RennoTec.ViewModels;

namespace RennoTec.Views
{
    /// <summary>
    /// What the templates can't say in XAML: load commands, the browsers, the password and the entry form's states.
    /// </summary>
    public partial class Templates : ResourceDictionary
    {
        public Templates()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Visible when the value is not null.
        /// </summary>
        public static readonly IValueConverter NotNull = new NotNullConverter();

        private void BookItem_Loaded(object sender, RoutedEventArgs e)
        {
            ((BookViewModel)((FrameworkElement)sender).DataContext).InitializeCommand.Execute(null);
        }

        private void StoreBrowser_Loaded(object sender, RoutedEventArgs e)
        {
            var browser = (WebBrowser)sender;
            var store = (StoreViewModel)browser.DataContext;
            Follow(browser, store, "Address", () => { if (store.Address != null) browser.Navigate(store.Address); });
        }

        private void StoreBrowser_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            e.Cancel = ((StoreViewModel)((WebBrowser)sender).DataContext).Navigating(e.Uri);
        }

        private void PdfBrowser_Loaded(object sender, RoutedEventArgs e)
        {
            var browser = (WebBrowser)sender;
            var viewer = (BookViewerViewModel)browser.DataContext;
            // The PDF viewer's zoom takes the style's PDF size.
            Action show = () => { if (viewer.PdfPath != null) browser.Navigate(new UriBuilder(new Uri(viewer.PdfPath)) { Fragment = "zoom=" + viewer.Style.PdfSize }.Uri); };
            Follow(browser, viewer, "PdfPath", show);
            Follow(browser, viewer.Style, "PdfSize", show);
        }

        /// <summary>
        /// Runs the action now and on each change of the property while the view is loaded.
        /// </summary>
        private static void Follow(FrameworkElement view, INotifyPropertyChanged source, string property, Action action)
        {
            PropertyChangedEventHandler handler = (_, e) => { if (e.PropertyName == property) action(); };
            source.PropertyChanged += handler;
            view.Unloaded += (_, __) => source.PropertyChanged -= handler;
            action();
        }

        private void CloseBook(object sender, RoutedEventArgs e)
        {
            ((BookViewerViewModel)((FrameworkElement)sender).DataContext).IsOpen = false;
        }

        private void Password_Changed(object sender, RoutedEventArgs e)
        {
            var box = (PasswordBox)sender;
            ((SettingViewModel)box.DataContext).UserPassword = box.Password;
        }

        /// <summary>
        /// The form is disabled while the entry is being sent.
        /// </summary>
        private void Entry_Loaded(object sender, RoutedEventArgs e)
        {
            var form = (FrameworkElement)sender;
            ((EntryViewModel)form.DataContext).Messenger.Raised += (_, message) => form.IsEnabled = message.MessageKey != "Sending";
        }

        private class NotNullConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value != null ? Visibility.Visible : Visibility.Collapsed;

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
        }
    }
}
