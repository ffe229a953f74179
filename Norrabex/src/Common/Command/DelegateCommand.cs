/*
 * Wraps a delegate as an ICommand: Execute passes its parameter straight to the delegate, and
 * CanExecute always returns true, so the command is never disabled.
 */
using System;
using System.Windows.Input;

namespace Norrabex.Common.Command
{
    public class DelegateCommand : ICommand
    {
        readonly Action<object> _execute;

        public DelegateCommand(Action<object> execute)
        {
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }
    }
}
