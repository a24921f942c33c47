// Stand-in for Prism.Commands (Prism.Core): DelegateCommand and DelegateCommand<T>, always executable.
using System;
using System.Windows.Input;

namespace Prism.Commands
{
    public abstract class DelegateCommandBase : ICommand
    {
        // Always executable, so the state never changes.
        event EventHandler ICommand.CanExecuteChanged { add { } remove { } }

        bool ICommand.CanExecute(object parameter) => true;

        void ICommand.Execute(object parameter) => Execute(parameter);

        protected abstract void Execute(object parameter);
    }

    public class DelegateCommand : DelegateCommandBase
    {
        readonly Action _executeMethod;

        public DelegateCommand(Action executeMethod) => _executeMethod = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));

        public void Execute() => _executeMethod();

        protected override void Execute(object parameter) => Execute();
    }

    public class DelegateCommand<T> : DelegateCommandBase
    {
        readonly Action<T> _executeMethod;

        /// <summary>
        /// Takes a value-type T, which Prism's constructor rejects with an InvalidCastException
        /// unless T is nullable.
        /// </summary>
        public DelegateCommand(Action<T> executeMethod) => _executeMethod = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));

        public void Execute(T parameter) => _executeMethod(parameter);

        protected override void Execute(object parameter) => Execute((T)parameter);
    }
}
