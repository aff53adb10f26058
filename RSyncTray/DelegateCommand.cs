using System;
using System.Windows.Input;

namespace RSyncTray
{
    /// <summary>
    /// ICommand that wraps delegates so that tray menu bindings can be created inline.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        public Action CommandAction { get; set; }
        public Func<bool> CanExecuteFunc { get; set; }

        public void Execute(object parameter)
        {
            // CommandAction must be set, or Execute throws a NullReferenceException.
            CommandAction();
        }

        public bool CanExecute(object parameter)
        {
            // With no predicate set, the command can always execute.
            return CanExecuteFunc == null || CanExecuteFunc();
        }

        /// <summary>
        /// Forwarding to RequerySuggested makes WPF requery CanExecute on input and focus changes,
        /// with no explicit raise needed. The handlers are held weakly.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }
    }
}
