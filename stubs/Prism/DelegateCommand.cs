// Stand-in for Prism's Prism.Commands.DelegateCommand and DelegateCommand<T> (Prism is not served here):
// only the members the project calls.
using System;
using System.Threading;
using System.Windows.Input;

namespace Prism.Commands
{
    /// <summary>
    /// Wraps delegates as an ICommand; unlike Prism, a null canExecute means always executable
    /// rather than throwing, and a value-type T is allowed.
    /// </summary>
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;
        private readonly SynchronizationContext _synchronizationContext = SynchronizationContext.Current;

        public event EventHandler CanExecuteChanged;

        public DelegateCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public bool CanExecute(T parameter) => _canExecute == null || _canExecute(parameter);

        public void Execute(T parameter) => _execute(parameter);

        /// <summary>
        /// Raised on the context the command was created on (the UI thread), whichever thread calls it.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            if (_synchronizationContext != null && _synchronizationContext != SynchronizationContext.Current)
            {
                _synchronizationContext.Post(_ => CanExecuteChanged?.Invoke(this, EventArgs.Empty), null);
            }
            else
            {
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// A parameter not of type T becomes default here, where Prism's cast throws.
        /// </summary>
        bool ICommand.CanExecute(object parameter) => CanExecute(parameter is T value ? value : default);

        void ICommand.Execute(object parameter) => Execute(parameter is T value ? value : default);
    }

    public class DelegateCommand : DelegateCommand<object>
    {
        public DelegateCommand(Action execute, Func<bool> canExecute = null)
            : base(_ => execute(), canExecute == null ? null : _ => canExecute())
        {
        }

        public bool CanExecute() => CanExecute(null);

        public void Execute() => Execute(null);
    }
}
