// Replacement for Parago.Windows.ProgressDialog (not served here): runs an action off the UI thread
// behind a modal window with a label, a sub label and a progress bar.
using System;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Parago.Windows
{
    public class ProgressDialogSettings
    {
        public ProgressDialogSettings(bool showSubLabel, bool showCancelButton, bool isIndeterminate)
        {
            ShowSubLabel = showSubLabel;
            ShowCancelButton = showCancelButton;
            IsIndeterminate = isIndeterminate;
        }

        public bool ShowSubLabel { get; }
        public bool ShowCancelButton { get; }
        public bool IsIndeterminate { get; }
    }

    public class ProgressDialog : Window
    {
        private readonly TextBlock label = new TextBlock { Margin = new Thickness(0, 0, 0, 8) };
        private readonly TextBlock subLabel = new TextBlock();
        private readonly ProgressBar bar = new ProgressBar { Height = 18, Margin = new Thickness(0, 8, 0, 8) };
        private volatile bool cancelled;
        private bool running = true;

        /// <summary>
        /// The dialog that runs the current action.
        /// </summary>
        public static ProgressDialog Current { get; private set; }

        private ProgressDialog(string text, ProgressDialogSettings settings)
        {
            Title = text;
            label.Text = text;
            Width = 400;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            bar.IsIndeterminate = settings.IsIndeterminate;
            subLabel.Visibility = settings.ShowSubLabel ? Visibility.Visible : Visibility.Collapsed;
            var cancel = new Button { Content = "キャンセル", HorizontalAlignment = HorizontalAlignment.Right, Padding = new Thickness(12, 2, 12, 2) };
            cancel.Visibility = settings.ShowCancelButton ? Visibility.Visible : Visibility.Collapsed;
            cancel.Click += (_, __) => cancelled = true;
            var panel = new StackPanel { Margin = new Thickness(12) };
            foreach (var child in new UIElement[] { label, subLabel, bar, cancel })
                panel.Children.Add(child);
            Content = panel;
            // The window stays until the action ends; closing it asks for cancellation.
            Closing += (_, e) => { cancelled = true; e.Cancel = running; };
        }

        /// <summary>
        /// Runs the action behind the modal dialog and returns when it ends; its exception is thrown here.
        /// </summary>
        public static void Execute(Window owner, string label, Action action, ProgressDialogSettings settings)
        {
            var dialog = new ProgressDialog(label, settings) { Owner = owner };
            Exception error = null;
            dialog.Loaded += async (_, __) =>
            {
                try { await Task.Run(action); }
                catch (Exception e) { error = e; }
                dialog.running = false;
                dialog.Close();
            };
            Current = dialog;
            try { dialog.ShowDialog(); }
            finally { Current = null; }
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }

        /// <summary>
        /// Shows the message and turns the bar to indeterminate.
        /// </summary>
        public void Report(string message)
        {
            Dispatcher.Invoke(() =>
            {
                label.Text = message;
                subLabel.Text = "";
                bar.IsIndeterminate = true;
            });
        }

        /// <summary>
        /// Sets the bar to the percentage and the sub label to the formatted text; throws
        /// OperationCanceledException once cancellation was asked for.
        /// </summary>
        public void ReportWithCancellationCheck(int percent, string format, params object[] args)
        {
            if (cancelled) throw new OperationCanceledException();
            Dispatcher.Invoke(() =>
            {
                bar.Value = percent;
                subLabel.Text = string.Format(format, args);
            });
        }
    }
}
