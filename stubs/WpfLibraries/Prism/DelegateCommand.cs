// Stand-in for Prism (Prism.Core) so the WPF app compiles where the real package can't be had; only the members the app uses.
// The app gives its commands no CanExecute, so every command can always run.
using System;
using System.Windows.Input;

namespace Prism.Commands
{
    public abstract class DelegateCommandBase : ICommand
    {
        event EventHandler ICommand.CanExecuteChanged
        {
            add { }
            remove { }
        }

        void ICommand.Execute(object parameter)
        {
            Execute(parameter);
        }

        bool ICommand.CanExecute(object parameter)
        {
            return true;
        }

        protected abstract void Execute(object parameter);
    }

    public class DelegateCommand : DelegateCommandBase
    {
        private readonly Action executeMethod;

        public DelegateCommand(Action executeMethod)
        {
            this.executeMethod = executeMethod;
        }

        public void Execute()
        {
            executeMethod();
        }

        protected override void Execute(object parameter)
        {
            Execute();
        }
    }

    public class DelegateCommand<T> : DelegateCommandBase
    {
        private readonly Action<T> executeMethod;

        public DelegateCommand(Action<T> executeMethod)
        {
            this.executeMethod = executeMethod;
        }

        public void Execute(T parameter)
        {
            executeMethod(parameter);
        }

        protected override void Execute(object parameter)
        {
            Execute((T)parameter);
        }
    }
}
