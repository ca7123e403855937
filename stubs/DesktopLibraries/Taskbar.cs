// Replacement for Microsoft.WindowsAPICodePack.Taskbar (not served here), through WPF's own
// Window.TaskbarItemInfo.
using System.Windows;
using System.Windows.Shell;

namespace Microsoft.WindowsAPICodePack.Taskbar
{
    /// <summary>
    /// In the order of TaskbarItemProgressState.
    /// </summary>
    public enum TaskbarProgressBarState
    {
        /// <summary>
        /// Values 0 to 4 suit the cast; the library uses native flags 0, 1, 2, 4, 8.
        /// </summary>
        NoProgress,
        Indeterminate,
        Normal,
        Error,
        Paused
    }

    public class TaskbarManager
    {
        public static TaskbarManager Instance { get; } = new TaskbarManager();

        public void SetProgressState(TaskbarProgressBarState state, Window window)
        {
            Info(window).ProgressState = (TaskbarItemProgressState)state;
        }

        public void SetProgressValue(int currentValue, int maximumValue, Window window)
        {
            Info(window).ProgressValue = (double)currentValue / maximumValue;
        }

        private static TaskbarItemInfo Info(Window window)
        {
            return window.TaskbarItemInfo ?? (window.TaskbarItemInfo = new TaskbarItemInfo());
        }
    }
}
