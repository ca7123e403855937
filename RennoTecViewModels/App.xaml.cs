/*
 * Starts the app. It sets the UI dispatcher, creates the message log and the main view model, and
 * wraps the saved account in the settings view model. It then shows the main window and opens the
 * settings dialog. Once authorization succeeds, the handler loads the shelves, refreshes the
 * recent books and sends the store to its home page.
 */
using System.Reflection;
using System.Windows;
using Livet;
using RennoTec.Messaging;
using RennoTec.Models;
using RennoTec.Models.Epub;
using RennoTec.ViewModels;
using RennoTec.Views;

namespace RennoTec
{
    public partial class App : Application
    {
        public static MessageLog MessageLogs { get; private set; }
        public static MainWindowViewModel ViewModelRoot { get; private set; }
        public static SettingViewModel Setting { get; private set; }

        /// <summary>
        /// The book that was opened last.
        /// </summary>
        public static BookData BookData { get; set; }

        public VersionInfo Version { get; } = new VersionInfo();

        private void OnStartup(object sender, StartupEventArgs e)
        {
            // Set first, because MessageLog.Send invokes on this dispatcher to add kept messages.
            DispatcherHelper.UIDispatcher = Dispatcher;
            MessageLogs = new MessageLog();
            ViewModelRoot = new MainWindowViewModel(Version);
            // Settings.Current loads settings.json, or creates a new one, and writes it back on
            // first use.
            Setting = new SettingViewModel { Setting = Settings.Current, VersionInfo = Version };
            // Invoked without a null check by SettingViewModel, so attached before Open.
            Setting.AuthorizationSucceeded += (_, __) =>
            {
                ViewModelRoot.BookShelves.Initialize();
                ViewModelRoot.Welcome.Update();
                ViewModelRoot.Store.GoHome();
            };
            // The main window is shown before the settings dialog opens.
            new MainWindow { DataContext = ViewModelRoot }.Show();
            Setting.Open();
        }
    }

    public enum MessageType
    {
        Information,
        Warning,
        Error
    }

    public class VersionInfo
    {
        /// <summary>
        /// The assembly's title and version, e.g. "RennoTec 1.0.0".
        /// </summary>
        public string Title { get; } = Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyTitleAttribute>().Title
            + " " + Assembly.GetExecutingAssembly().GetName().Version.ToString(3);
    }
}
