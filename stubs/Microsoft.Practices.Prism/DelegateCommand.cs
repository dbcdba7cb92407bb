// Stand-in for Prism's DelegateCommand (not served by any registry here), under the two names the
// client uses: WinWELNEFENCommon.Helpers.DelegateCommand and WinWELNEFENClient.Helpers.DelegateCommand.
// It runs an action with or without the command parameter; CanExecute asks the given Func<bool>, and
// WPF requeries it whenever CommandManager suggests.
using System;
using System.Windows.Input;

namespace WinWELNEFENCommon.Helpers
{
    public class DelegateCommand : ICommand
    {
        private readonly Action<object> execute;
        private readonly Func<bool> canExecute;

        public DelegateCommand(Action<object> execute, Func<bool> canExecute)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public DelegateCommand(Action execute, Func<bool> canExecute)
            : this(parameter => execute(), canExecute)
        {
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute();
        }

        public void Execute(object parameter)
        {
            execute(parameter);
        }
    }
}

namespace WinWELNEFENClient.Helpers
{
    public class DelegateCommand : WinWELNEFENCommon.Helpers.DelegateCommand
    {
        public DelegateCommand(Action<object> execute, Func<bool> canExecute) : base(execute, canExecute)
        {
        }

        public DelegateCommand(Action execute, Func<bool> canExecute) : base(execute, canExecute)
        {
        }
    }
}
