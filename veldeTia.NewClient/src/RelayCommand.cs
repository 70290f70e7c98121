using System;
using System.Windows.Input;

namespace veldeTia.NewClient
{
    /// <summary>
    /// Wraps an action as an ICommand; the command parameter is ignored, and with no predicate the
    /// command can always execute.
    /// </summary>
    internal class RelayCommand : ICommand
    {
        private readonly Action onExecute;
        private readonly Func<bool> onCanExecute;

        public RelayCommand(Action onExecute, Func<bool> onCanExecute = null)
        {
            // A null action is rejected here, so Execute can call it without a check.
            this.onExecute = onExecute ?? throw new ArgumentNullException(nameof(onExecute));
            this.onCanExecute = onCanExecute;
        }

        public bool CanExecute(object parameter) => onCanExecute?.Invoke() ?? true;
        public void Execute(object parameter) => onExecute();
        /// <summary>
        /// CanExecuteChanged fires only when a caller invokes this method.
        /// </summary>
        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        public event EventHandler CanExecuteChanged;
    }
}
