// Stand-in for MvvmCross 5's commands (not served here), written from this project's calls:
// MvxCommand, MvxCommand<T> (with CanExecute and RaiseCanExecuteChanged) and MvxAsyncCommand.
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace MvvmCross.Core.ViewModels
{
    public interface IMvxCommand : ICommand
    {
        void RaiseCanExecuteChanged();
        void Execute();
    }

    public interface IMvxAsyncCommand : IMvxCommand
    {
        Task ExecuteAsync(object param = null);
    }

    public abstract class MvxCommandBase : IMvxCommand
    {
        public event EventHandler CanExecuteChanged;

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        public void Execute()
        {
            Execute(null);
        }

        public abstract bool CanExecute(object parameter);

        public abstract void Execute(object parameter);
    }

    public class MvxCommand : MvxCommandBase
    {
        private readonly Action _execute;

        public MvxCommand(Action execute)
        {
            _execute = execute;
        }

        public override bool CanExecute(object parameter)
        {
            return true;
        }

        public override void Execute(object parameter)
        {
            _execute();
        }
    }

    public class MvxCommand<T> : MvxCommandBase
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        public MvxCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public override bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(parameter == null ? default(T) : (T)parameter);
        }

        public override void Execute(object parameter)
        {
            if (CanExecute(parameter))
            {
                _execute(parameter == null ? default(T) : (T)parameter);
            }
        }
    }

    public class MvxAsyncCommand : MvxCommandBase, IMvxAsyncCommand
    {
        private readonly Func<Task> _execute;

        public MvxAsyncCommand(Func<Task> execute)
        {
            _execute = execute;
        }

        /// <summary>
        /// Always true here, even while a run is still pending; MvvmCross's async command by
        /// default answers false until the running task ends, so a second execute is not started.
        /// </summary>
        public override bool CanExecute(object parameter)
        {
            return true;
        }

        public override void Execute(object parameter)
        {
            ExecuteAsync(parameter);
        }

        public Task ExecuteAsync(object param = null)
        {
            return _execute();
        }
    }
}
