// Replacement for Livet's ViewModelCommand and ListenerCommand<T> (Livet is not served here).
using System;
using System.Windows.Input;

namespace Livet.Commands
{
    public abstract class CommandBase : ICommand
    {
        private readonly Func<bool> canExecute;

        protected CommandBase(Func<bool> canExecute)
        {
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => canExecute == null || canExecute();

        public abstract void Execute(object parameter);

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public class ViewModelCommand : CommandBase
    {
        private readonly Action execute;

        public ViewModelCommand(Action execute, Func<bool> canExecute = null) : base(canExecute)
        {
            this.execute = execute;
        }

        public override void Execute(object parameter) => execute();
    }

    /// <summary>
    /// A command that hands its parameter to the view model.
    /// </summary>
    public class ListenerCommand<T> : CommandBase
    {
        private readonly Action<T> execute;

        public ListenerCommand(Action<T> execute, Func<bool> canExecute = null) : base(canExecute)
        {
            this.execute = execute;
        }

        public override void Execute(object parameter) => execute((T)parameter);
    }
}
